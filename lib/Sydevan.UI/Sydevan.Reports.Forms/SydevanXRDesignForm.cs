// The label designer window. The report designer and its renderer are not rebuilt: this plain window
// shows the fields of the report's data source, with the type and source column of each.
using System.Windows;
using System.Windows.Controls;
using Sydevan.Reports.DataSource;

namespace Sydevan.Reports.Forms
{
    public class SydevanXRDesignForm : Window
    {
        public SydevanXRDesignForm(ReportDataSource dataSource)
        {
            Title = dataSource.Parameters.DisplayName;
            Width = 600;
            Height = 500;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var fields = new DataGrid { IsReadOnly = true, AutoGenerateColumns = false, ItemsSource = dataSource.Fields };
            fields.Columns.Add(new DataGridTextColumn { Header = "Field", Binding = new System.Windows.Data.Binding(nameof(ReportField.Name)) });
            fields.Columns.Add(new DataGridTextColumn { Header = "Type", Binding = new System.Windows.Data.Binding(nameof(ReportField.Type) + ".Name") });
            fields.Columns.Add(new DataGridTextColumn { Header = "Source column", Binding = new System.Windows.Data.Binding(nameof(ReportField.SourceColumn)) });
            Content = fields;
        }
    }
}
