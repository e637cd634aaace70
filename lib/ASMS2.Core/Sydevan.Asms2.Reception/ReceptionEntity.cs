using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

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
    }
}
