using System;
using DevExpress.XtraReports.UI;
using Sydevan.Reports.DataSource;

namespace Sydevan.Reports.Forms
{
    /// <summary>A report over a Sydevan data source: its data is the source's generated table.</summary>
    public class BaseSydevanReport : XtraReport
    {
        public BaseSydevanReport(ReportDataSource dataSource)
        {
            SydevanDataSource = dataSource;
            DataSource = dataSource.Table ?? dataSource.GenerateDataTable();
        }

        public ReportDataSource SydevanDataSource { get; }

        /// <summary>Raises SaveComponents: the designer's save.</summary>
        internal void SaveDesign()
        {
            OnSaveComponents(EventArgs.Empty);
        }
    }
}
