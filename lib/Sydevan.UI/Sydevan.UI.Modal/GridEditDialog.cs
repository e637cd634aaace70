using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ASMS2.BO;
using ASMS2.ClientSVC;

namespace Sydevan.UI.Modal
{
    /// <summary>
    /// Edits the rows of a property set's table in a grid, the given row chosen; OK saves them.
    /// </summary>
    public static class GridEditDialog
    {
        /// <summary>The id of the row chosen when OK saved every row; null when cancelled. The named columns are not shown.</summary>
        public static int? Edit(string propertySetName, string message, int? selectedId, params string[] hiddenColumns)
        {
            DataTable table = ClientServiceManager.GetPropertySetValues(propertySetName, false, 0);
            var grid = new DataGrid { ItemsSource = table.DefaultView, CanUserAddRows = true, CanUserDeleteRows = true };
            grid.AutoGeneratingColumn += (s, e) =>
            {
                e.Cancel = hiddenColumns.Contains(e.PropertyName);
                e.Column.IsReadOnly = e.PropertyName == "Id";
            };
            grid.SelectedItem = table.DefaultView.Cast<DataRowView>().FirstOrDefault(x => selectedId != null && x.Row.GetId() == selectedId);
            var error = new TextBlock { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8, 0, 8, 0) };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(new Button { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = new Thickness(4) });
            var panel = new DockPanel();
            var text = new TextBlock { Text = message, Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap, Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible };
            DockPanel.SetDock(text, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel.SetDock(error, Dock.Bottom);
            panel.Children.Add(text);
            panel.Children.Add(buttons);
            panel.Children.Add(error);
            panel.Children.Add(grid);
            var window = new Window
            {
                Title = propertySetName,
                Content = panel,
                Width = 700,
                Height = 500,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current?.MainWindow
            };
            ok.Click += async (s, e) =>
            {
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                ok.IsEnabled = false;
                if (await ClientServiceManager.TrySaveAsync(table))
                {
                    window.DialogResult = true;
                    return;
                }
                error.Text = table.GetSummary();
                ok.IsEnabled = true;
            };
            return window.ShowDialog() == true ? (grid.SelectedItem as DataRowView)?.Row.GetId() : null;
        }
    }
}
