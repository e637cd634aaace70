using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using ASMS2.BO.Generic;

namespace Sydevan.Asms2.Production
{
    /// <summary>
    /// An order to produce the components assigned to it; StatusId holds its Status.
    /// </summary>
    [Table("ProductionOrder")]
    public class ProductionOrder : Asms2PropertySet
    {
        /// <summary>
        /// These values are stored in StatusId, so renumbering them changes the meaning of stored
        /// orders.
        /// </summary>
        public enum Status
        {
            INITIAL = 0,
            COWIN_OPTIMIZED = 101
        }

        public int StatusId { get; set; }

        /// <summary>Whether its components may still change: it is not optimised yet.</summary>
        [NotMapped]
        public bool IsInitialState => StatusId == (int)Status.INITIAL;

        /// <summary>The components assigned to the order, with their quantities (the report source of its reports).</summary>
        [NotMapped]
        public IQueryable<AssignedComponentView> Components
        {
            get
            {
                // The id is copied so the query captures its value at this call rather than the
                // order itself.
                int id = Id;
                return AssignedComponentView.GetAssignedComponents().Where(x => x.ProductionOrderId == id);
            }
        }

        public bool HasAssignedComponents()
        {
            return Components.Any();
        }

        /// <summary>Applies the rule of a changed property: an order's name is the one the NameFormula of the production orders' set makes of its values.</summary>
        public void Notify(string propertyName)
        {
            // Only a change of Name applies the formula, and the formula's result then replaces
            // the name just set.
            if (propertyName != nameof(Name))
            {
                return;
            }
            string nameFormula = PropertySetTable.GetCustomPropertySet(PropertySetType.ProductionOrder).NameFormula;
            // Without a formula the name stays as set. A formula that yields null clears it.
            if (!string.IsNullOrWhiteSpace(nameFormula))
            {
                Name = ExtendedDataSet.Evaluator(nameFormula, ToDictionary())?.ToString();
            }
        }
    }
}
