/*
 * Lists import profiles and export profiles in two DevExpress grids and lets the user create,
 * copy, edit, disable, delete and run them. The constructor sets the localized captions, wires
 * every toolbar button to a helper, and ties IsEnabled to the license events. Changes to profiles
 * go through RefreshImportGrid or RefreshExportGrid as a beforeRefresh action, so the database
 * change happens before the grid's query reads the rows again. After any change, ValidateProfiles
 * recounts the profiles and hides the create and copy buttons once a type reaches its licensed
 * limit. Import changes also call GenerateAutoImports, which rebuilds the static autoImports list
 * that every instance shares.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using DevExpress.Xpf.Grid;
using Sydevan.Asms2.ImportExport;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.Export;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;
using Sydevan.Data;
using DevExpress.Xpf.Core;
using System.Linq;
using System.Data.Entity;
using Sydevan.UI;
using Sydevan.UI.Modal;
using ASMS2.Common;
using System.Data;
using Sydevan.SydevanLibrary.SydevanInfo;
using System.Data.SqlClient;
using Sydevan.Asms2;
using Sydevan.Asms2.Localization;
using System.Diagnostics;

namespace ASMS2.UI
{
    /// <summary>
    /// Interaction logic for LayoutImportExportProfiles.xaml
    /// </summary>
    public partial class LayoutImportExportProfiles : UserControl
    {
        /// <summary>
        /// Static, so all instances of this control share one list. GenerateAutoImports disposes
        /// each entry's Watcher before it replaces the list, so the old watchers are released
        /// rather than left running next to the new ones.
        /// </summary>
        public static List<Sydevan.Asms2.AutomaticImporter> autoImports = new List<Sydevan.Asms2.AutomaticImporter>();

        /// <summary>
        /// Set only by CalculateAmountOfProfiles, so the value is current only right after
        /// ValidateProfiles has run. The create handlers call ValidateProfiles first for that
        /// reason.
        /// </summary>
        private int amountOfImportProfiles;

        private int amountOfExportProfiles;

        /// <summary>
        /// Any exception stops the remaining wiring at that point and goes to
        /// ApplicationManager.ManageException instead of leaving the constructor.
        /// </summary>
        public LayoutImportExportProfiles()
        {
            try
            {
                this.InitializeComponent();

                // Attached before Loaded fills the grid, so the column for the constant "Test"
                // field in RefreshExportGrid's projection gets its button template when columns
                // are generated.
                ExportProfiles.AutoGeneratingColumn += ExportProfiles_AutoGeneratingColumn;

                ButtonCreateExport.Content = Languages.GetLocalizedString("createButton", "");
                ButtonCopyExport.Content = Languages.GetLocalizedString("copyButton", "");
                ButtonCreateImport.Content = Languages.GetLocalizedString("createButton", "");
                ButtonCopyImport.Content = Languages.GetLocalizedString("copyButton", "");
                ButtonDisableExport.Content = Languages.GetLocalizedString("disableButton", "");
                ButtonDisableImport.Content = Languages.GetLocalizedString("disableButton", "");
                ButtonEditExport.Content = Languages.GetLocalizedString("editButton", "");
                ButtonEditImport.Content = Languages.GetLocalizedString("editButton", "");
                ButtonExecuteExport.Content = Languages.GetLocalizedString("export", "");
                ButtonExecuteImport.Content = Languages.GetLocalizedString("executeButton", "");
                ButtonRefreshExport.Content = Languages.GetLocalizedString("refreshButton", "");
                ButtonRefreshImport.Content = Languages.GetLocalizedString("refreshButton", "");
                ButtonRemoveIExort.Content = Languages.GetLocalizedString("deleteButton", "");
                ButtonRemoveImport.Content = Languages.GetLocalizedString("deleteButton", "");

                ActionsBarImport.Caption = Languages.GetLocalizedString("importProfilesActions", "");
                ActionsBarExport.Caption = Languages.GetLocalizedString("exportProfilesActions", "");


                PanelExportProfiles.Caption = Languages.GetLocalizedString("exportProfiles", "");
                PanelimportProfiles.Caption = Languages.GetLocalizedString("importProfiles", "");

                UIConfigurationOptions.IntializeGridOptions(ImportProfiles);
                UIConfigurationOptions.IntializeGridOptions(ExportProfiles);

                ButtonRemoveIExort.ItemClick += (s, e) =>
                {
                    RemoveExport();
                };

                ButtonRemoveImport.ItemClick += (s, e) =>
                {
                    RemoveImport();
                };

                ButtonDisableExport.ItemClick += (s, e) =>
                {
                    DisableExport();
                };

                ButtonDisableImport.ItemClick += (s, e) =>
                {
                    DisableImport();
                };



                ButtonRefreshImport.ItemClick += (s, e) =>
                {
                    RefreshImportGrid();
                };

                ButtonRefreshExport.ItemClick += (s, e) =>
                {
                    RefreshExportGrid();
                };

                ButtonCreateImport.ItemClick += ButtonCreateImport_ItemClick;
                ButtonCopyImport.ItemClick += ButtonCopyImport_ItemClick;

                ButtonCreateExport.ItemClick += ButtonCreateExport_ItemClick;
                ButtonCopyExport.ItemClick += ButtonCopyExport_ItemClick;

                ButtonEditImport.ItemClick += (s, e) =>
                {
                    EditImport();
                };

                ButtonEditExport.ItemClick += (s, e) =>
                {
                    EditExport();
                };

                // Multiple-row selection is what makes the SelectedItems.Count > 1 branches in the
                // Disable and Remove helpers reachable.
                ImportProfiles.SelectionMode = DevExpress.Xpf.Grid.MultiSelectMode.MultipleRow;
                ExportProfiles.SelectionMode = DevExpress.Xpf.Grid.MultiSelectMode.MultipleRow;


                ButtonExecuteImport.ItemClick += (s, e) =>
                {
                    // Reads the focused row only. If no row is focused, or Id is not a boxed int,
                    // importId is null and is passed on as null.
                    object importIdObj = ImportProfiles.GetFocusedRowCellValue("Id");
                    int? importId = importIdObj as int?;

                    LayoutImportExportExec.StartImportWizard(profileId: importId);
                };

                ButtonExecuteExport.ItemClick += (s, e) =>
                {
                    // execute
                    object exportIdObj = ExportProfiles.GetFocusedRowCellValue("Id");
                    // Same pattern as the import button: a missing or non-int Id reaches
                    // StartExportWizard as null.
                    int? exportId = exportIdObj as int?;

                    LayoutImportExportExec.StartExportWizard(exportId);
                };

                Loaded += LayoutImportExportProfiles_Loaded;

                UIConfigurationOptions.InitializeLayoutManager(DockManagerLayoutGroupImportExportProfiles);

                // Dispatcher.Invoke runs ApplyLicense synchronously on the control's dispatcher
                // thread, which owns IsEnabled, whatever thread raises the event.
                ProductLicenseActivation.Default.CodeMeterFound += (object x, EventArgs y) =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        ApplyLicense();
                    });
                };

                ProductLicenseActivation.Default.CodeMeterLost += (object x, EventArgs y) =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        ApplyLicense();
                    });
                };

                // Applies the license state once at construction, so the control is correct before
                // any CodeMeter event arrives.
                ApplyLicense();
            }
            catch (Exception e)
            {
                ApplicationManager.ManageException(e);
            }
        }

        private void ButtonCopyExport_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                // The copy works on the focused row, not on the multi-row selection. Nothing
                // happens when no row is focused.
                object exportIdObj = ExportProfiles.GetFocusedRowCellValue("Id");
                int? exportId = exportIdObj as int?;

                if (exportId != null)
                {
                    // Single throws if zero or several profiles have this Id. The catch below
                    // passes that exception to WpfHelpers.ProcessException.
                    var profile = Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Single(x => x.Id == (int)exportId);
                    profile.Copy();

                    WpfHelpers.ProcessMessage(UserMessage.OK("Export profile was copied"));
                    RefreshExportGrid();
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        private void ButtonCopyImport_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                object importIdObj = ImportProfiles.GetFocusedRowCellValue("Id");
                int? importId = importIdObj as int?;

                if (importId != null)
                {
                    // Looks the profile up by the same Id pattern as the export copy. Type is not
                    // filtered here, because the Id comes from the import grid's rows.
                    var profile = Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Single(x => x.Id == (int)importId);
                    profile.Copy();

                    WpfHelpers.ProcessMessage(UserMessage.OK("Import profile was copied"));
                    RefreshImportGrid();
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        private void ExportProfiles_AutoGeneratingColumn(object sender, DevExpress.Xpf.Grid.AutoGeneratingColumnEventArgs e)
        {
            if (e.Column.FieldName != "Test") return;

            var column = e.Column;

            column.Header = "Test";
            column.FieldName = "Test";

            // The factory creates one Button per cell. Its click handler reads values from the
            // grid's focused row.
            var template = new DataTemplate(typeof(Button));
            var view = new FrameworkElementFactory(typeof(Button));

            view.SetValue(Button.ContentProperty, "Test");

            view.AddHandler(Button.ClickEvent, new RoutedEventHandler((se, ea) =>
            {
                try
                {
                    object createEndpoint = ExportProfiles.GetFocusedRowCellValue("CreateServiceEndpoint");
                    // The pattern match is true only for a boxed true. A false, null or non-bool
                    // value makes the click do nothing.
                    if ((createEndpoint as bool?) is true)
                    {
                        string name = ExportProfiles.GetFocusedRowCellValue("Name") as string;
                        var prefix = $"http://localhost:{ConfigManager.RestServicesPort}/export/";
                        var validUrl = prefix + name;
                        Process.Start(new ProcessStartInfo { FileName = validUrl, UseShellExecute = true });
                    }
                }
                catch (Exception ex)
                {
                    WpfHelpers.ProcessException(ex);
                }
            }));

            template.VisualTree = view;

            column.CellTemplate = template;
        }

        private void ApplyLicense()
        {
            // Enabled when either limit is positive. For example, 0 export profiles and 3 import
            // profiles allowed still enables the whole control.
            IsEnabled = ApplicationManager.NofModule("EXT_NOOFEXPORTPROF") > 0 || ApplicationManager.NofModule("EXT_NOOFIMPORTPROF") > 0;
        }

        private void DisableImport()
        {
            // The rows are anonymous objects from RefreshImportGrid's projection. Id is read by
            // reflection because no named type is available, and the (int) cast throws if Id is
            // missing.
            if (ImportProfiles.SelectedItems.Count > 1)
            {
                var items = ImportProfiles.SelectedItems;

                // Disabling runs inside the grid loader, before its query, so the reloaded rows
                // already show the new IsDisabled values.
                RefreshImportGrid(() =>
                {
                    foreach (var item in items)
                    {
                        var type = item.GetType();
                        int? id = (int)type.GetProperty("Id").GetValue(item, null);

                        ImportExportProfile.SetDisabled((int)id, "I");
                    }
                });
            }
            else
            {
                object item = ImportProfiles.SelectedItem;
                // With one row or none selected, the focused row's Id decides what is disabled. A
                // null Id skips the refresh entirely.
                object importIdObj = ImportProfiles.GetFocusedRowCellValue("Id");
                int? importId = importIdObj as int?;

                if (importId != null)
                {
                    RefreshImportGrid(() =>
                    {
                        var type = item.GetType();

                        ImportExportProfile.SetDisabled((int)importId, "I");
                    });
                }
            }



            // Called after RefreshImportGrid returns, to rebuild the automatic importers from the
            // database. ValidateProfiles then recounts for button visibility.
            GenerateAutoImports();

            ValidateProfiles();
        }

        private void DisableExport()
        {
            // Mirrors DisableImport with type "E". This path does not rebuild automatic imports.
            if (ExportProfiles.SelectedItems.Count > 1)
            {
                var items = ExportProfiles.SelectedItems;

                RefreshExportGrid(() =>
                {
                    foreach (var item in items)
                    {
                        var type = item.GetType();
                        int? id = (int)type.GetProperty("Id").GetValue(item, null);

                        ImportExportProfile.SetDisabled((int)id, "E");
                    }
                });
                ;
            }
            else
            {
                object item = ExportProfiles.SelectedItem;
                object exportIdObj = ExportProfiles.GetFocusedRowCellValue("Id");
                int? exportId = exportIdObj as int?;

                if (exportId != null)
                {
                    RefreshExportGrid(() =>
                    {
                        var type = item.GetType();
                        ImportExportProfile.SetDisabled((int)exportId, "E");
                    });
                    ;
                }
            }

            ValidateProfiles();
        }

        private void RemoveExport()
        {
            if (ExportProfiles.SelectedItems.Count > 1)
            {
                var items = ExportProfiles.SelectedItems;

                // The multi-row prompt uses a generic localized text. The single-row prompt below
                // appends the profile name, e.g. "<text> : 'Orders'".
                if (DXMessageBox.Show(this, Languages.GetLocalizedString("deleteExportProfiles", ""), Languages.GetLocalizedString("confirmation", ""), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    RefreshExportGrid(() =>
                    {
                        foreach (var item in items)
                        {
                            var type = item.GetType();
                            int? id = (int)type.GetProperty("Id").GetValue(item, null);

                            ImportExportProfile.Delete((int)id, "E");
                        }
                        // ValidateProfiles sets button visibility, so it is marshalled to the
                        // application dispatcher. Invoke blocks until the recount finishes, after
                        // the deletes and before the grid query.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ValidateProfiles();
                        });

                    });
                    ;
                }
            }
            else
            {
                // A null focused Id means no prompt and no deletion.
                object exportIdObj = ExportProfiles.GetFocusedRowCellValue("Id");
                int? exportId = exportIdObj as int?;

                if (exportId != null)
                {
                    string name = ExportProfiles.GetFocusedRowCellValue("Name") as string;

                    if (DXMessageBox.Show(this, Languages.GetLocalizedString("deleteExportProfile", "") + " : '" + name + "'", Languages.GetLocalizedString("confirmation", ""), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        RefreshExportGrid(() =>
                        {
                            ImportExportProfile.Delete((int)exportId, "E");
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ValidateProfiles();
                            });
                        });
                        ;
                    }
                }
            }
        }

        private void RemoveImport()
        {
            // Same flow as RemoveExport with type "I". GenerateAutoImports runs after the deletes,
            // so the rebuilt importers are read after the rows are gone.
            if (ImportProfiles.SelectedItems.Count > 1)
            {
                var items = ImportProfiles.SelectedItems;

                if (DXMessageBox.Show(this, Languages.GetLocalizedString("deleteImportProfiles", ""), Languages.GetLocalizedString("confirmation", ""), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    RefreshImportGrid(() =>
                    {
                        foreach (var item in items)
                        {
                            var type = item.GetType();
                            int? id = (int)type.GetProperty("Id").GetValue(item, null);

                            ImportExportProfile.Delete((int)id, "I");
                        }

                        GenerateAutoImports();

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ValidateProfiles();
                        });
                    });
                    ;
                }
            }
            else
            {
                object importIdObj = ImportProfiles.GetFocusedRowCellValue("Id");
                int? importId = importIdObj as int?;

                if (importId != null)
                {
                    string name = ImportProfiles.GetFocusedRowCellValue("Name") as string;

                    if (DXMessageBox.Show(this, Languages.GetLocalizedString("deleteImportProfile", "") + " : '" + name + "'", Languages.GetLocalizedString("confirmation", ""), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        RefreshImportGrid(() =>
                        {
                            ImportExportProfile.Delete((int)importId, "I");
                            GenerateAutoImports();
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ValidateProfiles();
                            });
                        });
                        ;
                    }
                }
            }
        }

        /// <summary>
        /// Fills both grids, then sets the create and copy visibility from the current counts.
        /// </summary>
        private void LayoutImportExportProfiles_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshImportGrid();
            RefreshExportGrid();

            ValidateProfiles();
        }

        /// <summary>
        /// Counts every profile of each type, disabled ones included, because neither query filters
        /// on IsDisabled. Each Count() is a separate database query.
        /// </summary>
        private void CalculateAmountOfProfiles()
        {
            amountOfImportProfiles = Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Where(x => x.Type == "I").Count();
            amountOfExportProfiles = Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Where(x => x.Type == "E").Count();
        }

        /// <summary>
        /// Hides create and copy when the count is at or above the licensed limit. For example,
        /// with a limit of 5, 5 profiles hide the buttons and 4 show them. A limit of 0 always
        /// hides them.
        /// </summary>
        private void ValidateProfiles()
        {
            CalculateAmountOfProfiles();

            if (amountOfExportProfiles >= ApplicationManager.NofModule("EXT_NOOFEXPORTPROF"))
            {
                ButtonCreateExport.IsVisible = false;
                ButtonCopyExport.IsVisible = false;
            }
            else
            {
                ButtonCreateExport.IsVisible = true;
                ButtonCopyExport.IsVisible = true;
            }

            if (amountOfImportProfiles >= ApplicationManager.NofModule("EXT_NOOFIMPORTPROF"))
            {
                ButtonCreateImport.IsVisible = false;
                ButtonCopyImport.IsVisible = false;
            }
            else
            {
                ButtonCreateImport.IsVisible = true;
                ButtonCopyImport.IsVisible = true;
            }
        }

        /// <summary>
        /// Creates a new ExportHeader and points it at the focused profile's Id. The create
        /// handlers use 0 here instead. ValidateProfiles runs even when an exception was handled.
        /// </summary>
        private void EditExport()
        {
            try
            {
                object exportIdObj = ExportProfiles.GetFocusedRowCellValue("Id");
                int? exportId = exportIdObj as int?;

                if (exportId != null)
                {
                    var export = Context.Create<ExportHeader>();

                    export.ProfileId = (int)exportId;

                    ShowEditExportWizard(export);
                }
            }
            catch (Exception e)
            {
                ApplicationManager.ManageException(e);
            }
            ValidateProfiles();
        }

        /// <summary>
        /// Like EditExport, but on an ImportHeader. GenerateAutoImports runs afterwards, so the
        /// importers reflect the edited profile.
        /// </summary>
        private void EditImport()
        {
            try
            {
                object importIdObj = ImportProfiles.GetFocusedRowCellValue("Id");
                int? importId = importIdObj as int?;

                if (importId != null)
                {
                    var import = Context.Create<ImportHeader>();

                    import.ProfileId = (int)importId;

                    ShowEditImportWizard(import);
                }
            }
            catch (Exception e)
            {
                ApplicationManager.ManageException(e);
            }
            GenerateAutoImports();
            ValidateProfiles();
        }

        private void ButtonCreateExport_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Recounts before checking, so the limit test uses fresh numbers even if the button's
            // visibility is stale.
            ValidateProfiles();

            if (amountOfExportProfiles < ApplicationManager.NofModule("EXT_NOOFEXPORTPROF"))
            {
                try
                {
                    var export = Context.Create<ExportHeader>();

                    export.ProfileId = 0;

                    ShowEditExportWizard(export);
                }
                catch (Exception ex)
                {
                    ApplicationManager.ManageException(ex);
                }
                ValidateProfiles();
            }
        }

        private void ButtonCreateImport_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            ValidateProfiles();

            // At the limit, this handler shows a localized error instead of opening the wizard.
            if (amountOfImportProfiles < ApplicationManager.NofModule("EXT_NOOFIMPORTPROF"))
            {
                try
                {
                    var import = Context.Create<ImportHeader>();

                    import.ProfileId = 0;

                    ShowEditImportWizard(import);
                }
                catch (Exception ex)
                {
                    ApplicationManager.ManageException(ex);
                }
                ValidateProfiles();

            }
            else
            {
                ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorMaxAmountOfImportProfiles", ""));
            }
        }

        /// <summary>
        /// Opens a wizard with three pages: the header, its Mappings, then the Header's Filter.
        /// EndWith saves the header and returns the localized success text cast to UserMessage. The
        /// grid is refreshed only when ShowWizardDialog returns true.
        /// </summary>
        private void ShowEditExportWizard(ExportHeader export)
        {
            if (Dialog.ShowWizardDialog(
                Wizard
                .CreateWizard(export)
                .ContinueWith((x) =>
                {
                    return x.CreateNext(x.Entity.Mappings).ContinueWith((y) =>
                    {
                        return y.CreateNext(y.Entity.Header.Filter)
                            .EndWith((z) =>
                            {
                                z.Entity.Header.Save();
                                return (UserMessage)Languages.GetLocalizedString("successSaveExportProfile", "");
                            });
                    });
                })))
            {
                RefreshExportGrid();
            }

            ValidateProfiles();
        }

        /// <summary>
        /// The import wizard has four page sequences, chosen by x.Entity.HasParameters and
        /// import.HasFilter. Parameters and filter pages are optional, and mappings and
        /// automatization settings always follow. Each Init call sits inside the continuation that
        /// builds the page for that data. All four branches end by saving the entity and returning
        /// the same localized message.
        /// </summary>
        private void ShowEditImportWizard(ImportHeader import)
        {
            try
            {
                if (Dialog.ShowWizardDialog(
                    Wizard.CreateWizard(import).ContinueWith((x) =>
                    {
                        // Parameters are initialized only when the entity reports having them,
                        // before their page is created.
                        if (x.Entity.HasParameters)
                        {
                            x.Entity.InitParameters();

                            return x.CreateNext(x.Entity.Parameters).ContinueWith((p) =>
                            {
                                // With a filter, its page comes between the parameters and the
                                // mappings. Without one, mappings follow the parameters directly.
                                if (import.HasFilter)
                                {
                                    return p.CreateNext(import.Filter).ContinueWith((q) =>
                                    {
                                        x.Entity.InitMappings();

                                        return p.CreateNext(x.Entity.Mappings).ContinueWith((r) =>
                                        {
                                            x.Entity.InitAutomatizationSettings();

                                            return r.CreateNext(x.Entity.AutomatizationSettings).EndWith((m) =>
                                            {
                                                x.Entity.Save();

                                                return (UserMessage)Languages.GetLocalizedString("successSaveImportProfile", "");
                                            });
                                        });
                                    });
                                }
                                else
                                {
                                    x.Entity.InitMappings();

                                    return p.CreateNext(x.Entity.Mappings).ContinueWith((r) =>
                                    {
                                        x.Entity.InitAutomatizationSettings();

                                        return r.CreateNext(x.Entity.AutomatizationSettings).EndWith((m) =>
                                        {
                                            x.Entity.Save();

                                            return (UserMessage)Languages.GetLocalizedString("successSaveImportProfile", "");
                                        });
                                    });
                                }
                            });
                        }
                        else
                        {
                            // Without parameters, the first page after the header is the filter
                            // page when there is one, otherwise the mappings page.
                            if (import.HasFilter)
                            {
                                return x.CreateNext(import.Filter).ContinueWith((q) =>
                                {
                                    x.Entity.InitMappings();

                                    return x.CreateNext(x.Entity.Mappings).ContinueWith((r) =>
                                    {
                                        x.Entity.InitAutomatizationSettings();

                                        return r.CreateNext(x.Entity.AutomatizationSettings).EndWith((m) =>
                                        {
                                            x.Entity.Save();

                                            return (UserMessage)Languages.GetLocalizedString("successSaveImportProfile", "");
                                        });
                                    });
                                });
                            }
                            else
                            {
                                x.Entity.InitMappings();

                                return x.CreateNext(x.Entity.Mappings).ContinueWith((r) =>
                                {
                                    x.Entity.InitAutomatizationSettings();

                                    return r.CreateNext(x.Entity.AutomatizationSettings).EndWith((m) =>
                                    {
                                        x.Entity.Save();

                                        return (UserMessage)Languages.GetLocalizedString("successSaveImportProfile", "");
                                    });
                                });
                            }
                        }
                    })))
                {
                    RefreshImportGrid();
                }
            }
            catch (Exception ex)
            {
                // Errors from building or running the wizard are shown as the full exception text
                // in the main window's error display.
                ApplicationManager.MainWindow.ShowError(ex.ToString());
            }

            // Runs whatever the wizard's outcome, including cancel and error, so the importers and
            // button visibility are rebuilt each time.
            GenerateAutoImports();

            ValidateProfiles();
        }

        /// <summary>
        /// Static, so other code can call it without an instance. It disposes the current Watcher
        /// of each entry, then replaces the shared list with the set the thread's context builds.
        /// </summary>
        public static void GenerateAutoImports()
        {
            foreach (var import in autoImports)
            {
                import.Watcher.Dispose();
            }

            autoImports = Asms2DbContext.GetThreadContext().InitializeAutomaticImports();
        }


        #region Importterna

        /// <summary>
        /// beforeRefresh runs inside the loader, before the query, so changes from the callers
        /// above are visible to it. Rows are projected to an anonymous type ordered by Name, which
        /// is why callers read Id by reflection.
        /// </summary>
        private void RefreshImportGrid(Action beforeRefresh = null)
        {
            WpfHelpers.LoadGrid(ImportProfiles, () =>
            {
                if (beforeRefresh != null)
                    beforeRefresh();

                var request = from x in Asms2DbContext.GetThreadContext().SetIncluding<ImportExportProfile>()
                              where x.Type == "I" 
                              orderby x.Name
                              select new
                              {
                                  x.Id,
                                  x.Name,
                                  x.CreateServiceEndpoint,
                                  x.CreatedAt,
                                  x.UpdatedAt,
                                  x.IsDisabled
                              };

                return request.ToList();
            },
            ImportProfiles, ButtonRefreshImport, ButtonDisableImport, ButtonEditImport, ButtonCreateImport, ButtonRemoveImport,ButtonExecuteImport);
        }

        private void RefreshExportGrid(Action beforeRefresh = null)
        {
            // Same shape as RefreshImportGrid for type "E". The projection adds ConnectionString,
            // TableName and a constant Test field, which ExportProfiles_AutoGeneratingColumn turns
            // into a button column.
            WpfHelpers.LoadGrid(ExportProfiles, () =>
            {
                if (beforeRefresh != null)
                    beforeRefresh();

                var request = from x in Asms2DbContext.GetThreadContext().Set<ImportExportProfile>()
                              where x.Type == "E"
                              orderby x.Name
                              select new
                              {
                                  x.Id,
                                  x.Name,
                                  x.CreateServiceEndpoint,
                                  x.ConnectionString,
                                  x.TableName,
                                  x.CreatedAt,
                                  x.UpdatedAt,
                                  x.IsDisabled,
                                  Test = "Test"
                              };

                return request.ToList();
            },
            ExportProfiles, ButtonRefreshExport, ButtonDisableExport, ButtonEditExport, ButtonCreateExport, ButtonRemoveIExort,ButtonExecuteExport);
        }

        #endregion
    }
}
