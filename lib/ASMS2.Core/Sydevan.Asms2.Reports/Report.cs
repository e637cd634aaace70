using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Cache;

namespace Sydevan.Asms2.Reports
{
    /// <summary>
    /// A report of a property set's data, printed on Printer (empty: the default printer); ReportSource
    /// names the property of the set's entity whose rows the report shows, when it shows related rows.
    /// </summary>
    [Table("Report")]
    public class Report : Asms2PersistentEntity
    {
        public string Name { get; set; }
        public string Printer { get; set; }
        public int? PropSetId { get; set; }
        public string ReportSource { get; set; }
        public bool? IsLabel { get; set; }

        /// <summary>Whether the report's property set is a location type.</summary>
        public bool IsLocationReport()
        {
            return PropSetId.HasValue && CacheFactory.Get<PropertySetTable>(PropSetId.Value)?.Type == PropertySetTable.propertySetType.Location;
        }

        /// <summary>Whether the report shows the data of a product type.</summary>
        public bool IsProductReport()
        {
            return CacheFactory.Get<PropertySetTable>(PropSetId)?.Type == PropertySetTable.propertySetType.Product;
        }
    }
}
