using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraReports.UI;
using Newtonsoft.Json;
using Sydevan.Asms2;
using Sydevan.Reports.DataAccess;
using Sydevan.Reports.DataSource;
using Sydevan.Reports.Forms;

namespace Sydevan.Reports.Serialization
{
    /// <summary>
    /// Stores report layouts in the database (by unique layout id) and loads a report for a data source.
    /// ASMS2 keeps its layouts in its own database, on DataAccess.ASMS2.ConnectionString unless set.
    /// A layout is the report's bands as JSON; the report's SaveComponents stores it again.
    /// </summary>
    public class BaseReportSerializer
    {
        private string mConnectionString = DataAccess.ASMS2.ConnectionString;

        public static BaseReportSerializer GetSerializer(ClientApp client)
        {
            return new BaseReportSerializer();
        }

        public void SetConnectionString(string connectionString)
        {
            mConnectionString = connectionString;
        }

        public bool Exists(string uniqueLayoutId)
        {
            using (var context = new Asms2DbContext(mConnectionString))
            {
                return context.ReportLayouts.Any(x => x.UniqueLayoutId == uniqueLayoutId);
            }
        }

        /// <summary>Stores an empty layout under the id.</summary>
        public void CreateEmpty(string uniqueLayoutId)
        {
            using (var context = new Asms2DbContext(mConnectionString))
            {
                context.ReportLayouts.Add(new ReportLayout { UniqueLayoutId = uniqueLayoutId, Layout = "" });
                context.SaveChanges();
            }
        }

        /// <summary>The report of the data source's layout, over the data source's rows.</summary>
        public BaseSydevanReport Load(ReportDataSource dataSource)
        {
            string id = dataSource.Parameters.UniqueLayoutId;
            ReportLayout row;
            using (var context = new Asms2DbContext(mConnectionString))
            {
                row = context.ReportLayouts.FirstOrDefault(x => x.UniqueLayoutId == id)
                    ?? throw new ArgumentException("No report layout " + id, nameof(dataSource));
            }
            var report = new BaseSydevanReport(dataSource);
            ReadLayout(report, row.Layout);
            report.SaveComponents += (sender, e) => Save(id, WriteLayout(report));
            return report;
        }

        /// <summary>The report's bands as a stored layout.</summary>
        public static string WriteLayout(XtraReport report)
        {
            return JsonConvert.SerializeObject(report.Bands);
        }

        /// <summary>Gives the report the bands of a stored layout; an empty one gives a band listing each field.</summary>
        public static void ReadLayout(BaseSydevanReport report, string layout)
        {
            report.Bands = string.IsNullOrEmpty(layout)
                ? new List<Band> { new Band { Controls = report.SydevanDataSource.Fields.Select(x => new XRLabel { Text = x.Name + ": ", Field = x.Name }).ToList() } }
                : JsonConvert.DeserializeObject<List<Band>>(layout);
        }

        private void Save(string uniqueLayoutId, string layout)
        {
            using (var context = new Asms2DbContext(mConnectionString))
            {
                context.ReportLayouts.Single(x => x.UniqueLayoutId == uniqueLayoutId).Layout = layout;
                context.SaveChanges();
            }
        }
    }
}
