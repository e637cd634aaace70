/*
 * Main window of the application. It registers the custom criteria functions before building its
 * controls, and on load it initializes the application, its languages and its barcode readers.
 * Each menu handler replaces Screen's content with a screen. Most screens are built anew on every
 * open, but the products and product-list screens are built once, kept in fields and shown again.
 * The locations and products screens share the window's one work space.
 */
using System;
using System.Windows;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.POCO;
using Sydevan.Asms2;
using Sydevan.Asms2.Settings;
using Sydevan.Desktop.Extensions;

namespace ASMS2.UI
{
    public partial class MainWindow : ASMS2Window
    {
        /// <summary>
        /// A single work space, handed to both the locations and the products screens.
        /// </summary>
        private readonly WorkSpace mWorkSpace = new WorkSpace();
        /// <summary>
        /// Both screens are created on their first open and then reused, so returning to them keeps
        /// their state.
        /// </summary>
        private LayoutGroupProduct mProducts;
        private LayoutGroups.LayoutProducts mLayoutProducts;

        public MainWindow()
        {
            // Registering these before InitializeComponent makes the functions known to criteria
            // parsing before any of the window's controls exist.
            Array.ForEach(new ICustomFunctionOperator[] { new MapValue(), new LookupTableLabel(), new LookupTableCode(),
                new FormatDecimal(), new FormatDate(), new StoredProcedure(), new FindAliasKey() }, CriteriaOperator.RegisterCustomFunction);
            InitializeComponent();
            HistoryEditor.ItemsSource = History.historyList;
            // The configurations screen reaches the history editor through this static field.
            LayoutGroupConfigurations.editor = HistoryEditor;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // This is set before the try, so scans are routed to this window's barcode handling
            // even when the rest of the start fails.
            Sydevan.Asms2.Rest.Configuration.ProcessBarcode = scan => ProcessBarcodeData(null, scan);
            try
            {
                ApplicationManager.Initialize(this);
                ReloadLanguages();
                // The history editor is shown only when the DisplayHistory setting is on.
                HistoryEditor.Visibility = ConfigurationSetting.DisplayHistory ? Visibility.Visible : Visibility.Collapsed;
                ConnectBarcodeReaders();
            }
            catch (Exception ex)
            {
                // Whatever step failed, the window still becomes the main window and gets a view
                // model if it has no data context, before the exception is handed to the
                // application manager.
                ApplicationManager.MainWindow = this;
                DataContext ??= ViewModelSource.Create<MyViewModel>();
                ApplicationManager.ManageException(ex);
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Closing the main window ends the application through the application manager.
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

        private void OpenLookupTables(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutLookupTables();
        }

        private void OpenCuttingMachines(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutGroups.LayoutCuttingMachines();
        }

        private void OpenProductionMachines(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutProductionMachines();
        }

        private void OpenMachines(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutGroups.LayoutMachines();
        }

        private void OpenOperators(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutGroups.LayoutOperators();
        }

        private void OpenOperationStates(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutGroups.LayoutOperationStates();
        }

        private void OpenProductionOrders(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutGroups.LayoutProductionOrders();
        }

        private void OpenProductionOrdersControl(object sender, RoutedEventArgs e)
        {
            Screen.Content = new Custom.ProductionOrdersControl();
        }

        private void OpenDevices(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutDevices();
        }

        private void OpenAudit(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutAudit();
        }

        private void OpenSalesOrders(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutGroups.LayoutSalesOrders();
        }

        private void OpenReservations(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutReservations();
        }

        private void OpenDataProfiles(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutDataProfiles();
        }

        private void OpenDataModelling(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutDataModeling();
        }

        private void OpenLocations(object sender, RoutedEventArgs e)
        {
            // Locations are managed over the window's shared work space.
            Screen.Content = new LayoutLocations(new LayoutGroupLocationManager(mWorkSpace));
        }

        private void OpenLocationTypes(object sender, RoutedEventArgs e)
        {
            // Only the manager's layout group is shown, and the manager itself is not kept.
            Screen.Content = new LayoutGroupLocationTypeManager(new LayoutGroupLocationType()).LayoutGroupLocationType;
        }

        private void OpenLocationTypeLayout(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutLocationType();
        }

        private void OpenProducts(object sender, RoutedEventArgs e)
        {
            // The ??= operator builds the products screen only when none is kept yet; every later
            // open shows that same instance.
            Screen.Content = mProducts ??= new LayoutGroupProductGroupManager(mWorkSpace).LayoutGroupProduct;
        }

        private void OpenProductList(object sender, RoutedEventArgs e)
        {
            // The product list follows the same build-once rule as the products screen.
            Screen.Content = mLayoutProducts ??= new LayoutGroups.LayoutProducts();
        }

        private void OpenProductGroups(object sender, RoutedEventArgs e)
        {
            Screen.Content = new LayoutProductGroupsModeling();
        }
    }
}
