using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.ItemLocation
{
    /// <summary>
    /// The quantity of an item at a location.
    /// </summary>
    [Table("ItemLocation")]
    public class ItemLocation : BusinessEntity
    {
        public int Location { get; set; }

        public int? ItemId { get; set; }

        [ForeignKey(nameof(ItemId))]
        public virtual Item Item { get; set; }

        public int P37_Quantity { get; set; }
    }

    /// <summary>
    /// An item: a lot of a product, kept at one or more locations.
    /// </summary>
    [Table("Item")]
    public class Item : BusinessEntity
    {
        public int PS10_Product { get; set; }
    }
}
