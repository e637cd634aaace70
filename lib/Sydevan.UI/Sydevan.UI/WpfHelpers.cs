using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ASMS2.Common;
using DevExpress.Xpf.Grid;
using Sydevan.Data;

namespace Sydevan.UI
{
    /// <summary>
    /// Shows errors and messages to the user through the presenters the application sets (the main window's).
    /// </summary>
    public static class WpfHelpers
    {
        public static Action<string> UIErrorPresenter { get; set; }
        public static Action<string> UISuccessPresenter { get; set; }
        public static Action<string> UIWarningPresenter { get; set; }

        /// <summary>Shows the error; a WarningException as a warning.</summary>
        public static void ProcessException(this Exception ex)
        {
            if (ex is Sydevan.Data.WarningException)
            {
                UIWarningPresenter?.Invoke(ex.Message);
                return;
            }
            Logger.Error(ex);
            UIErrorPresenter?.Invoke(ex.Message);
        }

        /// <summary>Shows the message, if any: one that starts with "w:" as a warning, without that prefix.</summary>
        public static void ProcessMessage(UserMessage message)
        {
            if (message?.Text == null)
            {
                return;
            }
            if (message.Text.StartsWith("w:", StringComparison.Ordinal))
            {
                UIWarningPresenter?.Invoke(message.Text.Substring(2));
            }
            else
            {
                UISuccessPresenter?.Invoke(message.Text);
            }
        }

        /// <summary>Enables the element only where its licence module is granted.</summary>
        public static void ApplyLicense(DependencyObject element, bool hasModule)
        {
            element.SetValue(UIElement.IsEnabledProperty, hasModule);
        }

        /// <summary>The rows chosen in the grid, in a list of their own.</summary>
        public static IList GetSelectedRows(this GridControl grid)
        {
            return grid.SelectedItems.Cast<object>().ToList();
        }

        /// <summary>Fills the grid with the rows that load gives, read on a worker thread; the elements are disabled meanwhile.</summary>
        public static async void LoadGrid(GridControl grid, Func<object> load, params DependencyObject[] busy)
        {
            foreach (DependencyObject element in busy)
            {
                element.SetValue(UIElement.IsEnabledProperty, false);
            }
            try
            {
                grid.ItemsSource = (IEnumerable)await Task.Run(load);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            foreach (DependencyObject element in busy)
            {
                element.ClearValue(UIElement.IsEnabledProperty);
            }
        }

        /// <summary>Shows the message and a running progress bar over the grid's content.</summary>
        public static void BeginLoading(Grid grid, string message)
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = message, Margin = new Thickness(4) });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 200, Height = 16 });
            Grid.SetRowSpan(panel, Math.Max(1, grid.RowDefinitions.Count));
            Grid.SetColumnSpan(panel, Math.Max(1, grid.ColumnDefinitions.Count));
            grid.Children.Add(panel);
        }
    }
}
