using System;
using System.Windows;

namespace ASMS2.UI
{
    public partial class MainWindow : ASMS2Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Sydevan.Asms2.Rest.Configuration.ProcessBarcode = scan => ProcessBarcodeData(null, scan);
            ApplicationManager.Initialize(this);
            ReloadLanguages();
            ConnectBarcodeReaders();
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
