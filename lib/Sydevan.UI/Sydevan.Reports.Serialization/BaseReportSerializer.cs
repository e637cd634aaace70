using System;
using System.Linq;
using Sydevan.Asms2;
using Sydevan.Reports.DataAccess;
using Sydevan.Reports.DataSource;
using Sydevan.Reports.Forms;

namespace Sydevan.Reports.Serialization
{
    /// <summary>
    /// Stores report layouts in the database (by unique layout id) and loads a report for a data source.
    /// ASMS2 keeps its layouts in its own database, on DataAccess.ASMS2.ConnectionString unless set.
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
            if (!Exists(dataSource.Parameters.UniqueLayoutId))
            {
                throw new ArgumentException("No report layout " + dataSource.Parameters.UniqueLayoutId, nameof(dataSource));
            }
            return new BaseSydevanReport(dataSource);
        }
    }
}
