using System;
using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.ItemLocation
{
    /// <summary>
    /// A quantity of a product that left the stock of a location, moved by a user for a reference (such as a project's id).
    /// </summary>
    [Table("ProductLocationMovement")]
    public class ProductLocationMovement : BusinessEntity
    {
        public int ProductId { get; set; }
        public int FromLocationId { get; set; }
        public int Quantity { get; set; }
        public string UserName { get; set; }
        public string Reference { get; set; }
        public DateTime Date { get; set; }
    }
}
