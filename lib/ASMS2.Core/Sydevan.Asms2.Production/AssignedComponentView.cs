/*
 * Lists, as a query not yet run, each assignment of a component to a production order, with the
 * component's name.
 */
using System.Linq;
using ASMS2;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Production
{
    /// <summary>A component (Id) with the quantity of it assigned to a production order.</summary>
    public class AssignedComponentView : BusinessEntity
    {
        public int ProductionOrderId { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }

        public static IQueryable<AssignedComponentView> GetAssignedComponents()
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            IQueryable<Component> components = context.Set<Component>();
            // The inner join leaves out assignments whose component has no row; a component
            // assigned to several orders appears once per order, each time with the same Id.
            return from x in context.Set<ComponentXProductionOrder>()
                   join c in components on x.IdComponent equals c.Id
                   select new AssignedComponentView { Id = c.Id, ProductionOrderId = x.IdPO, Name = c.Name, Quantity = x.Quantity };
        }
    }
}
