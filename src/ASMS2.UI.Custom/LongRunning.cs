/*
 * Runs a caller-supplied action on a background task while a modal DevExpress dialog with a
 * loading indicator blocks the rest of the UI. When the action finishes or throws, the dialog is
 * closed.
 */
using Sydevan.UI;
using DevExpress.Xpf.Core;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ASMS2.UI.Custom
{
    public class LongRunning
    {
        public static void Execute(Action action)
        {
            DXDialog LoadingWindow = new DXDialog();
            LoadingWindow.Title = "Please wait...";
            LoadingWindow.Content = new Grid();
            LoadingWindow.Width = 300;
            LoadingWindow.Height = 200;
            WpfHelpers.BeginLoading((Grid)LoadingWindow.Content, "...executing...");

            // The LongRunning option asks the scheduler for a dedicated thread. An exception from
            // the action is passed to ProcessException rather than ending the task, so the close
            // step below still runs.
            Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            action.Invoke();
                        }
                        catch (Exception ex)
                        {
                            WpfHelpers.ProcessException(ex);
                        }
                        // After the action is done, just close the window...
                        LoadingWindow.Dispatcher.Invoke(() =>
                            {
                                // The HasValue check skips setting DialogResult if the dialog has
                                // already been closed, for example through its OK button.
                                if (!LoadingWindow.DialogResult.HasValue) LoadingWindow.DialogResult = true;
                            });
                    }, TaskCreationOptions.LongRunning);

            LoadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            LoadingWindow.Owner = Application.Current.MainWindow;

            LoadingWindow.ShowDialog(MessageBoxButton.OK);
        }
    }
}
