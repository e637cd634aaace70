using System;
using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.ItemLocation
{
    /// <summary>
    /// A quantity of a product moved by a user for a reference (such as a project's id): into a location, out of one, or
    /// between them (a location id of 0 is none).
    /// </summary>
    [Table("ProductLocationMovement")]
    public class ProductLocationMovement : BusinessEntity
    {
        public int ProductId { get; set; }
        public int FromLocationId { get; set; }
        public int ToLocationId { get; set; }
        public int Quantity { get; set; }
        public string UserName { get; set; }
        public string Reference { get; set; }
        public DateTime Date { get; set; }
    }
}
