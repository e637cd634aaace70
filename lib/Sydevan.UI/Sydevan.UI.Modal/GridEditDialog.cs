/*
 * Loads a property set's rows into a DataTable and shows them in an editable WPF DataGrid, with an
 * optional message above it. The grid sits in a window built by Dialog.CreateWindow, whose OK
 * action commits the current row and saves the whole table through the client service. After the
 * window closes, the id of the selected row is read from the grid.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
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
                // A column is generated unless its name is in hiddenColumns; the Id column is
                // shown read-only.
                e.Cancel = hiddenColumns.Contains(e.PropertyName);
                e.Column.IsReadOnly = e.PropertyName == "Id";
            };
            // With a null selectedId, or an id no row has, nothing is selected.
            grid.SelectedItem = table.DefaultView.Cast<DataRowView>().FirstOrDefault(x => selectedId != null && x.Row.GetId() == selectedId);
            var panel = new DockPanel();
            var text = new TextBlock { Text = message, Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap, Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible };
            DockPanel.SetDock(text, Dock.Top);
            panel.Children.Add(text);
            panel.Children.Add(grid);
            Window window = Dialog.CreateWindow(propertySetName, panel, async () =>
            {
                // Commits the row being edited first, since an edit in progress is not yet in the
                // table and would not be saved.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                if (!await ClientServiceManager.TrySaveAsync(table))
                {
                    // A failed save throws, with the table's summary as the message, instead of
                    // completing the OK action.
                    throw new InvalidOperationException(table.GetSummary());
                }
            }, out _);
            window.SizeToContent = SizeToContent.Manual;
            window.MaxHeight = double.PositiveInfinity;
            window.Width = 700;
            window.Height = 500;
            // A cancelled dialog, or one with no selected row, gives null.
            return window.ShowDialog() == true ? (grid.SelectedItem as DataRowView)?.Row.GetId() : null;
        }
    }
}
