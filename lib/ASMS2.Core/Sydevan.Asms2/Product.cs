using System.ComponentModel.DataAnnotations.Schema;

namespace Sydevan.Asms2
{
    /// <summary>
    /// A row of the product table; TypeId is its product type (a property set).
    /// </summary>
    [Table(TableName)]
    public class Product : Asms2PropertySet
    {
        internal const string TableName = "Product";

        public int TypeId { get; set; }
    }
}
