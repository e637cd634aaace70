using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.ItemLocation
{
    /// <summary>
    /// The stock of a product at a location.
    /// </summary>
    [Table("ItemLocation")]
    public class ItemLocation : BusinessEntity
    {
        public int LocationId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
    }
}
