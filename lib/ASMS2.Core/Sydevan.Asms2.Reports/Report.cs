using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using ASMS2.BL;
using Sydevan.Data.Cache;
using Sydevan.Reports.DataAccess;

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

        /// <summary>
        /// Saves a copy of the report, named as a copy, with a copy of its stored layout; a label's copy is a label
        /// of the same type (see ReportsLogic.AddLabel).
        /// </summary>
        public new Report Copy()
        {
            var copy = (Report)base.Copy();
            copy.Name += " (copy)";
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                if (IsLabel == true)
                {
                    ReportsLogic.AddLabel(context, copy);
                }
                else
                {
                    context.Reports.Add(copy);
                    context.SaveChanges();
                }
            }
            using (var context = new Asms2DbContext(Sydevan.Reports.DataAccess.ASMS2.ConnectionString))
            {
                string id = Id.ToString(CultureInfo.InvariantCulture);
                string layout = context.ReportLayouts.Where(x => x.UniqueLayoutId == id).Select(x => x.Layout).FirstOrDefault();
                if (layout != null)
                {
                    context.ReportLayouts.Add(new ReportLayout { UniqueLayoutId = copy.Id.ToString(CultureInfo.InvariantCulture), Layout = layout });
                    context.SaveChanges();
                }
            }
            return copy;
        }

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
