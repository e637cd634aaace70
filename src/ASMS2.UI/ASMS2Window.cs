/*
 * A base DevExpress window that shows user messages from any thread, connects serial barcode
 * scanners and handles their scans, and reloads UI languages from cached configuration settings.
 * ConnectBarcodeReaders opens one BarcodeSerialReader per COM port and wires ProcessBarcodeData
 * and ProcessBarcodeError as its callbacks. Each scan is resolved to a scanner, sent to the server
 * through ClientServiceManager.InsertBC, may open an article import dialog locally or on another
 * machine, and may be answered on a two-way scanner. The static configs panel and the static
 * displayingDialog flag are shared by every window instance. The serialreaders list belongs to
 * each instance.
 */
using ASMS2.BL;
using ASMS2.BL.BarcodeASMS;
using ASMS2.BL.BarcodeScanning;
using ASMS2.BO;
using ASMS2.BO.EF;
using ASMS2.ClientSVC;
using ASMS2.Common;
using ASMS2.UI.Controls;
using Sydevan.Data;
using Sydevan.Data.Cache;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ASMS2.UI
{
    public class ASMS2Window : DevExpress.Xpf.Core.DXWindow
    {
        /// <summary>
        /// Cached delegate used to marshal ShowMessage onto the dispatcher thread when it is called
        /// from a reader thread.
        /// </summary>
        private ShowMessageDelegate showMessageDelegate;
        private delegate void ShowMessageDelegate(string message, string caption);

        public ASMS2Window()
        {
            showMessageDelegate = new ShowMessageDelegate(ShowMessage);
            Sydevan.Reports.DataAccess.ASMS2.ConnectionString = Common.ConfigManager.ConnectionStringASMS2;
        }

        protected List<BarcodeSerialReader> serialreaders;

        //Used By RightPanel layout
        public static LayoutGroupConfigurations configs = null;

        /// <summary>
        /// Null exceptions are ignored. Otherwise the message is shown as an error and the
        /// exception is logged.
        /// </summary>
        public void ManageException(Exception ex)
        {
            if (ex != null)
            {
                this.ShowError(ex.Message);
                Logger.Error(ex);
            }
        }

        public void ShowWarning(string message)
        {
            this.ShowMessage(message, "Warning");
        }

        public void ShowError(string message)
        {
            this.ShowMessage(message, "Error");
        }

        /// <summary>
        /// Callable from any thread. On the UI thread it shows the message and appends a history
        /// entry whose Id is the current count plus one, e.g. 4 when three entries exist. From any
        /// other thread it re-enters itself synchronously through Dispatcher.Invoke.
        /// </summary>
        protected void ShowMessage(string message, string caption)
        {
            if (this.Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                try
                {
                    (this.DataContext as MyViewModel).Show(message, caption);
                    Sydevan.Asms2.History.historyList.Add(new Sydevan.Asms2.MessageHistoryItem(){ Id = Sydevan.Asms2.History.historyList.Count + 1, Message = message, Time = DateTime.Now, Type = caption});
                }
                catch (Exception)
                {
                }
            }
            else if (showMessageDelegate != null)
                this.Dispatcher.Invoke(showMessageDelegate, message, caption);
        }

        public void ShowSuccess(string message)
        {
            this.ShowMessage(message, "Success");
        }

        /// <summary>
        /// Connect to all barcode readers and show status.
        /// Barcode readers must be reconnected after every login
        /// </summary>
        public int ConnectBarcodeReaders()
        {
            // Counts opened ports, not scanners. For example, two scanners on COM3 and one on COM4
            // give 2 when both ports open.
            int connectCount = 0;

            List<Scanner> scanners = Scanners.GetScanners();

            //reload all scanner as some users might have logged out
            if (serialreaders == null)
            {
                serialreaders = new List<BarcodeSerialReader>();
            }
            else
            {
                // Existing readers are de-initialised before the list is cleared, so their ports
                // are released before being reopened below.
                foreach (BarcodeSerialReader reader in serialreaders)
                {
                    reader.DeInit();
                }
                serialreaders.Clear();
            }

            // Port names are compared ignoring case, so "com3" and "COM3" count as the same port.
            HashSet<string> connectedCOMPorts = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            foreach (Scanner scanner in scanners)
            {
                if (scanner.IsForClientUser(ConfigManager.MachineName, Environment.UserName, ApplicationManager.UserName))
                {
                    // A port is recorded only after its first reader connected. If that reader
                    // failed, the next scanner on the same port gets its own connection attempt.
                    if (connectedCOMPorts.Contains(scanner.COMSettings))
                    {
                        //multiple scanners on the same port
                        BarcodeSerialReader bcrSerial = serialreaders.First(x => x.ComSettings.Eq(scanner.COMSettings));
                        bcrSerial.Add(scanner);
                        continue;
                    }

                    BarcodeSerialReader bcr = ConnectBarcodeReader(scanner);
                    if (bcr != null)
                    {
                        connectCount++;
                        connectedCOMPorts.Add(scanner.COMSettings);
                        serialreaders.Add(bcr);
                    }
                }
            }

            return connectCount;
        }

        /// <summary>
        /// Connects a barcode reader to the serial port and attaches callbacks for when data is received
        /// </summary>
        private BarcodeSerialReader ConnectBarcodeReader(Scanner scanner)
        {
            // Returns null both when Init reports failure, after showing an error naming the
            // scanner and port, and when an exception is thrown, after de-initialising the partly
            // created reader.
            BarcodeSerialReader bcr = null;
            try
            {
                bcr = new BarcodeSerialReader();
                bool initialized = bcr.Init(scanner);

                Logger.Info("Barcode reader with COM settings " + scanner.COMSettings + " => initialized: " + initialized.ToString() + ", open: " + bcr.IsConnected.ToString());

                if (!initialized)
                {
                    ShowError(string.Format("Can't open scanner {0} on {1}: {2}", scanner.ScannerId, scanner.COMSettings, bcr.LastErrorMessage));
                    bcr = null;
                }
                else
                {
                    // Callbacks are attached only once Init has succeeded, so a reader that failed
                    // never delivers data to ProcessBarcodeData.
                    bcr.AttachDataCallback(new BarcodeReader.ProcessBcrBuffer(ProcessBarcodeData));
                    bcr.AttachErrorCallback(new BarcodeReader.ProcessBcrError(ProcessBarcodeError));

                    ShowMessage(string.Format("Barcode scanner craddle {0} {1}", scanner.COMSettings, (scanner.TwoWays ? ", 2-Way" : "")), "Barcode scanner");
                }
            }
            catch (Exception ex)
            {
                bcr?.DeInit();
                bcr = null;
                ApplicationManager.ManageException(ex);
            }

            return bcr;
        }

        /// <summary>
        /// Fills the static Translation settings in this order: the default language, which is the
        /// "DefaultLanguage" setting or "EN"; the current user's "CurrentLanguage", falling back to
        /// the default; the app languages; then the used languages.
        /// </summary>
        public static void ReloadLanguages()
        {
            Translation.DEFAULT_LANGUAGE = (CacheFactory.Get<Sydevan.Asms2.Settings.ConfigurationSetting>().Where(x => x.SettingName == "DefaultLanguage").Select(x => x.Settings).FirstOrDefault()) ?? "EN";
            Translation.CURRENT_LANGUAGE = (CacheFactory.Get<Sydevan.Asms2.Settings.ConfigurationSetting>().Where(x => x.UserId == ApplicationManager.UserName && x.SettingName == "CurrentLanguage").Select(x => x.Settings).FirstOrDefault()) ?? Translation.DEFAULT_LANGUAGE;

            var cultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures);
            Translation.APP_LANGUAGES = new List<AppLanguage>();
            // Neutral cultures are reduced to one AppLanguage per upper-case two-letter code that
            // is listed in Supported_codes. The first culture with a given code wins.
            foreach (CultureInfo ci in cultures)
            {
               var ShortName = ci.TwoLetterISOLanguageName.ToUpper();

               if (Translation.Supported_codes.Any(x => x == ShortName) && Translation.APP_LANGUAGES.Where(al => al.ShortName.Eq(ShortName)).FirstOrDefault() == null && ci.LCID != 127) //Culture invariant? ==> The invariant culture has a language identifier of 0x7F 
               {
                    var lang = new AppLanguage();
                    lang.ShortName = ShortName;
                    lang.LongName = string.Format("{0} ({1})", ci.NativeName, ci.DisplayName);
                    lang.LCID = ci.LCID;
                    Translation.APP_LANGUAGES.Add(lang);
                }
            }

            var uc = CacheFactory.Get<Sydevan.Asms2.Settings.ConfigurationSetting>().Where(x => x.SettingName == "UsedLanguages" && x.UserId == ApplicationManager.UserName).FirstOrDefault();
            var usedconfig = "";
            if ( uc != null)
            {
                usedconfig = uc.Settings;
            }

            // When the user has no "UsedLanguages" value, the first "UsedLanguages" setting of any
            // user is used instead.
            if (string.IsNullOrWhiteSpace(usedconfig))
            {
                usedconfig = CacheFactory.Get<Sydevan.Asms2.Settings.ConfigurationSetting>().Where(x => x.SettingName == "UsedLanguages").FirstOrDefault()?.Settings;
            }

            // With no value found at all, USED_LANGUAGES keeps whatever it held before. Otherwise,
            // "EN;FR;XX" yields EN and FR, provided both are app languages, and XX is dropped.
            if (!string.IsNullOrWhiteSpace(usedconfig))
            {
                Translation.USED_LANGUAGES = new List<AppLanguage>();
                var usedLC = usedconfig.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < usedLC.Length; ++i)
                {
                    var used = usedLC[i];
                    var usedLanguage = Translation.APP_LANGUAGES.Where(al => al.ShortName.Eq(used)).FirstOrDefault();
                    if ( usedLanguage != null ) Translation.USED_LANGUAGES.Add(usedLanguage);
                }

            }
        }

        /// <summary>
        /// Callback used when we receive a barcode
        /// </summary>
        public virtual BarcodeScanResult ProcessBarcodeData(BarcodeReader bcr, string szData)
        {
            // Data is expected as "scannerId;payload". The text before the first ';', or the whole
            // string when there is none, is taken as the scanner id.
            szData = szData.Trim();
            szData = szData.TrimEnd(BarcodeReader.delim_crlf);

            // The newest scan is inserted at the top of the right panel history, on the UI thread.
            if (configs != null)
            {
                this.Dispatcher.Invoke(() =>
                {
                    configs.listScanHistory.Items.Insert(0, szData);
                });
            }
                

            BarcodeScanResult bcres = null;
            try
            {
                Logger.Info("Barcode reader data: " + szData);

                string[] arrDataPart = szData.Split(';');
                string scannerId = arrDataPart.First();

                Scanner scanner = null;
                if (bcr != null)
                {
                    // prior the scanner is initialized with the same com port, the scanner object is added to the scanners dictionary. 
                    // if multiple workstations have the same com port defined for different scanner id's the scanner object must be refreshed  
                    // based on the scanner id that was scanned
                    try
                    {
                        // Without a ';' the scanner can be identified only when exactly one
                        // scanner shares this port. For example, "ABC123" from a port holding only
                        // scanner S1 becomes "S1;ABC123".
                        if (szData.IndexOf(';') < 0)
                        {

                            if (bcr.scanners.Count > 1)
                            {
                                // there is ambiguity between scanners due to the fact that the real scanner id is not part of the 
                                // barcode scan result 
                                var firstScanner = bcr.scanners.First();
                                ApplicationManager.MainWindow.ShowError("Multiple scanners found on com port " + firstScanner.Value.COMSettings);
                                return null;
                            }
                            // Single also throws when the port has no scanners, and the catch
                            // below turns that into the "Could not find" error.
                            scanner = bcr.scanner = bcr.scanners.Values.Single();
                            szData = scanner.ScannerId + ";" + szData; // make sure that the real scanner is communicated to the server
                        }
                        else
                        {
                            // An id that is not registered on this port throws
                            // KeyNotFoundException, which the catch below reports and answers with
                            // a null result.
                            scanner = bcr.scanner = bcr.scanners[scannerId];
                        }
                    }
                    catch (Exception)
                    {
                        ApplicationManager.MainWindow.ShowError("Could not find a scanner with the provided Scanner ID: " + scannerId + " on the com port");
                        return null;
                    }

                }
                else
                {
                    // Without a reader, the scanner is looked up by id for this machine, Windows
                    // user and application user, and may be null.
                    scanner = Scanners.GetScanner(scannerId, ConfigManager.MachineName, Environment.UserName, ApplicationManager.UserName);
                }

                if (scanner != null)
                {
                    scanner.SetDefaultTimeOuts();
                }

                bcres = ClientServiceManager.InsertBC(ApplicationManager.UserName, "", szData, scanner);
                if (bcres != null)
                {
                    Logger.Info("Barcode processing success: " + bcres.Error.ToString());

                    if(Sydevan.Asms2.Settings.ConfigurationSetting.DisplayScanMessages)
                    {
                        ShowMessage(bcres.Message, (bcres.Error ? Sydevan.Asms2.Localization.Languages.GetLocalizedString("error", "") : Sydevan.Asms2.Localization.Languages.GetLocalizedString("success", "")));
                    }

                    if (!bcres.Error)
                    {
                        if ((bcres.EditArticleAction && bcres.ArticleId.HasValue) || bcres.NewArticleAction)
                        {
                            // Interlocked.Exchange lets only one scan at a time queue a dialog. A
                            // second scan meanwhile gets an error result "Already Opened", which
                            // is also sent to a two-way scanner.
                            if (Interlocked.Exchange(ref displayingDialog, 1) == 1)
                            {
                                Logger.Info("Failed to display dialog for: " + szData);
                                bcres = new BarcodeScanResult { Error = true, Message = "Already Opened", ScannerMessage = "Already Opened" };
                            }
                            else
                            {

                                // The flag is reset only at the end of this dispatcher callback,
                                // so the guard covers the whole time until the dialog code has run
                                // on the UI thread.
                                this.Dispatcher.BeginInvoke(() =>
                                {
                                    if (!ApplicationManager.MainWindow.IsActive)
                                    {
                                        ApplicationManager.MainWindow.WindowState = WindowState.Maximized;
                                        ApplicationManager.MainWindow.Activate();
                                    }

                                    // An empty MachineName opens the import wizard locally, with a
                                    // null article id for a new article. Otherwise the request
                                    // goes to that machine's REST service.
                                    if (string.IsNullOrEmpty(bcres.MachineName))
                                    {
                                        LayoutImportExportExec.StartImportWizard(bcres.ProfileId, bcres.NewArticleAction ? default(int?) : bcres.ArticleId);
                                    }
                                    else
                                    {
                                        using (var client = new WebClient())
                                        {
                                            // For example, ProfileId 5 in edit mode gives "#E#5",
                                            // sent escaped as "%23E%235".
                                            string scan = $"#{(bcres.NewArticleAction ? "N" : "E")}#{bcres.ProfileId}";
                                            string address = $"http://{bcres.MachineName}:{ConfigManager.RestServicesPort}/barcode?scan={Uri.EscapeDataString(scan)}";
                                            if (bcres.NewArticleAction)
                                            {
                                                client.DownloadStringAsync(new Uri(address));
                                            }
                                            else
                                            {
                                                // For an edit, a second request carrying the
                                                // configured "BcrIndex" prefix followed by the
                                                // article id follows the first one on a background
                                                // task, in that order.
                                                Task.Run(() =>
                                                {
                                                client.DownloadString(new Uri(address));
                                                scan = BCHandler.GetPrefixFromConfig("BcrIndex") + bcres.ArticleId;
                                                address = $"http://{bcres.MachineName}:{ConfigManager.RestServicesPort}/barcode?scan={Uri.EscapeDataString(scan)}";
                                                client.DownloadString(new Uri(address));
                                                });
                                            }
                                        }
                                    }

                                    displayingDialog = 0;
                                });
                            }
                        }

                        // A successful scan with no server message gets the localised "nextPlease"
                        // text.
                        if (string.IsNullOrWhiteSpace(bcres.Message))
                        {
                            bcres.Message = Sydevan.Asms2.Localization.Languages.GetLocalizedString("nextPlease", "");
                        }
                    }

                    // send message back to scanner
                    if (bcres != null && bcr != null && bcr.TwoWays && !string.IsNullOrEmpty(bcres.ScannerMessage) && bcr.IsConnected)
                    {
                        Logger.Info("Two Way Reply: " + bcres.ScannerMessage);
                        bcr.Write(bcres.ScannerPrefix, bcres.ScannerMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
            return bcres;
        }

        /// <summary>
        /// Shared by all windows: 0 means no dialog is pending, 1 means a dialog has been queued on
        /// the dispatcher.
        /// </summary>
        private static int displayingDialog = 0;
        /// <summary>
        /// Runs on the reader's thread. The error is logged and shown through a synchronous
        /// dispatcher call, and any exception from that call is rethrown to the reader.
        /// </summary>
        public virtual void ProcessBarcodeError(BarcodeReader bcr, string szError)
        {
            try
            {
                this.Dispatcher.Invoke(() => // need to invoke from the UI thread because of the waiting cursor
                {
                    Logger.Error("Barcode reader error: " + szError);
                    ApplicationManager.MainWindow.ShowError(Sydevan.Asms2.Localization.Languages.GetLocalizedString("errorBarCode", "") + szError);
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
