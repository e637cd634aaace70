/*
 * Holds the desktop application's global state and its startup and shutdown sequence as static
 * members. Initialize wires database-creation prompts and view regeneration into the data layer,
 * starts configuration and validates the database model. It then binds the main window, its
 * message presenters and a view model, initializes settings, workspace and validation, and
 * activates the product license before making the window the application's main window.
 * Notifications and exceptions are routed to the main window's view model, so they only display
 * after Initialize has set MainWindow and its DataContext. Exit releases the license activation.
 */
using ASMS2.ClientSVC;
using ASMS2.Common;
using ASMS2.DAL;
using ASMS2.Licensing;
using Sydevan.SydevanLibrary.SydevanInfo;
using Sydevan.Asms2;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Rest;
using Sydevan.Asms2.Settings;
using Sydevan.Data.Dynamic;
using Sydevan.UI;
using DevExpress.Xpf.Core;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace ASMS2.UI
{
    public class ApplicationManager
    {
        /// <summary>
        /// Process-wide selection state held as plain static strings; nothing here synchronizes
        /// access to them.
        /// </summary>
        public static string SelectedEntity, SelectedType, SelectedList, SelectedItem;
        public static ASMS2Window MainWindow { get; set; }

        public static string UserName => ConfigManager.UserName;

        public static void Initialize(ASMS2Window mainWindow)
        {
            try
            {
                // Dispatcher.Invoke runs the prompt on the UI thread and blocks the calling thread
                // until the user answers, so the callback works from any thread; only a Yes answer
                // returns true.
                DynamicDbContext.AskCreateNewDatabase = (x) =>
                {
                    return Application.Current.Dispatcher.Invoke(() =>
                    {
                        return DXMessageBox.Show(Application.Current.MainWindow, $"Create database by connectionstring {x}?", "Create new database", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                    });
                };

                DynamicDbContext.ShowMessageCreatedNewDatabase = (x) =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DXMessageBox.Show($"Database created by connectionstring {x}", "Database created", MessageBoxButton.OK, MessageBoxImage.Information);
                    });
                };

                // Configuration is started and the database model validated before any window
                // wiring, so a failure here is logged and rethrown before MainWindow is ever set.
                Asms2DbContext.RegenerateViews = TransactionExtensions.RegenerateViews;
                Configuration.Start();
                ClientServiceManager.ValidateDatabaseModel();

                MainWindow = mainWindow;

                // From here on, WpfHelpers error, success and warning messages go to the main
                // window's own display methods.
                WpfHelpers.UIErrorPresenter = mainWindow.ShowError;
                WpfHelpers.UISuccessPresenter = mainWindow.ShowSuccess;
                WpfHelpers.UIWarningPresenter = mainWindow.ShowWarning;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // ShowNotification and ManageException cast DataContext back to MyViewModel
                    // and silently show nothing if it is anything else.
                    MainWindow.DataContext = DevExpress.Mvvm.POCO.ViewModelSource.Create<MyViewModel>();
                });

                // These run before license activation, which may save ConfigurationSetting rows
                // through the thread's database context.
                ConfigurationSettingManager.Initialize();
                WorkSpace.Initialize();
                ValidationManager.Initialize();
                ActivateProductLicense();

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Assigned only after every earlier step has succeeded; an exception anywhere
                    // above leaves Application.Current.MainWindow unchanged.
                    Application.Current.MainWindow = mainWindow;
                });
            }
            catch (Exception e)
            {
                // Logged, then rethrown with its original stack so the caller still sees the
                // failure.
                Logger.Error(e);
                throw;
            }
        }

        public static void Exit()
        {
            DeActivateProductLicense();
        }

        /// <summary>
        /// Null or empty messages are ignored. Unlike ManageException, this neither checks
        /// MainWindow for null nor switches to the UI thread, so it needs to run on the UI thread
        /// after Initialize.
        /// </summary>
        public static void ShowNotification(string message)
        {
            if (!String.IsNullOrEmpty(message))
            {
                MyViewModel mainmodel = MainWindow.DataContext as MyViewModel;
                if (mainmodel != null)
                {
                    mainmodel.Show(message);
                }
            } 
        }

        /// <summary>
        /// Callable from any thread: the display and history update run on the main window's
        /// dispatcher, and the exception is logged even while MainWindow is still null.
        /// </summary>
        public static void ManageException(Exception e)
        {
            if (MainWindow != null)
            {
                MainWindow.Dispatcher.Invoke(() =>
                {
                    MyViewModel mainmodel = MainWindow.DataContext as MyViewModel;
                    if (mainmodel != null)
                    {
                        string message;
                        // A message such as "resx:someKey" is treated as a resource key: the
                        // five-character prefix is cut off and "someKey" is looked up with an
                        // empty default.
                        if (e.Message.StartsWith("resx:"))
                        {
                            message = Languages.GetLocalizedString(e.Message.Substring(5), "");
                        }                        
                        else
                        {
                            message = e.Message;
                        }
                        mainmodel.Show(message, "Error");
                        // History ids are 1-based and derived from the list size; for example, an
                        // entry added to a list of three items gets Id 4.
                        History.historyList.Add(new MessageHistoryItem()
                        {
                            Id = History.historyList.Count+1, 
                            Message = message,
                            Time = DateTime.Now,
                            Type = "Error"
                        });
                    }
                });
            }
            Logger.Error(e);
        }

        /// <summary>
        /// Formats with String.Format before delegating; if objs is null nothing is shown, and a
        /// format string with more placeholders than arguments throws FormatException.
        /// </summary>
        public static void ShowNotification(string message, params object[] objs)
        {
            if (!String.IsNullOrEmpty(message) && objs != null)
            {
                ShowNotification(String.Format(message, objs));
            }
        }

        public static void DoEvents()
        {
            // Queues an empty action at Background priority and waits for it, so the dispatcher
            // first processes pending higher-priority work such as input and rendering.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        /// <summary>
        /// Returns true only when a product license is activated and its date has not expired. With
        /// no license path or product license configured, the user picks one in a LicenseSelector
        /// dialog. Otherwise the configured values are loaded directly.
        /// </summary>
        private static bool ActivateProductLicense()
        {
            string app = "ASMS2";
            string alxpath = ConfigManager.SydevanLicensePath;
            string prodlic = ConfigManager.ProductLicense;
            DateTime versiondate = SoftwareVersionDate;

            if (String.IsNullOrWhiteSpace(alxpath) || String.IsNullOrWhiteSpace(prodlic))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    (new LicenseSelector(versiondate, alxpath, prodlic)).ShowDialog();
                });

                // When the license permits exactly one language, it is saved as both the user's
                // CurrentLanguage and as a DefaultLanguage setting that has no UserId.
                if (ProductLicenseActivation.Default.AllowedLanguages.Count() == 1)
                {
                    ConfigurationSetting cs1 = Asms2DbContext.GetThreadContext().Create<ConfigurationSetting>();
                    cs1.SettingFormat = "Text";
                    cs1.SettingName = "CurrentLanguage";
                    cs1.UserId = UserName;
                    cs1.SettingType = "Param";
                    cs1.Settings = ProductLicenseActivation.Default.AllowedLanguages.FirstOrDefault();
                    cs1.Save();
                    ConfigurationSetting cs2 = Asms2DbContext.GetThreadContext().Create<ConfigurationSetting>();
                    cs2.SettingFormat = "Text";
                    cs2.SettingName = "DefaultLanguage";
                    cs2.SettingType = "Param";
                    cs2.Settings = ProductLicenseActivation.Default.AllowedLanguages.FirstOrDefault();
                    cs2.Save();
                }
            }
            else
            {
                Logger.Debug($"CreateProductLicenseActivation alx={alxpath}, app={app}, productlicense={prodlic}, versiondate={versiondate})");
                ProductLicenseActivation.CreateProductLicenseActivation(alxpath, app, prodlic, versiondate, true);
            }


            // Reached from either branch: if the dialog or the direct load still left no license
            // loaded, the selector is offered again.
            if (!ProductLicenseActivation.Default.IsLoaded)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    (new LicenseSelector(versiondate, alxpath, prodlic)).ShowDialog();
                });

                if (ProductLicenseActivation.Default.AllowedLanguages.Count() == 1)
                {
                    ConfigurationSetting cs1 = Asms2DbContext.GetThreadContext().Create<ConfigurationSetting>();
                    cs1.SettingFormat = "Text";
                    cs1.SettingName = "CurrentLanguage";
                    cs1.UserId = UserName;
                    cs1.SettingType = "Param";
                    cs1.Settings = ProductLicenseActivation.Default.AllowedLanguages.FirstOrDefault();
                    cs1.Save();
                    ConfigurationSetting cs2 = Asms2DbContext.GetThreadContext().Create<ConfigurationSetting>();
                    cs2.SettingFormat = "Text";
                    cs2.SettingName = "DefaultLanguage";
                    cs2.SettingType = "Param";
                    cs2.Settings = ProductLicenseActivation.Default.AllowedLanguages.FirstOrDefault();
                    cs2.Save();
                }
            }

            if (ProductLicenseActivation.Default.IsLoaded)
            {
                // The product license can still be blank after the dialog path. A single available
                // id is taken automatically; otherwise the id comes from
                // ConfigManager.AskProductLicense.
                if (string.IsNullOrEmpty(prodlic))
                {
                    if (ProductLicenseActivation.Default.AvailableProductLicenseIDs.Count() == 1)
                    {
                        prodlic = ProductLicenseActivation.Default.AvailableProductLicenseIDs.FirstOrDefault();
                    }
                    else
                    {
                        prodlic = ConfigManager.AskProductLicense;
                    }
                }

                if (!String.IsNullOrEmpty(prodlic) && ProductLicenseActivation.Default.ActivateProductLicense(prodlic, true))
                {
                    Logger.Debug($"Product license {prodlic} activated");
                    // An expired license counts as failure even though activation succeeded: the
                    // user is shown the expiry date and a call text, and false is returned.
                    if (ProductLicenseActivation.Default.IsLicenseDateExpired)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            String pattern = Sydevan.Asms2.Localization.Languages.GetLocalizedString("errorLicenseExpired", "License has been expired since");
                            String dialogtext = String.Format(String.Format("{0} {1}", pattern, ProductLicenseActivation.Default.LicenseDate));
                            String calltext = Sydevan.Asms2.Localization.Languages.GetLocalizedString("callSydevan", "Please call SYDEVAN");
                            Logger.Error(dialogtext);
                            MessageBox.Show(String.Join("\r\n", new string[] { dialogtext, calltext }));

                        });
                        return false;
                    }
                    else
                        return true;
                }

            }
            else
            {
                Logger.Error("Can't load product license " + alxpath);
            }
            // Also reached when no product license id is available or activation of that id fails.
            return false;
        }

        private static void DeActivateProductLicense()
        {
            // The null check lets Exit run even when no activation was ever created.
            if (ProductLicenseActivation.Default != null)
                ProductLicenseActivation.Default.Dispose();
        }

        /// <summary>
        /// Taken from the entry assembly's compile date and passed as the version date to both
        /// license loading and the selector dialog.
        /// </summary>
        public static DateTime SoftwareVersionDate => new SydevanInfo(ProductLicenseActivation.Default).CompileDateFromEntryAssembly;

        public static bool IsDevelopment
        {
            get
            {
                // True only while a debugger is attached, independent of the build configuration.
                return Debugger.IsAttached;
            }
        }

        /// <summary>
        /// Module queries are answered entirely by ALX_Validator; this class adds no caching or
        /// checks of its own.
        /// </summary>
        public static bool HasModule(string modid)
        {
            return ALX_Validator.HasModule(modid);
        }

        public static int NofModule(string modid)
        {
            return ALX_Validator.NofModule(modid);
        }
    }
}
