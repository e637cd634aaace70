/*
 * Builds a devices-and-signals management view. A tabbed grid set on the left lists devices,
 * enkeys, scanners and signals, and an object editor on the right shows the row picked in the
 * current grid. A change to the grids' DataContext is turned into a fresh edit object for the
 * editor. The editor's Apply and Delete buttons and the grid bar's Delete, Refresh and Add buttons
 * then write through these objects and finish with RefreshDevices and ValidateAmountOfDevices.
 * ApplicationManager module counts decide which tabs and Add buttons exist, cap how many enkeys
 * and scanners may be added, and enable the whole control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ASMS2.UI;
using Sydevan.SydevanLibrary.SydevanInfo;
using Sydevan.Asms2;
using Sydevan.Asms2.Alarms;
using Sydevan.Asms2.Devices;
using Sydevan.Asms2.Localization;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.UI;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;

namespace ASMS2.UI
{
    /// <summary>
    /// Interaction logic for LayoutDevices.xaml
    /// </summary>
    public partial class LayoutDevices : UserControl
    {
        /// <summary>
        /// Right-hand property editor. Its DataContext is the edit object that Apply and Delete act
        /// on, and it is set either by a row selection or by an Add button.
        /// </summary>
        ObjectEdit editor;
        BarButtonItem buttonSave;
        BarButtonItem buttonDelete;
        /// <summary>
        /// Tabbed grid host. Its DataContext follows the selected row, and Apply sets its
        /// newItemAdded and lastAddedValue fields to describe a newly saved item.
        /// </summary>
        MultiGridControl grids;

        public LayoutDevices()
        {
            InitializeComponent();
            this.leftSide.Caption = Languages.GetLocalizedString("externalDevicesAndSignals", ""); 
            this.rightSide.Caption = Languages.GetLocalizedString("properties", "");
            this.rightSide.Content = editor = new ObjectEdit();
            this.gridLayout.Children.Add(grids = new MultiGridControl());
            // The handler maps each new DataContext of the grids to an edit object for the editor.
            grids.DataContextChanged += new DependencyPropertyChangedEventHandler(Grids_DataContextChanged);
           
            buttonSave = editor.AddButton(Languages.GetLocalizedString("applyButton", ""),
                x => 
                {
                    ((BusinessEntity)x).GetValue<int>("Id");
                    var entity = Context.Validate<BusinessEntity>(x);
                    entity.Save();
                    RefreshDevices();
                    // The tab active when Apply is clicked decides how a new item is tagged. The
                    // devices tab uses prefixed string ids, while the enkeys, scanners and signals
                    // tabs use integer ids.
                    DocumentPanel activeGroup = grids.documentGroup.Items.OfType<DocumentPanel>().Where(y => y.IsActive == true).FirstOrDefault();
                    SignalEdit signalEdit = x as SignalEdit;
                    EnkeyEdit enkeyEdit = x as EnkeyEdit;
                    ScannerEdit scannerEdit = x as ScannerEdit;
                    // Cleared on every Apply, so it is left set only when a not-yet-stored item
                    // (Id 0) was just saved.
                    grids.newItemAdded = false;
                    if (activeGroup.Caption.ToString() == Languages.GetLocalizedString("devices", "") && signalEdit == null)
                    {
                        if (enkeyEdit != null && enkeyEdit.Id == 0)
                        {
                            // After Save, LastOrDefault over the whole loaded EnkeyDevice set
                            // picks the row to tag, and the code treats it as the one just
                            // inserted.
                            EnkeyDevice device = Asms2DbContext.GetThreadContext().Set<EnkeyDevice>().ToList().LastOrDefault();
                            grids.newItemAdded = true;
                            // Matches the devices tab's id format, which the delete and selection
                            // handlers parse back with Substring(3). For example, DeviceId 7 gives
                            // "ENK7".
                            grids.lastAddedValue = "ENK" + device.DeviceId.ToString();
                        }
                        if (scannerEdit != null && scannerEdit.Id == 0)
                        {
                            Scanner scanner = Asms2DbContext.GetThreadContext().Set<Scanner>().ToList().LastOrDefault();
                            grids.newItemAdded = true;
                            // Scanners are tagged by Id rather than a device number, so Id 3 gives
                            // "SCN3".
                            grids.lastAddedValue = "SCN" + scanner.Id.ToString();
                        }
                    }
                    else if (activeGroup.Caption.ToString() == Languages.GetLocalizedString("signals", "") && signalEdit != null)
                    {
                        if (signalEdit.Id == 0)
                        {
                            // On the signals tab the integer Id itself is stored, without a
                            // prefix.
                            Signal signal = Asms2DbContext.GetThreadContext().Set<Signal>().ToList().LastOrDefault();
                            grids.newItemAdded = true;
                            grids.lastAddedValue = signal.Id;
                        }
                    }
                    else if (enkeyEdit != null && enkeyEdit.Id == 0 && activeGroup.Caption.ToString() == Languages.GetLocalizedString("enkeys", ""))
                    {
                        EnkeyDevice device = Asms2DbContext.GetThreadContext().Set<EnkeyDevice>().ToList().LastOrDefault();
                        grids.newItemAdded = true;
                        grids.lastAddedValue = device.Id;
                    }
                    else if (scannerEdit != null && scannerEdit.Id == 0 && activeGroup.Caption.ToString() == Languages.GetLocalizedString("scanners", ""))
                    {
                        Scanner scanner = Asms2DbContext.GetThreadContext().Set<Scanner>().ToList().LastOrDefault();
                        grids.newItemAdded = true;
                        grids.lastAddedValue = scanner.Id;
                    }
                    // Rechecks the enkey and scanner caps after the save, so each Add button hides
                    // once its limit is reached.
                    ValidateAmountOfDevices();
                    return Languages.GetLocalizedString("saved", "");
                }, "Apply", false);
            buttonDelete =editor.AddButton(Languages.GetLocalizedString("deleteButton", ""), x =>
             {
                 // Deletion goes through the persistent-entity base, so whichever edit type the
                 // editor holds can be removed here.
                 var entity = Context.Validate<Asms2PersistentEntity>(x);
                 entity.Delete(); RefreshDevices();
                 ValidateAmountOfDevices();
                 return Languages.GetLocalizedString("deleted", "");
             }, "Delete", false
                 );

            grids.AddButton(Languages.GetLocalizedString("deleteChosen", ""), x =>
            {
                GridControl grid = grids.GetCurrentGrid();
                // Each selected row is mapped to a fresh edit object that carries only its key and
                // has rules enabled, and Delete is called on it.
                foreach (int i in grid.DataController.Selection.GetSelectedRows())
                {
                    object obj = grid.GetRow(i);
                    if (obj is DeviceUnionView dev)
                    {
                        if (dev.Id.StartsWith("ENK"))
                        {
                            EnkeyEdit enkey = Context.Create<EnkeyEdit>();
                            enkey.RulesEnabled = true;
                            // Strips the three-character prefix, so "ENK12" becomes DeviceId 12.
                            // Enkeys are keyed by DeviceId, scanners by Id.
                            enkey.DeviceId = int.Parse(dev.Id.Substring(3));
                            enkey.Delete();
                        }
                        else if (dev.Id.StartsWith("SCN"))
                        {
                            ScannerEdit scanner = Context.Create<ScannerEdit>();
                            scanner.RulesEnabled = true;
                            scanner.Id = int.Parse(dev.Id.Substring(3));
                            scanner.Delete();
                        }
                    }
                    else if (obj is EnkeyView en)
                    {
                        EnkeyEdit enkey = Context.Create<EnkeyEdit>();
                        enkey.RulesEnabled = true;
                        enkey.DeviceId = en.DeviceId;
                        enkey.Delete();
                    }
                    else if (obj is ScannerView sc)
                    {
                        ScannerEdit scanner = Context.Create<ScannerEdit>();
                        scanner.RulesEnabled = true;
                        scanner.Id = sc.Id;
                        scanner.Delete();
                    }
                    else
                    {
                        // Any row that is not a device, enkey or scanner view is handled as a
                        // signal view.
                        SignalView sig = obj as SignalView;
                        SignalEdit signal = Context.Create<SignalEdit>();
                        signal.RulesEnabled = true;
                        signal.Id = sig.Id;
                        signal.Delete();
                    }
                }
                // Refresh and the cap check run once after the loop, not once per deleted row.
                RefreshDevices();
                ValidateAmountOfDevices();
                return "";
            }, "Delete");

            grids.AddButton(Languages.GetLocalizedString("refreshButton", ""),
                x => 
                { 
                    RefreshDevices();
                    return UserMessage.OK(Languages.GetLocalizedString("dataRefreshed", ""));
                }, "Refresh");


            // The Add Enkey button exists only when the module count is nonzero. Its handler still
            // compares the stored EnkeyDevice count against that count before opening a blank
            // editor.
            if (ApplicationManager.NofModule("EXT_NOOFENKEY") != 0)
            {
                grids.AddButton(Languages.GetLocalizedString("addEnkeyButton", ""),
                    x =>
                    {
                        // For example, with a count of 4 and 4 enkeys stored, the exception is
                        // thrown instead of switching tabs.
                        if (Asms2DbContext.GetThreadContext().Set<EnkeyDevice>().Count() < ApplicationManager.NofModule("EXT_NOOFENKEY"))
                        {
                            // Switches to the enkeys tab first, then puts a new EnkeyEdit in the
                            // editor, which Apply treats as new while its Id is 0.
                            grids.changeTab(Languages.GetLocalizedString("enkeys", ""));
                            editor.DataContext = Context.Create<EnkeyEdit>();
                            return null;
                        }
                        else
                            throw new Exception(Languages.GetLocalizedString("errorMaxAmountOfEnkeys", ""));    
                    }, "Add");
            }

            if (ApplicationManager.NofModule("EXT_NOOFScanners") != 0)
            {
                grids.AddButton(Languages.GetLocalizedString("addScannerButton", ""),
                    x =>
                    {
                        // Same cap check as for enkeys, here against the stored Scanner count and
                        // the scanner module count.
                        if (Asms2DbContext.GetThreadContext().Set<Scanner>().Count() < ApplicationManager.NofModule("EXT_NOOFScanners"))
                        {
                            grids.changeTab(Languages.GetLocalizedString("scanners", ""));
                            editor.DataContext = Context.Create<ScannerEdit>();
                            return null;
                        }
                        else
                            throw new Exception(Languages.GetLocalizedString("errorMaxAmountOfScanners", ""));
                    }, "Add");
            }

            // The signal Add button and the signals grid both depend on the enkey module count,
            // not on a separate signal count.
            if (ApplicationManager.NofModule("EXT_NOOFENKEY") != 0)
            {
                grids.AddButton(Languages.GetLocalizedString("addSignalButton", ""),
                    x =>
                    {
                        grids.changeTab(Languages.GetLocalizedString("signals", ""));
                        editor.DataContext = Context.Create<SignalEdit>();
                        return null;
                    }, "Add");
            }
            // Grid creation waits for Loaded, and the handler detaches itself so it runs only
            // once.
            this.Loaded += LayoutDevices_Loaded;
            UIConfigurationOptions.InitializeLayoutManager(this.DockManagerLayoutGroupDevices);

            // Both license events rerun ApplyLicense through the Dispatcher, because it changes UI
            // elements.
            ProductLicenseActivation.Default.CodeMeterFound += (x, y) =>
            {
                this.Dispatcher.Invoke(() => ApplyLicense());
            };
            ProductLicenseActivation.Default.CodeMeterLost += (x, y) =>
            {
                this.Dispatcher.Invoke(() => ApplyLicense());
            };
            // Initial run, so the enabled state and Add button visibility match the current
            // license before any event fires.
            ApplyLicense();
        }

        private void ApplyLicense()
        {
            ValidateAmountOfDevices();

            // The whole view is disabled unless the enkey or the scanner count is positive.
            this.IsEnabled =ApplicationManager.NofModule("EXT_NOOFENKEY") > 0 || ApplicationManager.NofModule("EXT_NOOFScanners") > 0;
        }

        private void LayoutDevices_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= LayoutDevices_Loaded;
            CreateGrids();
        }
        private void ValidateAmountOfDevices()
        {
            // Buttons are found by their localized caption, matching the text used when they were
            // added. If a button was never added because its module count was 0, the lookup
            // returns null and the check is skipped.
            var btn = (BarButtonItem)grids.statusBar.Items.Where(x => x.GetType() == typeof(BarButtonItem)
                    && ((BarButtonItem)x).Content.ToString() == Languages.GetLocalizedString("addEnkeyButton", "")).FirstOrDefault();
            if (btn != null)
            {
                // Using >= hides the button at the cap. With a count of 2, two stored enkeys hide
                // it and one stored enkey shows it.
                if (Asms2DbContext.GetThreadContext().Set<EnkeyDevice>().Count() >= ApplicationManager.NofModule("EXT_NOOFENKEY"))
                {
                    btn.IsVisible = false;
                }
                else
                {
                    btn.IsVisible = true;
                }
            }
                

            var btnScanner= (BarButtonItem)grids.statusBar.Items.Where(x => x.GetType() == typeof(BarButtonItem)
                    && ((BarButtonItem)x).Content.ToString() == Languages.GetLocalizedString("addScannerButton", "")).FirstOrDefault();
            if (btnScanner != null)
            {
                if (Asms2DbContext.GetThreadContext().Set<Scanner>().Count() >= ApplicationManager.NofModule("EXT_NOOFScanners"))
                {
                    btnScanner.IsVisible = false;
                }
                else
                {
                    btnScanner.IsVisible = true;
                }
            }
        }

        private void Grids_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext, or a row type not listed below, clears the editor.
            if (e.NewValue != null)
            {
                // Devices-tab rows carry a prefixed string Id. A row with neither prefix leaves
                // the editor unchanged.
                if (e.NewValue is DeviceUnionView xd)
                {
                    if (xd.Id.StartsWith("ENK"))
                    {
                        // Each selection builds a fresh edit object that holds only the key, in
                        // the same way the bulk delete does.
                        EnkeyEdit enkey = Context.Create<EnkeyEdit>();
                        enkey.RulesEnabled = true;
                        enkey.DeviceId = int.Parse(xd.Id.Substring(3));
                        editor.DataContext = enkey;
                    }
                    else if (xd.Id.StartsWith("SCN"))
                    {
                        ScannerEdit scanner = Context.Create<ScannerEdit>();
                        scanner.RulesEnabled = true;
                        scanner.Id = int.Parse(xd.Id.Substring(3));
                        editor.DataContext = scanner;
                    }
                }
                else if (e.NewValue is EnkeyView xe)
                {
                    EnkeyEdit enkey = Context.Create<EnkeyEdit>();
                    enkey.RulesEnabled = true;
                    enkey.DeviceId = xe.DeviceId;
                    editor.DataContext = enkey;
                }
                else if (e.NewValue is ScannerView xs)
                {
                    ScannerEdit scanner = Context.Create<ScannerEdit>();
                    scanner.RulesEnabled = true;
                    scanner.Id = xs.Id;
                    editor.DataContext = scanner;
                }
                else if (e.NewValue is SignalView xc)
                {
                    SignalEdit signal = Context.Create<SignalEdit>();
                    signal.RulesEnabled = true;
                    signal.Id = xc.Id;
                    editor.DataContext = signal;
                }
                else
                {
                    editor.DataContext = null;
                }
            }
            else
            {
                editor.DataContext = null;
            }

               
        }

        private void CreateGrids()
        {
            // The devices tab is always added, and the others depend on module counts, in the
            // order devices, enkeys, scanners, signals. Each grid gets a query delegate rather
            // than loaded data.
            grids.AddGrid(Languages.GetLocalizedString("devices", ""), () => DeviceUnionView.Query().ToList(), "Grid_Devices");

            if (ApplicationManager.NofModule("EXT_NOOFENKEY") != 0)
                grids.AddGrid(Languages.GetLocalizedString("enkeys", ""),  () => Context.CreateQuery<EnkeyDevice, EnkeyView>().ToList(), "Grid_Enkeys");

            if (ApplicationManager.NofModule("EXT_NOOFScanners") != 0)
                grids.AddGrid(Languages.GetLocalizedString("scanners", ""), () => Context.CreateQuery<Scanner, ScannerView>().ToList(), "Grid_Scanners");

            if (ApplicationManager.NofModule("EXT_NOOFENKEY") != 0)
                grids.AddGrid(Languages.GetLocalizedString("signals", ""), () => Context.CreateQuery<Signal, SignalView>().ToList(), "Grid_Signals");
            // Search and group buttons are added after all grids exist.
            grids.AddSearchAndGroupButtons();
        }

        private void RefreshDevices()
        {
            // Every save, delete and refresh in this view reconnects barcode readers on the main
            // window before reloading all grids.
            ApplicationManager.MainWindow.ConnectBarcodeReaders();
            grids.RefreshAll();
        }

        /// <summary>
        /// Saves the editor's current object and reports success. Any exception is passed to
        /// WpfHelpers.ProcessException instead of propagating.
        /// </summary>
        private void SaveEditingItem(object sender, ItemClickEventArgs e)
        {
            
                try
            {
                var entity = Context.Validate<BusinessEntity>(editor.DataContext);
                entity.Save();
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("successSave", ""));
                RefreshDevices();
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        private void DeleteDevice(object sender, ItemClickEventArgs e)
        {
        }

        /// <summary>
        /// Item-click handler that only delegates to RefreshDevices.
        /// </summary>
        private void RefreshAll(object sender, ItemClickEventArgs e)
        {
            RefreshDevices();
        }
    }
}
