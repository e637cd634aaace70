/*
 * Builds a form with a grid of the labels in the report's first band, where each label's text and
 * bound field can be edited in place. A Save button under the grid writes the layout. The report
 * comes from the serializer for the data source's client, so saving goes through the
 * SaveComponents handler that the serializer attached when loading.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ASMS2.Common;
using DevExpress.XtraReports.UI;
using Sydevan.Reports.DataSource;
using Sydevan.Reports.Serialization;

namespace Sydevan.Reports.Forms
{
    /// <summary>
    /// The label designer: the labels of the report's band, each a text and the data source field it shows.
    /// Save raises the report's SaveComponents, which stores its layout.
    /// </summary>
    public class SydevanXRDesignForm : Form
    {
        private readonly BaseSydevanReport mReport;

        public SydevanXRDesignForm(ReportDataSource dataSource)
        {
            mReport = BaseReportSerializer.GetSerializer(dataSource.Client).Load(dataSource);
            Text = dataSource.Parameters.DisplayName;
            Width = 600;
            Height = 500;
            StartPosition = FormStartPosition.CenterScreen;
            // The BindingList wraps the band's own control list, so edits in the grid change the
            // report's labels directly, with nothing to copy back.
            var labels = new BindingList<XRLabel>(mReport.Bands[0].Controls);
            var grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, DataSource = labels };
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Text", DataPropertyName = nameof(XRLabel.Text) });
            grid.Columns.Add(new DataGridViewComboBoxColumn
            {
                HeaderText = "Field",
                DataPropertyName = nameof(XRLabel.Field),
                DataSource = new[] { "" }.Concat(dataSource.Fields.Select(x => x.Name)).Concat(labels.Select(x => x.Field))
                    .Where(x => x != null).Distinct().ToList()
            });
            var save = new Button { Text = "Save", Dock = DockStyle.Bottom };
            save.Click += (sender, e) =>
            {
                try
                {
                    // Commits the cell still being edited, otherwise the last change would be
                    // missing from the saved layout.
                    grid.EndEdit();
                    mReport.SaveDesign();
                }
                catch (Exception ex)
                {
                    // A failed save is logged and shown in a message box, and the form stays open
                    // with the user's edits.
                    Logger.Error(ex);
                    MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            Controls.Add(grid);
            Controls.Add(save);
        }
    }
}
