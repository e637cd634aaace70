using System;
using System.Windows;
using DevExpress.Mvvm.POCO;
using Sydevan.Asms2;
using Sydevan.Asms2.Settings;

namespace ASMS2.UI
{
    public partial class MainWindow : ASMS2Window
    {
        public MainWindow()
        {
            InitializeComponent();
            HistoryEditor.ItemsSource = History.historyList;
            LayoutGroupConfigurations.editor = HistoryEditor;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Sydevan.Asms2.Rest.Configuration.ProcessBarcode = scan => ProcessBarcodeData(null, scan);
            try
            {
                ApplicationManager.Initialize(this);
                ReloadLanguages();
                HistoryEditor.Visibility = ConfigurationSetting.DisplayHistory ? Visibility.Visible : Visibility.Collapsed;
                ConnectBarcodeReaders();
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow = this;
                DataContext ??= ViewModelSource.Create<MyViewModel>();
                ApplicationManager.ManageException(ex);
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            ApplicationManager.Exit();
        }

        private void OpenConfigurations(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutGroupConfigurations();
        }

        private void OpenImportExport(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutImportExportExec();
        }
    }
}
