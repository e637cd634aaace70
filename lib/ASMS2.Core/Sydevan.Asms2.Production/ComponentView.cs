using System.Linq;
using ASMS2;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Production
{
    /// <summary>A component with the quantity of it that no production order has taken.</summary>
    public class ComponentView : BusinessEntity
    {
        public string Name { get; set; }
        public int AvailableQuantity { get; set; }

        /// <summary>The components of which some quantity is not assigned to a production order.</summary>
        public static IQueryable<ComponentView> GetUnassignedComponents()
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            IQueryable<ComponentXProductionOrder> assignments = context.Set<ComponentXProductionOrder>();
            return from c in context.Set<Component>()
                   let assigned = assignments.Where(x => x.IdComponent == c.Id).Sum(x => (int?)x.Quantity) ?? 0
                   where c.Quantity > assigned
                   select new ComponentView { Id = c.Id, Name = c.Name, AvailableQuantity = c.Quantity - assigned };
        }
    }
}
