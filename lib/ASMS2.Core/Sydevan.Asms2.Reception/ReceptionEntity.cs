using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using ASMS2.BL;
using Sydevan.Asms2.ItemLocation;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;
using Stock = Sydevan.Asms2.ItemLocation.ItemLocation;

namespace Sydevan.Asms2.Reception
{
    /// <summary>
    /// A reception: a quantity of a product received at a location, against a purchase order.
    /// </summary>
    [Table("Reception")]
    public class ReceptionEntity : BusinessEntity
    {
        public int ProductId { get; set; }
        public int LocationId { get; set; }
        public int Quantity { get; set; }
        public string PurchaseOrder { get; set; }

        /// <summary>Saves a new reception together with its quantity added to the stock of its product at its location.</summary>
        public override int Save()
        {
            if (Id != 0)
            {
                return base.Save();
            }
            DynamicDbContext context = DbContext ?? DynamicDbContext.GetCurrent();
            ProductLocationMovement movement = Movements.Register(context, "I", ProductId, 0, 0, LocationId, Quantity);
            movement.UserName = Environment.UserName;
            movement.Reference = PurchaseOrder;
            try
            {
                return base.Save();
            }
            catch
            {
                foreach (DbEntityEntry entry in context.ChangeTracker.Entries()
                    .Where(x => x.Entity is Stock || x.Entity is Item || x.Entity is ProductLocationMovement).ToList())
                {
                    entry.State = EntityState.Detached;
                }
                throw;
            }
        }
    }
}
