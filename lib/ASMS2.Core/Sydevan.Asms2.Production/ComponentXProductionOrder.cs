using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using ASMS2;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Production
{
    /// <summary>
    /// The quantity of a component assigned to a production order. Saved, it is a request to the order's row
    /// of the component: it assigns its Quantity, or with Remove takes it back.
    /// </summary>
    [Table("ComponentXProductionOrder")]
    public class ComponentXProductionOrder : BusinessEntity
    {
        public ComponentXProductionOrder()
        {
            Quantity = 1;
        }

        public int IdPO { get; set; }
        public int IdComponent { get; set; }
        public int Quantity { get; set; }

        [NotMapped]
        public bool Remove { get; set; }

        public override int Save()
        {
            return Change(IdPO, new[] { IdComponent }, Quantity, Remove);
        }

        /// <summary>Assigns to the order all the unassigned quantity of each component.</summary>
        public static void AssignComponents(int idPO, List<int> componentIds)
        {
            Change(idPO, componentIds, null, false);
        }

        public static void AssignComponentQuantity(int idPO, int idComponent, int quantity)
        {
            Change(idPO, new[] { idComponent }, quantity, false);
        }

        /// <summary>Takes each component off the order.</summary>
        public static void UnassignComponents(int idPO, List<int> componentIds)
        {
            Change(idPO, componentIds, null, true);
        }

        private static int Change(int idPO, IEnumerable<int> componentIds, int? quantity, bool remove)
        {
            List<int> ids = componentIds.ToList();
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                List<ComponentXProductionOrder> rows = context.Set<ComponentXProductionOrder>().Where(x => ids.Contains(x.IdComponent)).ToList();
                Dictionary<int, int> stock = context.Set<Component>().Where(x => ids.Contains(x.Id)).ToDictionary(x => x.Id, x => x.Quantity);
                foreach (int id in ids)
                {
                    ComponentXProductionOrder row = rows.SingleOrDefault(x => x.IdPO == idPO && x.IdComponent == id);
                    int available = stock[id] - rows.Where(x => x.IdComponent == id).Sum(x => x.Quantity);
                    int assigned = NewQuantity(id, row?.Quantity ?? 0, available, quantity, remove);
                    if (row == null && assigned > 0)
                    {
                        context.Set<ComponentXProductionOrder>().Add(new ComponentXProductionOrder { IdPO = idPO, IdComponent = id, Quantity = assigned });
                    }
                    else if (row != null && assigned == 0)
                    {
                        context.Set<ComponentXProductionOrder>().Remove(row);
                    }
                    else if (row != null)
                    {
                        row.Quantity = assigned;
                    }
                }
                return context.SaveChanges();
            }
        }

        /// <summary>
        /// The order's new quantity of a component: the assigned one plus the quantity (all the available when
        /// null), or with remove minus it (all when null); more than there is to assign or to take back is refused.
        /// </summary>
        internal static int NewQuantity(int idComponent, int assigned, int available, int? quantity, bool remove)
        {
            int limit = remove ? assigned : available;
            int change = quantity ?? limit;
            if (change > limit)
            {
                throw new BusinessException(remove
                    ? $"Only {assigned} of component {idComponent} are assigned to the order"
                    : $"Only {available} of component {idComponent} are unassigned");
            }
            return remove ? assigned - change : assigned + change;
        }
    }
}
