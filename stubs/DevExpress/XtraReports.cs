// Stand-in for DevExpress (DevExpress.XtraReports.UI): a report holds its data source and its bands of labels; its
// document has one page per data row, each band's labels in turn, and the preview is a WPF window listing the pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.XtraReports.UI
{
    /// <summary>A band of a report: the labels it prints for each data row.</summary>
    public class Band
    {
        public List<XRLabel> Controls { get; set; } = new List<XRLabel>();
    }

    /// <summary>A label: its text followed by the value of the data field it is bound to, if any.</summary>
    public class XRLabel
    {
        public string Text { get; set; }
        public string Field { get; set; }
    }

    public class XtraReport
    {
        private List<string> mDocument;

        public event EventHandler SaveComponents;

        public object DataSource { get; set; }

        public List<Band> Bands { get; set; } = new List<Band>();

        public void CreateDocument(bool buildPagesInBackground)
        {
            DataTable table = ToTable(DataSource);
            mDocument = table.Rows.Cast<DataRow>()
                .Select(row => string.Join(Environment.NewLine, Bands.SelectMany(b => b.Controls).Select(label => label.Text
                    + (!string.IsNullOrEmpty(label.Field) && table.Columns.Contains(label.Field)
                        ? Convert.ToString(row[label.Field], CultureInfo.CurrentCulture)
                        : ""))))
                .ToList();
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
                Content = new ListBox { ItemsSource = mDocument }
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
