using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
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
            Stock stock = context.Set<Stock>().FirstOrDefault(x => x.LocationId == LocationId && x.ProductId == ProductId);
            if (stock == null)
            {
                stock = context.Create<Stock>();
                stock.LocationId = LocationId;
                stock.ProductId = ProductId;
            }
            stock.Quantity += Quantity;
            try
            {
                return base.Save();
            }
            catch
            {
                context.Entry(stock).State = EntityState.Detached;
                throw;
            }
        }
    }
}
