using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2
{
    /// <summary>
    /// A row of the product table; TypeId is its product type (a property set).
    /// </summary>
    [Table(TableName)]
    public class Product : BusinessEntity
    {
        internal const string TableName = "Product";

        public string Name { get; set; }
        public int TypeId { get; set; }
    }
}
