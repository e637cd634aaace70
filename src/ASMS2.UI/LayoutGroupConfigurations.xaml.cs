/*
 * Builds the settings page: printing mode and printer lists, application languages, barcode
 * simulation, external optimizer options, display toggles, user and application setting grids,
 * database backup, product-id reseeding, cleanup and reindexing. The constructor fills every
 * control from ConfigurationSettings, ConfigurationSetting, Cowin and ConfigManager, localizes
 * labels, and wires handlers only after the initial values are set. The Loaded handler does grid
 * and language setup once, and refreshes the next product id on every load. Each handler writes
 * one group of settings, either through static setting properties or as ConfigurationSetting rows
 * saved through Asms2DbContext, and reports through the main window.
 */
using ASMS2.BL;
using ASMS2.Common;
using Sydevan.Asms2;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Optimizer;
using Sydevan.Asms2.Settings;
using Sydevan.Data;
using Sydevan.Data.Dynamic;
using Sydevan.Reports.Printer;
using Sydevan.UI;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid.LookUp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Diagnostics;

namespace ASMS2.UI
{
    /// <summary>
    /// Interaction logic for LayoutGroupConfigurations.xaml
    /// </summary>
    public partial class LayoutGroupConfigurations : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for BCEntry, the text typed into the barcode simulation editor.
        /// </summary>
        private string _bcentry;
        /// <summary>
        /// Static, so it is shared by all instances. This class only reads it, in
        /// DisplayHistory_Changed; a null value there throws, and ProcessException handles it.
        /// </summary>
        public static LookUpEdit editor;

        /// <summary>
        /// Raises PropertyChanged on every set, so clearing it to "" after a simulation also clears
        /// the bound editor.
        /// </summary>
        public string BCEntry
        {
            get => _bcentry;
            set
            {
                _bcentry = value;
                OnPropertyChanged("BCEntry");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        /// <summary>
        /// History of simulated barcodes, used as the editor's drop-down items; BtnBCSimulate_Click
        /// trims it from the front.
        /// </summary>
        private readonly ObservableCollection<string> m_barcodes;

        public LayoutGroupConfigurations()
        {
            try
            {



                InitializeComponent();
                // The barcode editor binds to this control's own BCEntry property, so its
                // DataContext must be this instance before SetBinding.
                this.editBC.DataContext = this;

                // Two-way with the PropertyChanged trigger keeps BCEntry current on each
                // keystroke, so pressing Enter simulates the text just typed.
                Binding binding = new Binding("BCEntry")
                {
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Mode = BindingMode.TwoWay
                };
                this.editBC.SetBinding(BaseEdit.EditValueProperty, binding);
                this.Loaded += LayoutGroupConfigurations_Loaded;

                // The address and port fields start disabled and are enabled only when shared
                // (out-of-process) printing is configured.
                this.PrinterAddressContainer.IsEnabled = false;

                if (!ConfigurationSettings.PrintReportsInProcess)
                {
                    this.sharedPrinter.IsChecked = true;
                    this.PrinterAddressContainer.IsEnabled = true;
                }

                this.printerAddress.Text = ConfigurationSettings.RemotePrinterAddress;
                // Fallback port shown when no remote port is stored; the HasValue block below
                // replaces it.
                this.printerPort.Text = "24995";
                this.availablePrinters.Text = ConfigurationSettings.AvailablePrinters;

                string defPrinter = ConfigurationSettings.DefaultPrinter;
                // Fills the default-printer list here because the printer text above was set
                // before the TextChanged handler is attached, so it raised no reload.
                ReloadDefaultPrinterItems(defPrinter);
                this.availablePrinters.TextChanged += AvailablePrinters_TextChanged;

                if (ConfigurationSettings.RemotePrinterPort.HasValue)
                {
                    this.printerPort.Text =
                        ConfigurationSettings.RemotePrinterPort.Value.ToString();
                }

                /* Local or Remote Printing */

                this.sharedPrinter.Click += delegate (object o, RoutedEventArgs e)
                {
                    this.PrinterAddressContainer.IsEnabled = false;
                    if (this.sharedPrinter.IsChecked.HasValue)
                    {
                        if (this.sharedPrinter.IsChecked.Value)
                        {
                            this.PrinterAddressContainer.IsEnabled = true;
                        }
                    }
                };
                /* SCAN HISTORY */
                this.TextScanHistory.Text = Languages.GetLocalizedString(
                "scanHistory");

                /* CONFIGURATIONS */
                this.ConfigsPanel.Caption = Languages.GetLocalizedString(
                "configurations");
                this.TextApplicationLanguage.Text = Languages.GetLocalizedString(
                "applicationLanguage");
                this.TextAvailableLanguages.Text = Languages.GetLocalizedString(
                "availableLanguages");
                this.TextAvailablePrinters.Text = Languages.GetLocalizedString(
                "availablePrinters");
                this.TextBarcodeResults.Text = Languages.GetLocalizedString(
                "barcodeSimulationResults");
                this.TextBarcodeSimulation.Text = Languages.GetLocalizedString(
                "barcodeSimulation");
                this.TextDebugging.Text = Languages.GetLocalizedString(
                "debugging");
                this.TextDefaultLanguage.Text = Languages.GetLocalizedString(
                "defaultLanguage");
                this.TextDefaultPrinter.Text = Languages.GetLocalizedString(
                "defaultPrinter");
                this.TextGridSettings.Text = Languages.GetLocalizedString(
                "gridSettings");
                this.TextLanguages.Text = Languages.GetLocalizedString(
                "languages");
                this.TextPrinting.Text = Languages.GetLocalizedString(
                "printing");
                this.TextPrintMode.Text = Languages.GetLocalizedString(
                "printMode");
                this.TextServiceAddAndPort.Text = Languages.GetLocalizedString(
                "serviceAddressAndPort");

                this.TextCowin.Text = Languages.GetLocalizedString(
                "textCowin");
                this.TextCowinArgs.Text = Languages.GetLocalizedString(
                "textCowinArgs");
                this.TextCowinPath.Text = Languages.GetLocalizedString(
                "textCowinPath");
                this.TextCowinPort.Text = Languages.GetLocalizedString(
                "textCowinPort");
                this.TextPOOptmizie.Text = Languages.GetLocalizedString(
                "textCowinScript");
                this.buttonSetPort.Content = Languages.GetLocalizedString(
                "btnCowinPort");
                this.buttonSetCowinArgs.Content = Languages.GetLocalizedString(
                "btnCowinArgs");
                this.buttonSetPOPptimize.Content = Languages.GetLocalizedString(
                "btnCowinScript");




                this.sharedPrinter.Content = Languages.GetLocalizedString(
                "sharedDevice");
                this.ButtonApply.Content = Languages.GetLocalizedString(
                "applyButton");
                this.ButtonAutoDetect.Content = Languages.GetLocalizedString(
                "autoDetectButton");
                this.ButtonChangeLanguage.Content = Languages.GetLocalizedString(
                "changeLanguageButton");
                this.ButtonDefaultLanguage.Content = Languages.GetLocalizedString(
                "setDefaultLanguageButton");
                this.ButtonSave.Content = Languages.GetLocalizedString(
                "saveButton");
                this.ButtonSetLanguages.Content = Languages.GetLocalizedString(
                "setLanguagesButton");
                this.ButtonSimulate.Content = Languages.GetLocalizedString(
                "simulateButton");
                this.Ping.Content = Languages.GetLocalizedString(
                "pingButton");

                this.editBC.PreviewKeyDown += EditBC_PreviewKeyDown;

                this.ButtonOpenLicenseInfo.Content = Languages.GetLocalizedString("showLicenseInfo");
                this.TextLicenseInfo.Text = Languages.GetLocalizedString("licenseInfo");

                ButtonOpenLicenseInfo.Click += ButtonOpenLicenseInfo_Click;


                beCowinPath.EditValue = Cowin.CowinPath;
                // Typing the editor as int lets SetCowinPort cast EditValue straight to int.
                textCowinPort.EditValueType = typeof(int);
                textCowinPort.EditValue = Cowin.CowinPort;
                textPOOptimize.EditValue = Cowin.CowinOptimizePOScript;
                textCowinArgs.EditValue = Cowin.CowinArgs;

                // Each checkbox gets its stored value before its handler is attached, so filling
                // it in does not save the value again or show a success message.
                checkDisplayScanMessages.EditValue = ConfigurationSetting.DisplayScanMessages;
                checkDisplayScanMessages.EditValueChanged += DisplayScanMessages_Changed;

                checkDisplayHistory.EditValue = ConfigurationSetting.DisplayHistory;
                checkDisplayHistory.EditValueChanged += DisplayHistory_Changed;

                checkShowAllTab.EditValue = ConfigurationSetting.ShowAllTab;
                checkShowAllTab.EditValueChanged += ShowAllTab_Changed;

                ButtonBackup.Click += ButtonBackup_Click;
                editCustomFormTitle.EditValue = ConfigurationSetting.ProductionCustomFormTitle;

                UIConfigurationOptions.InitializeLayoutManager(DockManagerLayoutGroupConfigurations);

                // Registers this instance on ASMS2Window so other code can reach the configuration
                // page.
                ASMS2Window.configs = this;

                // The readonly history list can only be assigned here in the constructor, and it
                // is also the editor's item source.
                editBC.ItemsSource = m_barcodes = new ObservableCollection<string>();

                stackPanelGridSettings.Visibility = Visibility.Collapsed;
                cleanupDays.EditValue = ConfigManager.DbCleanupDaysBefore.ToString();


            }
            catch (Exception ex)
            {
                // Any failure stops the rest of the setup, so controls after the failing step keep
                // their XAML defaults.
                ApplicationManager.ManageException(ex);
            }
        }


        private void ButtonBackup_Click(object sender, RoutedEventArgs e)
        {
            // A null or blank folder stops the backup before the database is touched.
            if (string.IsNullOrWhiteSpace(this.editBackupFolder.EditValue?.ToString()))
            {
                ApplicationManager.MainWindow.ShowError("Please select a folder to save to");
                return;
            }

            try
            {
                Sydevan.Asms2.DataModelling.BackUp.BackUpDatabase(this.editBackupFolder.EditValue.ToString());
                ApplicationManager.ShowNotification("Backup success!");
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        private void ButtonOpenLicenseInfo_Click(object sender, RoutedEventArgs e)
        {
            var aboutWindow = new SydevanInfoWindow(new Sydevan.SydevanLibrary.SydevanInfo.SydevanInfo(Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default));
            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Enter runs the same simulation as the Simulate button. Marking it handled keeps the
        /// editor from processing the key itself.
        /// </summary>
        private void EditBC_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                this.BtnBCSimulate_Click(null, null);
            }
        }

        /// <summary>
        /// Rebuilds the default-printer choices from the multi-line printer text and reselects
        /// defPrinter only if it is still listed; otherwise nothing is selected.
        /// </summary>
        private void ReloadDefaultPrinterItems(string defPrinter)
        {
            // Splits on both CR and LF and drops empty entries, so "HP\r\nCanon" gives
            // ["HP","Canon"], and Sort makes it ["Canon","HP"] with no blank entries from CRLF.
            string[] printerStringItems =
                this.availablePrinters.Text.Split(
                Environment.NewLine.ToCharArray(),
                StringSplitOptions.RemoveEmptyEntries);

            Array.Sort<string>(printerStringItems);

            this.defaultPrinter.Items.Clear();
            this.defaultPrinter.ItemsSource = printerStringItems;
            this.defaultPrinter.SelectedText = "";

            if (printerStringItems.Contains(defPrinter))
            {
                this.defaultPrinter.SelectedItem = defPrinter;
            }
        }
        /// <summary>
        /// Keeps the current default selection while the printer list is being edited, as long as
        /// that name still appears in the text.
        /// </summary>
        private void AvailablePrinters_TextChanged(
            object sender, TextChangedEventArgs e)
        {
            string defPrinter = (string)this.defaultPrinter.SelectedItem;
            this.ReloadDefaultPrinterItems(defPrinter);
        }

        /// <summary>
        /// Replaces the available-printers text with the sorted names of the locally installed
        /// printers.
        /// </summary>
        private void AutoDetectPrinters(
            object sender, RoutedEventArgs e)
        {
            if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                ApplicationManager.MainWindow.ShowSuccess(
                    Languages.GetLocalizedString("noPrintersFound"));
                return;
            }
            // Read before the text changes, so the previous choice can be reselected after the
            // list is rebuilt.
            string defPrinter = (string)this.defaultPrinter.SelectedItem;

            List<string> list = new List<string>();
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                list.Add(printer);
            }
            list.Sort();

            // Aggregate trims each name and joins them with new lines. It is safe from an empty
            // sequence here because a zero count returned above.
            this.availablePrinters.Text = list
                    .Aggregate((current, next)
                    => current.Trim() + Environment.NewLine + next.Trim());

            // Setting Text already fired the TextChanged reload; this call reselects the default
            // read before the change.
            this.ReloadDefaultPrinterItems(defPrinter);
        }


        /// <summary>
        /// Loaded can fire every time the control re-enters the visual tree; this flag limits the
        /// grid and language setup to the first time.
        /// </summary>
        bool loaded = false;

        private void LayoutGroupConfigurations_Loaded(object sender, RoutedEventArgs e)
        {
            if (!loaded)
            {
                loaded = true;
                ASMS2Window.ReloadLanguages();
                this.BindLanguages();
                gridUserSettings.AddRefreshButton();
                gridUserSettings.AddDeleteButton();
                gridUserSettings.AddApplyButton();
                // Single quotes in the user name are doubled so the name stays inside the quoted
                // filter literal.
                gridUserSettings.Filter = "SettingType = 'UserParam' And SettingFormat = 'Text' And UserId = '" + ConfigManager.UserName?.Replace("'", "''") + "'";
                // The factory looks up the thread's context each time it runs, not once at load.
                gridUserSettings.Factory = () => Asms2DbContext.GetThreadContext().Set<ConfigurationSetting>();



                gridAppSettings.AddRefreshButton();
                gridAppSettings.AddDeleteButton();
                gridAppSettings.AddApplyButton();
                gridAppSettings.Filter = "SettingType = 'AppParam' And SettingFormat = 'Text' And UserId = ?";
                gridAppSettings.Factory = () => Asms2DbContext.GetThreadContext().Set<ConfigurationSetting>();
            }
            try
            {
                // Shows the next product id as the table's current identity plus one; for example,
                // an identity of 480 shows 481.
                textCurrentProductId.EditValue = 1 + (Asms2DbContext.GetThreadContext().Database.SqlQuery<int>("select convert(int, ident_current('product'))").Single());
            }
            catch
            {

            }
        }

        /// <summary>
        /// Points both language combos at the same used-languages view and selects, by LCID, the
        /// rows whose ShortName matches the current and default language. It then preselects the
        /// used rows in the full application language list.
        /// </summary>
        private void BindLanguages()
        {


            DataView usedLanguagesView = ASMS2.BO.Translation.USED_LANGUAGES_TABLE.DefaultView;
            cbCurrentLanguage.ItemsSource = usedLanguagesView;
            cbDefaultLanguage.ItemsSource = usedLanguagesView;

            foreach (DataRowView drv in usedLanguagesView)
            {
                if (ASMS2.BO.Translation.CURRENT_LANGUAGE.Eq(drv["ShortName"] as string))
                {
                    cbCurrentLanguage.EditValue = drv["LCID"];
                }
                if (ASMS2.BO.Translation.DEFAULT_LANGUAGE.Eq(drv["ShortName"] as string))
                {
                    cbDefaultLanguage.EditValue = drv["LCID"];
                }
            }

            DataView appLanguagesView = ASMS2.BO.Translation.APP_LANGUAGES_TABLE.DefaultView;
            lbAppLanguages.ItemsSource = appLanguagesView;
            // Without a used-languages value nothing is preselected, and the list shows all
            // application languages unselected.
            if (ASMS2.BO.Translation.USED_LANGUAGES != null)
            {
                foreach (DataRowView drv in appLanguagesView)
                {
                    if (ASMS2.BO.Translation.IsLanguageUsed(drv["ShortName"] as string))
                    {
                        this.lbAppLanguages.SelectedItems.Add(drv);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the print mode, the printer list and the default printer first. For shared
        /// printing it then also saves the address and port, but only if the port parses.
        /// </summary>
        private void SavePrintingSettings(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as local printing, the same rule the constructor's click
            // handler uses.
            bool willPrintReportsInProcess = true;
            if (this.sharedPrinter.IsChecked.HasValue)
            {
                if (this.sharedPrinter.IsChecked.Value)
                {
                    willPrintReportsInProcess = false;
                }
            }

            ConfigurationSettings.PrintReportsInProcess =
                willPrintReportsInProcess;
            ConfigurationSettings.AvailablePrinters
                = this.availablePrinters.Text;
            ConfigurationSettings.DefaultPrinter
                = (string)this.defaultPrinter.SelectedItemValue;

            if (!willPrintReportsInProcess)
            {

                string printerAddress = this.printerAddress.Text.Trim();
                int printerPort;
                // When the port text is not a number, the address and port are left unchanged and
                // an error is shown. The mode and printer values set above stay saved.
                if (int.TryParse(this.printerPort.Text.Trim(), out printerPort))
                {

                    ConfigurationSettings.RemotePrinterAddress =
                        printerAddress;
                    ConfigurationSettings.RemotePrinterPort =
                        printerPort;

                    ApplicationManager.MainWindow.ShowSuccess(
                        Languages.GetLocalizedString("printerSettingsUpdated"));

                }
                else
                {
                    ApplicationManager.MainWindow.ShowError(
                        Languages.GetLocalizedString("errorPrinterSettingsUpdated"));
                }

            }
            else
            {
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("printerSettingsUpdated"));
            }
        }

        /// <summary>
        /// Checks the remote print service with the address and port as typed, without saving them.
        /// A blank address or a non-numeric port returns before any connection attempt.
        /// </summary>
        private void TestPrinterService(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.printerAddress.Text))
            {
                ApplicationManager.MainWindow.ShowError(
                Languages.GetLocalizedString("errorPrinterAddressEmpty"));
                return;
            }
            string printerAddress = this.printerAddress.Text.Trim();
            int printerPort;
            if (int.TryParse(this.printerPort.Text.Trim(), out printerPort))
            {
                PrinterProxy printerProxy = new PrinterProxy(printerAddress, printerPort);
                if (printerProxy.IsPrinterOnline())
                {
                    ApplicationManager.MainWindow.ShowSuccess(
                        Languages.GetLocalizedString("printerConnectionSuccess"));
                }
                else
                {
                    ApplicationManager.MainWindow.ShowError(
                        Languages.GetLocalizedString("errorPrinterConnectionFail"));
                }
            }
            else
            {
                ApplicationManager.MainWindow.ShowError(
                        Languages.GetLocalizedString("errorPortNaN"));
            }
        }

        /// <summary>
        /// Saves the chosen language as this user's CurrentLanguage row, updating it if it exists
        /// and creating it otherwise. It then reloads languages and rebinds the combos.
        /// </summary>
        private void ChangeCurrentLanguage(object sender, RoutedEventArgs e)
        {
            try
            {
                // The pattern match rejects both a missing selection and a row without a
                // ShortName, and both lead to the error in the else branch.
                if (this.cbCurrentLanguage.SelectedItem is DataRowView drv && !string.IsNullOrWhiteSpace(drv["ShortName"] as string))
                {

                    string shortName = drv["ShortName"] as string;

                    var result = Asms2DbContext.GetThreadContext().Set<ConfigurationSetting>().FirstOrDefault(x => x.UserId == ApplicationManager.UserName && x.SettingName == "CurrentLanguage");
                    if (result != null)
                    {
                        result.Settings = shortName;
                        result.Save();
                    }
                    else
                    {
                        result = Asms2DbContext.GetThreadContext().Create<ConfigurationSetting>(false);
                        result.SettingFormat = "Text";
                        result.SettingName = "CurrentLanguage";
                        result.UserId = ApplicationManager.UserName;
                        result.SettingType = "Param";
                        result.Settings = shortName;
                        result.Save();
                    }

                    // Reload must come before BindLanguages, because binding reads the current and
                    // default language from Translation.
                    ASMS2Window.ReloadLanguages();

                    this.BindLanguages();

                    ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("appLangUpdateSuccess"));
                }
                else
                    ApplicationManager.MainWindow.ShowError(
                        Languages.GetLocalizedString("errorNoAppLangChosen"));
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Same update-or-create flow as ChangeCurrentLanguage, but the DefaultLanguage row is
        /// found by name alone and created without a UserId, so it is not tied to one user.
        /// </summary>
        private void ChangeDefaultLanguage(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.cbDefaultLanguage.SelectedItem is DataRowView drv && !string.IsNullOrWhiteSpace(drv["ShortName"] as string))
                {

                    string shortName = drv["ShortName"] as string;

                    var result = Asms2DbContext.GetThreadContext().Set<ConfigurationSetting>().FirstOrDefault(x => x.SettingName == "DefaultLanguage");
                    if (result != null)
                    {
                        result.Settings = shortName;
                        result.Save();
                    }
                    else
                    {
                        result = Asms2DbContext.GetThreadContext().Create<ConfigurationSetting>(false);
                        result.SettingFormat = "Text";
                        result.SettingName = "DefaultLanguage";
                        result.SettingType = "Param";
                        result.Settings = shortName;
                        result.Save();
                    }

                    ASMS2Window.ReloadLanguages();

                    this.BindLanguages();

                    ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("defLangUpdateSuccess"));
                }
                else
                    ApplicationManager.MainWindow.ShowError(
                        Languages.GetLocalizedString("errorNoDefLangChosen"));
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Stores the selected languages as this user's UsedLanguages row, joined by ';' (for
        /// example "en;fr"). Rows without a ShortName are skipped, and an empty selection stores an
        /// empty string.
        /// </summary>
        private void SaveUsedLanguages(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> usedLanguages = new List<string>();
                foreach (DataRowView selected in this.lbAppLanguages.SelectedItems)
                {
                    string shortname = selected["ShortName"] as string;
                    if (!string.IsNullOrWhiteSpace(shortname))
                    {
                        usedLanguages.Add(shortname);
                    }
                }
                var result = Asms2DbContext.GetThreadContext().Set<ConfigurationSetting>().FirstOrDefault(x => x.UserId == ApplicationManager.UserName && x.SettingName == "UsedLanguages");
                if (result != null)
                {
                    result.Settings = string.Join(";", usedLanguages.ToArray());
                    result.Save();
                }
                else
                {
                    result = Asms2DbContext.GetThreadContext().Create<ConfigurationSetting>(false);
                    result.SettingFormat = "Text";
                    result.SettingName = "UsedLanguages";
                    result.UserId = ApplicationManager.UserName;
                    result.SettingType = "Param";
                    result.Settings = string.Join(";", usedLanguages.ToArray());
                    result.Save();
                }

                ASMS2Window.ReloadLanguages();
                this.BindLanguages();

                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("langUpdateSuccess"));
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        #region Events

        #region CONFIGURATION SETTINGS

        private void BtnSaveGridSettings_Click(object sender, RoutedEventArgs e)
        {
            // The WaitCursor shows a busy cursor until the using block disposes it, even if saving
            // throws.
            using (new WaitCursor())
            {
                ConfigurationSettingManager.SaveGridSettings();
            }
        }

        /// <summary>
        /// Processes the typed barcode through the main window's barcode pipeline and shows the
        /// message with the scanner message in brackets below it.
        /// </summary>
        private void BtnBCSimulate_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first, so an empty entry or a null result leaves no old text behind.
            this.BCResult.Text = "";
            if (!string.IsNullOrEmpty(this.BCEntry))
            {
                // Drops the oldest entries until at most 30 remain, so after the add the history
                // holds at most 31 barcodes.
                while (m_barcodes.Count > 30)
                    m_barcodes.RemoveAt(0);
                m_barcodes.Add(this.BCEntry);
                // A null sender is passed on to ProcessBarcodeData here.
                var res = ApplicationManager.MainWindow.ProcessBarcodeData(null, this.BCEntry);
                if (res != null)
                {
                    this.BCResult.Text = res.Message + "\n[" + res.ScannerMessage + "]";
                    this.BCResult.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                    // The background resets to white on each result and turns yellow only when the
                    // result is an error.
                    if (res.Error)
                        this.BCResult.Background = new SolidColorBrush(System.Windows.Media.Colors.Yellow);
                    // Clearing only after a result keeps the text in the editor when processing
                    // returned null.
                    this.BCEntry = "";
                }
            }
        }

        /// <summary>
        /// Lets the user pick the optimizer executable, starting in the folder of the stored path
        /// and with that file preselected when they exist.
        /// </summary>
        private void SelectCowinPath(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog()
                {
                    Filter = "Executable files (*.exe)|*.exe|All files (*.*)|*.*"
                };
                // Any exception from an empty or malformed stored path is ignored here, so the
                // dialog still opens with its default location.
                try
                {
                    if (Directory.Exists(Path.GetDirectoryName((string)beCowinPath.EditValue)))
                    {
                        ofd.InitialDirectory = Path.GetDirectoryName((string)beCowinPath.EditValue);
                    }
                    if (File.Exists((string)beCowinPath.EditValue))
                    {
                        ofd.FileName = Path.GetFileName((string)beCowinPath.EditValue);
                    }
                }
                catch { }

                // GetValueOrDefault treats a closed or cancelled dialog (false or null) as no
                // choice, so the stored path is only changed on OK.
                if (ofd.ShowDialog().GetValueOrDefault())
                {
                    this.beCowinPath.EditValue = ofd.FileName;
                    Cowin.CowinPath = ofd.FileName;
                    ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("cowinPath") + " '" + ofd.FileName + "'");
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        private void SetCowinPort(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null EditValue makes this unboxing throw; the catch reports it and the port
                // stays as it was.
                Cowin.CowinPort = (int)textCowinPort.EditValue;
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("cowinPort") + " " + Cowin.CowinPort);
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        private void SetPOPptimize(object sender, RoutedEventArgs e)
        {
            try
            {
                Cowin.CowinOptimizePOScript = (string)textPOOptimize.EditValue;
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("cowinScriptUpdated"));
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        private void SetCowinArgs(object sender, RoutedEventArgs e)
        {
            try
            {
                Cowin.CowinArgs = (string)textCowinArgs.EditValue;
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("cowinArgs") + " " + Cowin.CowinArgs);
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        /// <summary>
        /// Persists the show-all-tab toggle as soon as the checkbox changes. The cast to bool
        /// throws if EditValue is null, and the catch reports it.
        /// </summary>
        private void ShowAllTab_Changed(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                ConfigurationSetting.ShowAllTab = (bool)checkShowAllTab.EditValue;
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("showAllTab", "Show All Tab") + ": " + ConfigurationSetting.ShowAllTab);
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }
        /// <summary>
        /// Saves the history toggle and shows or collapses the shared editor to match.
        /// </summary>
        private void DisplayHistory_Changed(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                ConfigurationSetting.DisplayHistory = (bool)checkDisplayHistory.EditValue;
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("historyChanged") + " " + ConfigurationSetting.DisplayHistory);
                if (ConfigurationSetting.DisplayHistory)
                {
                    editor.Visibility = Visibility.Visible;
                }
                else
                {
                    editor.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        /// <summary>
        /// Saves the scan-message toggle as soon as the checkbox changes and reports the new value.
        /// </summary>
        private void DisplayScanMessages_Changed(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                ConfigurationSetting.DisplayScanMessages = (bool)checkDisplayScanMessages.EditValue;
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("scanDisplayChanged") + " " + ConfigurationSetting.DisplayScanMessages);
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        /// <summary>
        /// Saves the custom production form title. The message asks for a restart for the new title
        /// to show.
        /// </summary>
        private void ButtonCustomFormTitle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigurationSetting.ProductionCustomFormTitle = (string)editCustomFormTitle.EditValue;
                ApplicationManager.MainWindow.ShowSuccess("Title set. Please restart the app");
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        #endregion CONFIGURATION SETTINGS




        #endregion Events

        /// <summary>
        /// Reseeds the Product identity so the next insert gets a chosen id, but never one below
        /// existing ids or numeric '#B#' barcode suffixes.
        /// </summary>
        private void ButtonSetProductId_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new seed is the largest of 1, the highest Product id, the numeric tails of
                // '#B#' barcodes, and the entered value minus one. With input 500, max id 480 and
                // barcode '#B#510', the seed is 510 and the next id 511. The query returns the
                // seed.
                var newValue = Asms2DbContext.GetThreadContext().Database.SqlQuery<int>(@"
declare @newValue int
select @newValue = max(Id) from 
(
	select 1 as Id 
	union 
	select max(id) from Product
	union
	select convert(int, right(P6_Barcode, len(P6_Barcode) - 3)) from BC where P6_Barcode like '#B#%' and ISNUMERIC(right(P6_Barcode, len(P6_Barcode) - 3)) = 1
	union 
	select {0}
) a
DBCC CHECKIDENT ('Product', RESEED, @newValue);
select @newValue", (Convert.ToInt32(textCurrentProductId.EditValue ?? 0)) - 1).Single();

                // Shows the value the next insert will get, which can be higher than the value
                // typed in.
                textCurrentProductId.EditValue = (newValue + 1);
                WpfHelpers.ProcessMessage(UserMessage.OK("The next ProductId will be " + (newValue + 1)));
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        /// <summary>
        /// Deletes old data in the database using the number of days from the cleanup field. The
        /// button is disabled while it runs, so it cannot start twice.
        /// </summary>
        private async void BtnCleanup_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            this.btnCleanup.IsEnabled = false;
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                WpfHelpers.ProcessMessage(UserMessage.OK("Started database cleanup. This can take a few minutes."));
                // A non-numeric days value throws here, before any database work, and the catch
                // reports it.
                int days = int.Parse((string)cleanupDays.EditValue);
                // Task.Run keeps the long cleanup off the UI thread; await resumes on the UI
                // thread, so the message and the finally block can touch controls.
                int rows = await Task.Run(() => Asms2DbContext.CleanupDatabase(days));
                WpfHelpers.ProcessMessage(UserMessage.OK(rows.ToString() + " rows deleted in " + sw.Elapsed.ToString()));
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
            finally
            {
                // Runs on success and on failure, so the button and cursor always come back.
                btnCleanup.IsEnabled = true;
                this.Cursor = null;
            }
        }

        /// <summary>
        /// Rebuilds the database indexes on a background task with the same wait-cursor and
        /// button-disable pattern as the cleanup.
        /// </summary>
        private async void ButtonReindexDatabase_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            buttonReindexDatabase.IsEnabled = false;
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                WpfHelpers.ProcessMessage(UserMessage.OK("Started database reindexing. This can take a few minutes."));
                int.TryParse((string)cleanupDays.EditValue, out int days);
                await Task.Run(() => Asms2DbContext.ReindexDatabase());
                WpfHelpers.ProcessMessage(UserMessage.OK("Database reindexed in " + sw.Elapsed.ToString()));
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
            finally
            {
                buttonReindexDatabase.IsEnabled = true;
                this.Cursor = null;
            }
        }
    }

}
