// Stand-in for DevExpress (DevExpress.XtraReports.UI): a report holds its data source; its document is the table of
// the data rows, and the preview is a WPF window listing them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        private DataTable mDocument;

        public event EventHandler SaveComponents;

        public object DataSource { get; set; }

        public void CreateDocument(bool buildPagesInBackground)
        {
            mDocument = ToTable(DataSource);
        }

        public void ShowPreviewDialog()
        {
            if (mDocument == null)
            {
                CreateDocument(false);
            }
            var window = new Window
            {
                Title = GetType().Name,
                Width = 800,
                Height = 600,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = new DataGrid { ItemsSource = mDocument.DefaultView, IsReadOnly = true }
            };
            window.ShowDialog();
        }

        protected virtual void OnSaveComponents(EventArgs e)
        {
            SaveComponents?.Invoke(this, e);
        }

        // One table row per data row: a dictionary's keys or an object's properties become the columns.
        private static DataTable ToTable(object source)
        {
            var table = new DataTable();
            if (source is IListSource listSource)
            {
                source = listSource.GetList();
            }
            IEnumerable rows = source is IEnumerable enumerable && !(source is string) && !(source is IDictionary<string, object>)
                ? enumerable
                : new[] { source };
            foreach (object row in rows)
            {
                if (row == null)
                {
                    continue;
                }
                IDictionary<string, object> values = row as IDictionary<string, object>
                    ?? TypeDescriptor.GetProperties(row).Cast<PropertyDescriptor>().ToDictionary(p => p.Name, p => p.GetValue(row));
                foreach (string name in values.Keys.Where(name => !table.Columns.Contains(name)))
                {
                    table.Columns.Add(name, typeof(object));
                }
                DataRow dataRow = table.NewRow();
                foreach (KeyValuePair<string, object> value in values)
                {
                    dataRow[value.Key] = value.Value ?? DBNull.Value;
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }
    }
}
