/*
 * Manages stored ImportExportProfile rows in three DevExpress grids, one per type code ("I", "E",
 * "D"), plus a fourth tab that creates a SynchronizationControl on demand. The Create, Copy, Edit,
 * Disable, Remove, Refresh and Execute buttons branch on tabs.SelectedItem to a per-type method.
 * Each such method either changes profiles and reloads the grid, or opens a Wizard whose last step
 * saves the profile. Reloads go through WpfHelpers.LoadGrid with an optional beforeRefresh action,
 * so deletes and disables run inside the load delegate just before the query. The cached import
 * and export counts are recomputed by ValidateProfiles and checked against NofModule limits before
 * creating. ApplyLicense enables the whole control only when either limit is above zero.
 */
using Sydevan.Asms2;
using Sydevan.Asms2.Delete;
using Sydevan.Asms2.Export;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.ImportExport;
using Sydevan.Asms2.Localization;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;
using Sydevan.Reports;
using Sydevan.UI;
using ASMS2.Common;
using ASMS2.UI.Custom;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Sydevan.UI.Modal;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using System.Windows.Threading;
using Microsoft.Win32;
using DevExpress.Xpf.Docking;
using Sydevan.Data.QueryModel;
using Sydevan.SydevanLibrary.SydevanInfo;
using Newtonsoft.Json.Linq;

namespace ASMS2.UI
{
    /// <summary>
    /// Interaction logic for LayoutDataProfiles.xaml
    /// </summary>
    public partial class LayoutDataProfiles : UserControl
    {
        /// <summary>
        /// Cached count of profiles with Type "I", filled by CalculateAmountOfProfiles.
        /// CreateImport compares it with NofModule("EXT_NOOFIMPORTPROF") before opening the wizard.
        /// </summary>
        int amountOfImportProfiles = 0;
        /// <summary>
        /// Cached count of profiles with Type "E". CreateExport checks it against
        /// NofModule("EXT_NOOFEXPORTPROF") in the same way as the import count.
        /// </summary>
        int amountOfExportProfiles = 0;

        /// <summary>
        /// Wires localization, grid options, button handlers, license events and tab events in
        /// order. An exception at any step goes to ApplicationManager.ManageException instead of
        /// escaping the constructor, and the wiring after the failing step is then skipped.
        /// </summary>
        public LayoutDataProfiles()
        {
            try
            {
                InitializeComponent();

                // Show Test button in grids
                ExportProfiles.AutoGeneratingColumn += ExportProfiles_AutoGeneratingColumn;
                // Only the export and delete grids get this hook. Their refresh queries add a Test
                // column for it to turn into a button, while the import query adds none.
                DeleteProfiles.AutoGeneratingColumn += DeleteProfiles_AutoGeneratingColumn;

                // Localize action buttons
                ButtonCreate.Content = Languages.GetLocalizedString("createButton");
                ButtonCopy.Content = Languages.GetLocalizedString("copyButton");
                ButtonDisable.Content = Languages.GetLocalizedString("disableButton");
                ButtonEdit.Content = Languages.GetLocalizedString("editButton");
                ButtonExecute.Content = Languages.GetLocalizedString("executeButton");
                ButtonRefresh.Content = Languages.GetLocalizedString("refreshButton");
                ButtonRemove.Content = Languages.GetLocalizedString("deleteButton");
                ActionsBar.Caption = Languages.GetLocalizedString("importProfilesActions");
                // IntializeGridOptions is applied to every grid before the Loaded handler fills
                // them.
                UIConfigurationOptions.IntializeGridOptions(ImportProfiles);
                UIConfigurationOptions.IntializeGridOptions(ExportProfiles);
                UIConfigurationOptions.IntializeGridOptions(DeleteProfiles);

                // Associate buttons' events
                ButtonRemove.ItemClick += (s, e) => RemoveClick();
                ButtonDisable.ItemClick += (s, e) => DisableClick();
                ButtonRefresh.ItemClick += (s, e) => RefreshGrid();
                ButtonCreate.ItemClick += (s, e) => CreateClick();
                ButtonCopy.ItemClick += (s, e) => CopyClick();
                ButtonEdit.ItemClick += (s, e) => EditClick();

                // Multi-row selection lets the import and export Disable and Remove methods take
                // their SelectedItems branch when more than one row is chosen.
                ImportProfiles.SelectionMode = MultiSelectMode.MultipleRow;
                ExportProfiles.SelectionMode = MultiSelectMode.MultipleRow;

                ButtonExecute.ItemClick += (s, e) => ExecuteClick();
                // Save As and Open From exchange profiles as UTF-8 JSON files, routed by tab or by
                // file content.
                ButtonSaveAs.ItemClick += ButtonSaveAs_ItemClick;
                ButtonOpenFrom.ItemClick += ButtonOpenFrom_ItemClick;

                // Grids and counts are loaded on Loaded rather than here. WPF can raise Loaded
                // again when the control is re-added to a tree, which reloads them each time.
                Loaded += LayoutImportExportProfiles_Loaded;
                UIConfigurationOptions.InitializeLayoutManager(DockManagerLayoutGroupImportExportProfiles);

                // Both license events go through Dispatcher.Invoke because ApplyLicense sets
                // IsEnabled, a dependency property that must be set on the control's own
                // dispatcher thread.
                Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterFound += (x, y) =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ApplyLicense();
                    }));
                };
                Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterLost += (x, y) =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ApplyLicense();
                    }));
                };

                // Applied once during construction, so the enabled state is correct before any
                // license event fires.
                ApplyLicense();

                // The sync tab content is created from focus or from selection, whichever arrives
                // first.
                tabSync.GotFocus += TabSync_GotFocus;
                tabs.SelectionChanged += Tabs_SelectionChanged;
            }
            catch (System.Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Routes selection of the sync tab to the same creation path as GotFocus. Null is passed
        /// as the event args, which TabSync_GotFocus does not read.
        /// </summary>
        private void Tabs_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            if (e.NewSelectedItem == tabSync)
            {
                TabSync_GotFocus(sender, null);
            }
        }

        /// <summary>
        /// Builds the SynchronizationControl and its Configure context menu on first use. The null
        /// check on Content keeps later focus or selection events from creating a second instance.
        /// </summary>
        private void TabSync_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tabSync.Content == null)
            {
                tabSync.Content = new SynchronizationControl();
                tabSync.ContextMenu = new ContextMenu();
                var miConfigure = new MenuItem
                {
                    Header = "Configure"
                };
                miConfigure.Click += (ss, ee) =>
                {
                    ((SynchronizationControl)tabSync.Content).Configure();
                };
                tabSync.ContextMenu.Items.Add(miConfigure);
            }
        }

        /// <summary>
        /// Starts the wizard for the focused profile of the visible tab. With no focused row the
        /// cell value is null, and the as int? cast passes that null on as profileId.
        /// </summary>
        private void ExecuteClick()
        {
            if (tabs.SelectedItem == tabImport)
            {
                LayoutImportExportExec.StartImportWizard(profileId: ImportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?);
            }
            else if (tabs.SelectedItem == tabExport)
            {
                LayoutImportExportExec.StartExportWizard(profileId: ExportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?);
            }
            else if (tabs.SelectedItem == tabDelete)
            {
                LayoutImportExportExec.StartDeleteWizard(profileId: DeleteProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?);
            }
            else if(tabs.SelectedItem == tabSync)
            {
                ((SynchronizationControl)tabSync.Content).SyncNow();
            }
        }

        /// <summary>
        /// Duplicates the focused profile of the visible tab. The sync tab hands the copy to
        /// SynchronizationControl.CopySync.
        /// </summary>
        private void CopyClick()
        {
            if (tabs.SelectedItem == tabImport)
            {
                CopyImport();
            }
            else if (tabs.SelectedItem == tabExport)
            {
                CopyExport();
            }
            else if (tabs.SelectedItem == tabDelete)
            {
                CopyDelete();
            }
            else if (tabs.SelectedItem == tabSync)
            {
                ((SynchronizationControl)tabSync.Content).CopySync();
            }
        }

        /// <summary>
        /// Loads the focused delete profile by Id and calls its Copy method. Single throws when no
        /// row has that Id, and the catch reports it and skips the refresh.
        /// </summary>
        private void CopyDelete()
        {
            try
            {
                var id = DeleteProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Single(x => x.Id == id.Value).Copy();

                    WpfHelpers.ProcessMessage(UserMessage.OK("Delete profile was copied"));
                    // Reloads so the copied profile shows up as a new row.
                    RefreshDeleteGrid();
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        /// <summary>
        /// The sync branch uses a null-conditional call, so it does nothing when the sync content
        /// has not been created yet.
        /// </summary>
        private void CreateClick()
        {
            if (tabs.SelectedItem == tabImport)
            {
                CreateImport();
            }
            else if (tabs.SelectedItem == tabExport)
            {
                CreateExport();
            }
            else if (tabs.SelectedItem == tabDelete)
            {
                CreateDelete();
            }
            else if (tabs.SelectedItem == tabSync)
            {
                (tabSync.Content as SynchronizationControl)?.CreateSync();
            }
        }

        /// <summary>
        /// There is no sync branch, so the Disable button does nothing on the sync tab.
        /// </summary>
        private void DisableClick()
        {
            if (tabs.SelectedItem == tabImport)
            {
                DisableImport();
            }
            else if (tabs.SelectedItem == tabExport)
            {
                DisableExport();
            }
            else if (tabs.SelectedItem == tabDelete)
            {
                DisableDelete();
            }
        }

        /// <summary>
        /// Grid rows are anonymous objects built by RefreshDeleteGrid, so the multi-row branch
        /// reads Id through reflection. The SetDisabled calls run inside the load delegate, ahead
        /// of the query, so the reloaded grid already shows the new state.
        /// </summary>
        private void DisableDelete()
        {
            if (DeleteProfiles.SelectedItems.Count > 1)
            {
                var profiles = DeleteProfiles.SelectedItems;
                RefreshDeleteGrid(() =>
                {
                    foreach (var profile in profiles)
                    {
                        var type = profile.GetType();
                        int id = (int)(type.GetProperty("Id").GetValue(profile));

                        // "D" is the same code that RefreshDeleteGrid filters on.
                        ImportExportProfile.SetDisabled(id, "D");
                    }
                });
            }
            else
            {
                var profile = DeleteProfiles.SelectedItem;
                // With a single selection the Id comes from the focused row. If no row is focused,
                // nothing is changed and no reload happens.
                var id = DeleteProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    RefreshDeleteGrid(() =>
                   {
                       var type = profile.GetType();
                       ImportExportProfile.SetDisabled(id.Value, "D");
                   });
                }
            }

            // Recounts profiles once the refresh call has returned.
            ValidateProfiles();
        }

        /// <summary>
        /// The sync branch casts Content directly, relying on the tab selection having already
        /// created the SynchronizationControl.
        /// </summary>
        private void RemoveClick()
        {
            if (tabs.SelectedItem == tabImport)
            {
                RemoveImport();
            }
            else if (tabs.SelectedItem == tabExport)
            {
                RemoveExport();
            }
            else if (tabs.SelectedItem == tabDelete)
            {
                RemoveDelete();
            }
            else if (tabs.SelectedItem == tabSync)
            {
                ((SynchronizationControl)tabSync.Content).DeleteSync();
            }
        }

        /// <summary>
        /// Deletes only the focused delete profile, after a Yes/No confirmation that shows its
        /// name. Answering No changes nothing.
        /// </summary>
        private void RemoveDelete()
        {
            var id = DeleteProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
            if (id.HasValue)
            {
                var profileName = DeleteProfiles.GetFocusedRowCellValue(nameof(SourceModel.Name)) as string;

                if (DXMessageBox.Show(this, Languages.GetLocalizedString("deleteDeleteProfile") + " : '" + profileName + "'", Languages.GetLocalizedString("confirmation"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                    == MessageBoxResult.Yes)
                {
                    // The delete runs inside the load delegate before the query, so the reloaded
                    // grid no longer lists the profile.
                    RefreshDeleteGrid(() =>
                    {
                        ImportExportProfile.Delete(id.Value, "D");

                        // ValidateProfiles goes through Application.Current.Dispatcher.Invoke, so
                        // it runs on the UI thread whichever thread LoadGrid uses for this
                        // delegate.
                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            ValidateProfiles();
                        });
                    });


                }
            }
        }

        /// <summary>
        /// Each profile tab reloads its grid from the database. The sync tab only calls RefreshData
        /// on the SynchronizationControl's gridTop.
        /// </summary>
        private void RefreshGrid()
        {
            if (tabs.SelectedItem == tabImport)
            {
                RefreshImportGrid();
            }
            else if (tabs.SelectedItem == tabExport)
            {
                RefreshExportGrid();
            }
            else if (tabs.SelectedItem == tabDelete)
            {
                RefreshDeleteGrid();
            }
            else if (tabs.SelectedItem == tabSync)
            {
                var sync = (SynchronizationControl)tabSync.Content;
                sync.gridTop.RefreshData();
            }
        }

        /// <summary>
        /// Each branch opens the edit wizard for the focused row of its tab. The sync branch
        /// delegates to EditSync.
        /// </summary>
        private void EditClick()
        {
            if (tabs.SelectedItem == tabImport)
            {
                EditImport();
            }
            else if (tabs.SelectedItem == tabExport)
            {
                EditExport();
            }
            else if (tabs.SelectedItem == tabDelete)
            {
                EditDelete();
            }
            else if (tabs.SelectedItem == tabSync)
            {
                ((SynchronizationControl)tabSync.Content).EditSync();
            }
        }

        /// <summary>
        /// Reads a JSON file and routes it by content. A top-level Type of sync goes to the sync
        /// control; anything else is parsed as an ImportExportProfile and opened in the matching
        /// edit wizard.
        /// </summary>
        private void ButtonOpenFrom_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog
                {
                    Filter = "Json Files|*.json|All Files|*.*"
                };
                if (dlg.ShowDialog() == true)
                {
                    var data = System.IO.File.ReadAllText(dlg.FileName, Encoding.UTF8);
                    // Parsed as a JObject only to read Type. The full text is then passed on
                    // unchanged to the chosen parser.
                    var json = JsonConvert.DeserializeObject<JObject>(data);
                    if (json.Value<string>("Type").Eq("sync"))
                    {
                        // The sync tab is selected first so that Tabs_SelectionChanged can create
                        // the SynchronizationControl before FromJson is called on it.
                        tabs.SelectedItem = tabSync;
                        (tabSync.Content as SynchronizationControl).FromJson(data);
                    }
                    else
                    {
                        var profile = ImportExportProfile.FromJson(data);
                        // The type code is compared with Eq against lowercase letters. A profile
                        // matching none of the three opens no wizard and selects no tab.
                        if (profile.Type.Eq("d"))
                        {
                            tabs.SelectedItem = tabDelete;
                            var header = Context.Create<DeleteHeader>();
                            // ProfileId is 0, as in CreateDelete, and the loaded profile is handed
                            // over through Profile. It reaches the database only through the
                            // wizard's final Save step.
                            header.ProfileId = 0;
                            header.Profile = profile;
                            ShowEditDeleteWizard(header);
                        }
                        else if (profile.Type.Eq("e"))
                        {
                            tabs.SelectedItem = tabExport;
                            var header = Context.Create<ExportHeader>();
                            header.ProfileId = 0;
                            header.Profile = profile;
                            ShowEditExportWizard(header);
                        }
                        else if (profile.Type.Eq("i"))
                        {
                            tabs.SelectedItem = tabImport;
                            var header = Context.Create<ImportHeader>();
                            header.ProfileId = 0;
                            header.Profile = profile;
                            // ShowEditImportWizard adds the Parameters page when this is true;
                            // here it is true when the loaded profile has any parameters.
                            header.HasParameters = profile.Parameters.Any();
                            header.HasDataSource = header.SourceColumns.Any();
                            ShowEditImportWizard(header);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        /// <summary>
        /// Writes the selected item as UTF-8 JSON. The sync tab serializes through SaveSync and
        /// returns early; the other tabs load the focused profile and write its ToJson output.
        /// </summary>
        private void ButtonSaveAs_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                if (tabs.SelectedItem == tabSync)
                {
                    var dlg = new SaveFileDialog
                    {
                        Filter = "Json Files|*.json|All Files|*.*",
                        FileName = "sync.json"
                    };
                    if (dlg.ShowDialog() == true)
                    {
                        var json = (tabSync.Content as SynchronizationControl).SaveSync();
                        // A blank result from SaveSync writes no file and shows no message.
                        if (! string.IsNullOrWhiteSpace(json))
                        {
                            System.IO.File.WriteAllText(dlg.FileName, json, Encoding.UTF8);
                            WpfHelpers.ProcessMessage(UserMessage.OK("The profile was saved"));
                        }
                    }
                    return;
                }

                // Stays null on the sync tab or when no row is focused, and then no dialog opens.
                int? id = null;
                if (tabs.SelectedItem == tabImport)
                {
                    id = ImportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                }
                else if (tabs.SelectedItem == tabExport)
                {
                    id = ExportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                }
                else if (tabs.SelectedItem == tabDelete)
                {
                    id = DeleteProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                }

                if (id.HasValue)
                {
                    // Loaded again from the thread context by Id. Single throws if the row is
                    // gone, and the catch reports it.
                    var profile = Asms2DbContext.GetThreadContext().Set<ImportExportProfile>()
                         .Single(x => x.Id == id.Value);

                    // The suggested file name is the profile name plus .json; for example, a
                    // profile named Orders suggests Orders.json.
                    var dlg = new SaveFileDialog
                    {
                        Filter = "Json Files|*.json|All Files|*.*",
                        FileName = profile.Name + ".json"
                    };
                    if (dlg.ShowDialog() == true)
                    {
                        System.IO.File.WriteAllText(dlg.FileName, profile.ToJson(), Encoding.UTF8);
                        WpfHelpers.ProcessMessage(UserMessage.OK("The profile was saved"));
                    }
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }
    

        /// <summary>
        /// Copies the focused export profile. Any error, including a missing row, is reported
        /// through ProcessException and skips the refresh.
        /// </summary>
        private void CopyExport()
        {
            try
            {
                var id = ExportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Single(x => x.Id == id.Value).Copy();

                    WpfHelpers.ProcessMessage(UserMessage.OK("Export profile was copied"));
                    RefreshExportGrid();
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        /// <summary>
        /// Copies the focused import profile with the same Single-then-Copy flow, then reloads the
        /// import grid.
        /// </summary>
        private void CopyImport()
        {
            try
            {
                var id = ImportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Single(x => x.Id == id.Value).Copy();

                    WpfHelpers.ProcessMessage(UserMessage.OK("Import profile was copied"));
                    RefreshImportGrid();
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }

        /// <summary>
        /// Turns the generated Test column into a button column. The cell template is a Button
        /// built through FrameworkElementFactory, whose click opens the export's local REST URL
        /// through the shell.
        /// </summary>
        private void ExportProfiles_AutoGeneratingColumn(object sender, AutoGeneratingColumnEventArgs e)
        {
            if (e.Column.FieldName == "Test")
            {
                var col = e.Column;

                col.Header = "Test";
                col.FieldName = "Test";

                // The template is built in code because the column is generated at runtime from
                // the anonymous row type of RefreshExportGrid.
                var template = new DataTemplate(typeof(Button));
                var buttonFactory = new FrameworkElementFactory(typeof(Button));
                buttonFactory.SetValue(Button.ContentProperty, "Test");

                buttonFactory.AddHandler(Button.ClickEvent, new RoutedEventHandler((se, ea) =>
                {
                    try
                    {
                        // Only profiles with CreateServiceEndpoint set open a URL. Both the flag
                        // and the name are read from the focused row of the grid.
                        if (ExportProfiles.GetFocusedRowCellValue("CreateServiceEndpoint") as bool? == true)
                        {
                            var exportName = ExportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Name)) as string;
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = $"http://localhost:{ConfigManager.RestServicesPort}/export/{exportName}",
                                UseShellExecute = true
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        WpfHelpers.ProcessException(ex);
                    }
                }));

                template.VisualTree = buttonFactory;

                col.CellTemplate = template;
            }
        }

        /// <summary>
        /// Mirrors the export handler, but points the Test button at the /delete/ path with the
        /// delete profile's name.
        /// </summary>
        private void DeleteProfiles_AutoGeneratingColumn(object sender, AutoGeneratingColumnEventArgs e)
        {
            if (e.Column.FieldName == "Test")
            {
                var col = e.Column;

                col.Header = "Test";
                col.FieldName = "Test";

                var template = new DataTemplate(typeof(Button));
                var buttonFactory = new FrameworkElementFactory(typeof(Button));
                buttonFactory.SetValue(Button.ContentProperty, "Test");

                buttonFactory.AddHandler(Button.ClickEvent, new RoutedEventHandler((se, ea) =>
                {
                    try
                    {
                        if (DeleteProfiles.GetFocusedRowCellValue("CreateServiceEndpoint") as bool? == true)
                        {
                            var deleteName = DeleteProfiles.GetFocusedRowCellValue(nameof(SourceModel.Name)) as string;
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = $"http://localhost:{ConfigManager.RestServicesPort}/delete/{deleteName}",
                                UseShellExecute = true
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        WpfHelpers.ProcessException(ex);
                    }
                }));

                template.VisualTree = buttonFactory;

                col.CellTemplate = template;
            }
        }

        /// <summary>
        /// For example, NofModule values of 0 for export and 3 for import still enable the control.
        /// Only 0 or less for both disables it and every button inside it.
        /// </summary>
        private void ApplyLicense()
        {
            IsEnabled = ApplicationManager.NofModule("EXT_NOOFEXPORTPROF") > 0 || ApplicationManager.NofModule("EXT_NOOFIMPORTPROF") > 0;
        }

        /// <summary>
        /// Works like DisableDelete with code "I" on the import grid. GenerateAutoImports then runs
        /// before the recount.
        /// </summary>
        private void DisableImport()
        {
            if (ImportProfiles.SelectedItems.Count > 1)
            {
                var profiles = ImportProfiles.SelectedItems;
                RefreshImportGrid(() =>
                {
                    foreach (var profile in profiles)
                    {
                        var type = profile.GetType();
                        int id = (int)(type.GetProperty("Id").GetValue(profile));

                        ImportExportProfile.SetDisabled(id, "I");
                    }
                });
            }
            else
            {
                var profile = ImportProfiles.SelectedItem;
                var id = ImportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    RefreshImportGrid(() =>
                    {
                        var type = profile.GetType();
                        ImportExportProfile.SetDisabled(id.Value, "I");
                    });
                }
            }

            GenerateAutoImports();
            ValidateProfiles();
        }

        /// <summary>
        /// Works like DisableDelete with code "E" on the export grid, followed by a recount.
        /// </summary>
        private void DisableExport()
        {
            if (ExportProfiles.SelectedItems.Count > 1)
            {
                var profiles = ExportProfiles.SelectedItems;
                RefreshExportGrid(() =>
                {
                    foreach (var profile in profiles)
                    {
                        var type = profile.GetType();
                        int id = (int)(type.GetProperty("Id").GetValue(profile));

                        ImportExportProfile.SetDisabled(id, "E");
                    }
                });
            }
            else
            {
                var profile = ExportProfiles.SelectedItem;
                var id = ExportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    RefreshExportGrid(() =>
                    {
                        var type = profile.GetType();
                        ImportExportProfile.SetDisabled(id.Value, "E");
                    });
                }
            }

            ValidateProfiles();
        }

        /// <summary>
        /// With several rows selected, a generic confirmation is shown and every selected Id is
        /// deleted inside the load delegate. Otherwise the focused row is confirmed by name.
        /// </summary>
        private void RemoveExport()
        {
            if (ExportProfiles.SelectedItems.Count > 1)
            {
                var profiles = ExportProfiles.SelectedItems;
                if (DXMessageBox.Show(this, Languages.GetLocalizedString("deleteExportProfiles"), Languages.GetLocalizedString("confirmation"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                    == MessageBoxResult.Yes)
                {
                    RefreshExportGrid(() =>
                    {
                        foreach (var profile in profiles)
                        {
                            var type = profile.GetType();
                            // Id is read by reflection because the rows are anonymous objects from
                            // RefreshExportGrid.
                            int id = (int)(type.GetProperty("Id").GetValue(profile));

                            ImportExportProfile.Delete(id, "E");
                        }

                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            ValidateProfiles();
                        });
                    });

                    // Ends the method after the multi-row delete. After a No answer the method
                    // also ends, because the single-row path sits in the else branch.
                    return;
                }
            }
            else
            {
                var id = ExportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    var profileName = ExportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Name)) as string;

                    if (DXMessageBox.Show(this, Languages.GetLocalizedString("deleteExportProfile") + " : '" + profileName + "'", Languages.GetLocalizedString("confirmation"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                        == MessageBoxResult.Yes)
                    {
                        RefreshExportGrid(() =>
                        {
                            ImportExportProfile.Delete(id.Value, "E");

                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                ValidateProfiles();
                            });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as RemoveExport with code "I". GenerateAutoImports runs inside the load
        /// delegate, after the deletes and before the reload query.
        /// </summary>
        private void RemoveImport()
        {
            if (ImportProfiles.SelectedItems.Count > 1)
            {
                var profiles = ImportProfiles.SelectedItems;
                if (DXMessageBox.Show(this, Languages.GetLocalizedString("deleteImportProfiles"), Languages.GetLocalizedString("confirmation"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                    == MessageBoxResult.Yes)
                {
                    RefreshImportGrid(() =>
                    {
                        foreach (var profile in profiles)
                        {
                            var type = profile.GetType();
                            int id = (int)(type.GetProperty("Id").GetValue(profile));

                            ImportExportProfile.Delete(id, "I");
                        }

                        GenerateAutoImports();

                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            ValidateProfiles();
                        });
                    });

                    return;
                }
            }
            else
            {
                var id = ImportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    var profileName = ImportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Name)) as string;

                    if (DXMessageBox.Show(this, Languages.GetLocalizedString("deleteImportProfile") + " : '" + profileName + "'", Languages.GetLocalizedString("confirmation"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                        == MessageBoxResult.Yes)
                    {
                        RefreshImportGrid(() =>
                        {
                            ImportExportProfile.Delete(id.Value, "I");

                            GenerateAutoImports();

                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                ValidateProfiles();
                            });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Fills all three grids, then recomputes the cached import and export counts.
        /// </summary>
        private void LayoutImportExportProfiles_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshImportGrid();
            RefreshExportGrid();
            RefreshDeleteGrid();
            ValidateProfiles();
        }

        /// <summary>
        /// Runs two count queries filtered only by Type, so disabled profiles are included. Delete
        /// profiles are not counted.
        /// </summary>
        private void CalculateAmountOfProfiles()
        {
            amountOfImportProfiles = Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Where(x => x.Type == "I").Count();
            amountOfExportProfiles = Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Where(x => x.Type == "E").Count();
        }

        /// <summary>
        /// The single place where the cached counts are refreshed. Callers run it before limit
        /// checks and after changes.
        /// </summary>
        private void ValidateProfiles()
        {
            CalculateAmountOfProfiles();
        }

        /// <summary>
        /// Opens the delete wizard for the focused profile by setting ProfileId on a header from
        /// Context.Create. Errors go to ApplicationManager.ManageException.
        /// </summary>
        private void EditDelete()
        {
            try
            {
                var id = DeleteProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    var header = Context.Create<DeleteHeader>();

                    header.ProfileId = id.Value;

                    ShowEditDeleteWizard(header);
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Opens the export wizard for the focused row. ValidateProfiles runs afterwards whether
        /// the wizard saved, was cancelled or threw.
        /// </summary>
        private void EditExport()
        {
            try
            {
                var id = ExportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    ExportHeader header = Context.Create<ExportHeader>();

                    header.ProfileId = id.Value;

                    ShowEditExportWizard(header);
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }

            ValidateProfiles();
        }

        /// <summary>
        /// GenerateAutoImports and ValidateProfiles run after the wizard regardless of its result.
        /// ShowEditImportWizard also calls both at its own end.
        /// </summary>
        private void EditImport()
        {
            try
            {
                var id = ImportProfiles.GetFocusedRowCellValue(nameof(SourceModel.Id)) as int?;
                if (id.HasValue)
                {
                    ImportHeader header = Context.Create<ImportHeader>();

                    header.ProfileId = id.Value;

                    ShowEditImportWizard(header);
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }

            GenerateAutoImports();
            ValidateProfiles();
        }

        /// <summary>
        /// Delete profiles have no count limit here, so the wizard opens straight away.
        /// </summary>
        private void CreateDelete()
        {
            try
            {

                var header = Context.Create<DeleteHeader>();

                header.ProfileId = 0;// Need to create a empty/draft profile

                ShowEditDeleteWizard(header);

            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Builds a two-step wizard: the DeleteHeader, then its Filter. The final step saves Header
        /// and returns the localized success text to the wizard.
        /// </summary>
        private void ShowEditDeleteWizard(DeleteHeader delete)
        {
            var id = delete.ProfileId;

            var result = Wizard.CreateWizard(delete)
                .ContinueWith(x => x.CreateNext(x.Entity.Filter).EndWith(y =>
                {
                    y.Entity.Header.Save();

                    return Languages.GetLocalizedString("successSaveDeleteProfile");
                }));


            // Only a true dialog result reloads the grid; a cancelled wizard leaves it as it is.
            if (Dialog.ShowWizardDialog(result))
            {
                RefreshDeleteGrid();
            }
        }

        /// <summary>
        /// Counts are recomputed first so the limit check sees current data. For example, with a
        /// limit of 5 and 4 export profiles the wizard opens; with 5 the method returns without
        /// opening it or showing a message.
        /// </summary>
        private void CreateExport()
        {
            ValidateProfiles();

            if (amountOfExportProfiles < ApplicationManager.NofModule("EXT_NOOFEXPORTPROF"))
            {
                try
                {
                    var header = Context.Create<ExportHeader>();

                    header.ProfileId = 0; // Need to create a empty/draft profile

                    ShowEditExportWizard(header);
                }
                catch (Exception ex)
                {
                    ApplicationManager.ManageException(ex);
                }

                ValidateProfiles();
            }
        }

        /// <summary>
        /// Applies the same limit check to the import count. At the limit, for example 5 of 5, an
        /// error message is shown instead of the wizard.
        /// </summary>
        private void CreateImport()
        {
            ValidateProfiles();

            if (amountOfImportProfiles < ApplicationManager.NofModule("EXT_NOOFIMPORTPROF"))
            {
                try
                {
                    var header = Context.Create<ImportHeader>();

                    header.ProfileId = 0; // Need to create a empty/draft profile

                    ShowEditImportWizard(header);
                }
                catch (Exception ex)
                {
                    ApplicationManager.ManageException(ex);
                }

                // Recounts after the wizard so that the next Create sees any newly saved profile.
                ValidateProfiles();
            }
            else
            {
                ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorMaxAmountOfImportProfiles"));
            }
        }

        /// <summary>
        /// Builds three steps: the ExportHeader, its Mappings, then Header.Filter. Save runs only
        /// in the final step, after which a true result reloads the grid.
        /// </summary>
        private void ShowEditExportWizard(ExportHeader export)
        {
            var id = export.ProfileId;

            var result = Wizard.CreateWizard(export)
                .ContinueWith(x => x.CreateNext(x.Entity.Mappings)
                        .ContinueWith(y => y.CreateNext(y.Entity.Header.Filter)
                        .EndWith(z =>
                        {
                            z.Entity.Header.Save();

                            return Languages.GetLocalizedString("successSaveExportProfile");
                        })
                    )
                );

            if (Dialog.ShowWizardDialog(result))
            {
                RefreshExportGrid();
            }

            // Recounts whatever the dialog returned.
            ValidateProfiles();
        }

        /// <summary>
        /// After the ImportHeader page, the wizard adds Parameters when HasParameters is true and
        /// Filter when HasFilter is true, then always Mappings and AutomatizationSettings, with
        /// Save at the end. Both flags are read inside the first ContinueWith delegate, so the path
        /// follows their values when that delegate runs.
        /// </summary>
        private void ShowEditImportWizard(ImportHeader import)
        {
            try
            {
                {
                    var id = import.ProfileId;

                    var result = Wizard.CreateWizard(import)
                        .ContinueWith(x =>
                        {
                            if (import.HasParameters)
                            {
                                // InitParameters is called just before the Parameters step is
                                // created.
                                x.Entity.InitParameters();

                                return x.CreateNext(x.Entity.Parameters)
                                    .ContinueWith(p =>
                                    {
                                        if (import.HasFilter)
                                        {
                                            return p.CreateNext(import.Filter)
                                                .ContinueWith(q =>
                                                {
                                                    // Mappings are initialised inside the filter step's
                                                    // continuation, so they are built after the
                                                    // parameter and filter steps in this path.
                                                    x.Entity.InitMappings();

                                                    return p.CreateNext(x.Entity.Mappings)
                                                            .ContinueWith(r =>
                                                            {
                                                                // Automation settings are initialised right before
                                                                // their step, which is the last one before Save.
                                                                x.Entity.InitAutomatizationSettings();

                                                                return r.CreateNext(x.Entity.AutomatizationSettings)
                                                                    .EndWith(m =>
                                                                    {
                                                                        // Save is called only in this final step of the
                                                                        // path.
                                                                        x.Entity.Save();

                                                                        return Languages.GetLocalizedString("successSaveImportProfile");
                                                                    }
                                                                );
                                                            }
                                                );
                                                });
                                        }
                                        else
                                        {
                                            // Path for parameters without a filter: header,
                                            // parameters, mappings, automation settings.
                                            x.Entity.InitMappings();

                                            return p.CreateNext(x.Entity.Mappings)
                                                    .ContinueWith(r =>
                                                    {
                                                        x.Entity.InitAutomatizationSettings();

                                                        return r.CreateNext(x.Entity.AutomatizationSettings)
                                                            .EndWith(m =>
                                                            {
                                                                x.Entity.Save();

                                                                return Languages.GetLocalizedString("successSaveImportProfile");
                                                            }
                                                        );
                                                    }
                                        );
                                        }
                                    }
                            );
                            }
                            else if (import.HasFilter)
                            {
                                // Path for a filter without parameters: header, filter, mappings,
                                // automation settings.
                                return x.CreateNext(import.Filter)
                                    .ContinueWith(q =>
                                    {
                                        x.Entity.InitMappings();

                                        return x.CreateNext(x.Entity.Mappings)
                                                .ContinueWith(r =>
                                                {
                                                    x.Entity.InitAutomatizationSettings();

                                                    return r.CreateNext(x.Entity.AutomatizationSettings)
                                                        .EndWith(m =>
                                                        {
                                                            x.Entity.Save();

                                                            return Languages.GetLocalizedString("successSaveImportProfile");
                                                        }
                                                    );
                                                }
                                    );
                                    }
                            );
                            }
                            else
                            {
                                // Path when neither flag is set: header, mappings, automation
                                // settings.
                                x.Entity.InitMappings();

                                return x.CreateNext(x.Entity.Mappings)
                                    .ContinueWith(r =>
                                    {
                                        x.Entity.InitAutomatizationSettings();

                                        return r.CreateNext(x.Entity.AutomatizationSettings)
                                            .EndWith(m =>
                                            {
                                                x.Entity.Save();

                                                return Languages.GetLocalizedString("successSaveImportProfile");
                                            }
                                        );
                                    }
                        );
                            }
                        }
            );


                    // Reloads the import grid only on a true dialog result.
                    if (Dialog.ShowWizardDialog(result))
                    {
                        RefreshImportGrid();
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are shown in full through ToString, and the two calls below still run.
                ApplicationManager.MainWindow.ShowError(ex.ToString());
            }

            // Runs whether the wizard saved, was cancelled or failed.
            GenerateAutoImports();
            ValidateProfiles();
        }

        /// <summary>
        /// Delegates to the static LayoutImportExportProfiles.GenerateAutoImports. It is called
        /// after import disables, deletes and wizard runs.
        /// </summary>
        void GenerateAutoImports()
        {
            LayoutImportExportProfiles.GenerateAutoImports();
        }

        /// <summary>
        /// beforeRefresh runs inside the loader delegate, ahead of the query, so a caller's change
        /// is visible in the reload. Rows are anonymous objects with Type "I" only, ordered by
        /// Name, and have no Test column.
        /// </summary>
        private void RefreshImportGrid(Action beforeRefresh = null)
        {
            WpfHelpers.LoadGrid(ImportProfiles, () => {
                if (beforeRefresh != null)
                    beforeRefresh();
                 return Asms2DbContext.GetThreadContext()
                .Set<ImportExportProfile>()
                .OrderBy(x => x.Name)
                .Where(x => x.Type == "I")
                .Select(x => new
                {
                    x.Id,
                    x.Name,
                    x.CreateServiceEndpoint,
                    x.CreatedAt,
                    x.UpdatedAt,
                    x.IsDisabled
                }).ToList(); }, ImportProfiles, ButtonRefresh, ButtonDisable, ButtonEdit, ButtonCreate, ButtonRemove, ButtonExecute);

        }

        /// <summary>
        /// The first Select picks the columns and ToList materialises them. The second Select then
        /// runs in memory, where Regex.Replace masks the password and the Test column is added for
        /// the button template.
        /// </summary>
        private void RefreshExportGrid(Action beforeRefresh = null)
        {
            WpfHelpers.LoadGrid(ExportProfiles, () => {
                if (beforeRefresh != null)
                    beforeRefresh();

                // For example, "Server=db;Password=secret" is shown as
                // "Server=db;Password=**********". A null ConnectionString is shown as an empty
                // string.
                return Asms2DbContext.GetThreadContext()
                .Set<ImportExportProfile>()
                .OrderBy(x => x.Name)
                .Where(x => x.Type == "E")
                .Select(x => new
                {
                    x.Id,
                    x.Name,
                    x.CreateServiceEndpoint,
                    x.ConnectionString,
                    x.TableName,
                    x.CreatedAt,
                    x.UpdatedAt,
                    x.IsDisabled
                }).ToList()
                .Select(x => new
                {
                    x.Id,
                    x.Name,
                    x.CreateServiceEndpoint,
                    ConnectionString = Regex.Replace(x.ConnectionString ?? "", @"Password\s*=.*?(;|$)", "Password=**********"),
                    x.TableName,
                    x.CreatedAt,
                    x.UpdatedAt,
                    x.IsDisabled,
                    Test = "Test"
                }).ToList(); }, ExportProfiles, ButtonRefresh, ButtonDisable, ButtonEdit, ButtonCreate, ButtonRemove, ButtonExecute);
        }

        /// <summary>
        /// Delete rows have Type "D" only and are ordered by Name. They add EntityType and a Test
        /// column, which DeleteProfiles_AutoGeneratingColumn turns into a button.
        /// </summary>
        private void RefreshDeleteGrid(Action beforeRefresh = null)
        {
            WpfHelpers.LoadGrid(DeleteProfiles, () => {
                if (beforeRefresh != null)
                    beforeRefresh();

                return Asms2DbContext.GetThreadContext()
                    .Set<ImportExportProfile>()
                    .OrderBy(x => x.Name)
                    .Where(x => x.Type == "D")
                    .Select(x => new
                    {
                        x.Id,
                        x.Name,
                        x.EntityType,
                        x.CreateServiceEndpoint,
                        x.CreatedAt,
                        x.UpdatedAt,
                        x.IsDisabled,
                        Test = "Test"
                    }).ToList(); }, DeleteProfiles, ButtonRefresh, ButtonDisable, ButtonEdit, ButtonCreate, ButtonRemove, ButtonExecute);
        }
    }
}
