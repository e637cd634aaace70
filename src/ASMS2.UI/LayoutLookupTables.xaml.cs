/*
 * Manages lookup tables in a WPF control. A selector lists the cached tables, and choosing one
 * loads that table as the DataContext. The DataContext change then fills the items grid. The add,
 * delete and save handlers write through the data layer or client service, record an audit entry
 * and show a success message. Saving items saves any changed rows first and then saves the table's
 * own properties. License checks set which buttons work and whether the control is enabled, and
 * they run again whenever the license activation raises its found or lost event.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.UI;
using Sydevan.Asms2.Localization;
using ASMS2.BO;
using ASMS2.BO.EF;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Docking;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Xpf.Editors;
using Sydevan.Asms2;
using ASMS2.DAL;
using Sydevan.SydevanLibrary.SydevanInfo;
using Sydevan.Data.Dynamic;
using Sydevan.Desktop;
using ASMS2.ClientSVC;

namespace ASMS2.UI
{
    /// <summary>
    /// Interaction logic for LayoutLookupTables.xaml
    /// </summary>
    public partial class LayoutLookupTables : System.Windows.Controls.UserControl
    {
        public LayoutLookupTables()
        {
            InitializeComponent();
            currentLookup.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("currentLookupItems");
            PanelDetails.Caption = Sydevan.Asms2.Localization.Languages.GetLocalizedString("lookupTables");
            ButtonSelectorRefresh.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("refreshButton");
            buttonAddNewLookupTableItem.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("addButton");
            buttonSaveLookupTable.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("applyButton");
            buttonSaveLookupTableItems.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("applyButton");
            ButtonSelectorAdd.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("addButton");
            ButtonSelectorDelete.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("deleteButton");
            ButtonSelectorRefresh.ItemClick += ButtonSelectorRefresh_ItemClick;
            // The selector gets its first items before the EditValueChanged handler is attached.
            RefreshLookupTables();
            lookupTablesSelector.EditValueChanged += lookupTablesSelector_EditValueChanged;
            DataContextChanged += LayoutLookupTables_DataContextChanged;
            Loaded += LayoutLookupTables_Loaded;
            Sydevan.UI.UIConfigurationOptions.InitializeLayoutManager(DockManagerLayoutGroupLookupTables);

            // Dispatcher.Invoke runs ApplyLicense synchronously on the control's dispatcher
            // thread, whichever thread raises the license event.
            Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterFound += delegate (object x, EventArgs y)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.ApplyLicense();
                });
            };
            Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterLost += delegate (object x, EventArgs y)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.ApplyLicense();
                });
            };
            // Applies the current license once at construction, so the initial state does not wait
            // for a license event.
            this.ApplyLicense();
        }

        private void ButtonSelectorRefresh_ItemClick(object sender, ItemClickEventArgs e)
        {

            try
            {
                // Passing true invalidates the cached lookup table items before they are reloaded.
                RefreshGrid(true);
            }
            catch (Exception ex)
            {
                Sydevan.UI.WpfHelpers.ProcessException(ex);
            }
        }

        private void ApplyLicense()
        {
            // Two module checks: GEN_LKMAN governs the add and delete buttons, while GEN_LK
            // enables or disables the whole control regardless of the buttons.
            bool hasModule = ApplicationManager.HasModule("GEN_LKMAN");
            Sydevan.UI.WpfHelpers.ApplyLicense(this.ButtonSelectorAdd, hasModule);
            Sydevan.UI.WpfHelpers.ApplyLicense(this.ButtonSelectorDelete, hasModule);
            this.IsEnabled = ApplicationManager.HasModule("GEN_LK");
        }

        private void LayoutLookupTables_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself, so it runs at most once and does nothing else.
            Loaded -= LayoutLookupTables_Loaded;
        }

        void lookupTablesSelector_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Any EditValue that is not an int, such as the null set after a delete, clears the
            // DataContext. Through DataContextChanged that also empties the grid.
            int? id = lookupTablesSelector.EditValue as int?;
            if (id != null)
            {
                DataContext = ClientServiceManager.GetLookupTable(id.Value);
            }
            else
            {
                DataContext = null;
            }
            // These three editors are made read-only on each selection change without GEN_LKMAN,
            // and nothing here sets them back to editable.
            if (!ApplicationManager.HasModule("GEN_LKMAN"))
            {
                checkHasCode.IsReadOnly = true;
                checkIsDisabled.IsReadOnly = true;
                checkAllowNewValues.IsReadOnly = true;
            }
        }

        void LayoutLookupTables_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshGrid(false);
        }

        void RefreshGrid(bool force)
        {
            // With no LookupTable as DataContext, both item sources are cleared, so the grid never
            // shows items from a previous table.
            ASMS2.BO.EF.LookupTable lookup = DataContext as ASMS2.BO.EF.LookupTable;
            if (lookup == null)
            {
                grid.ItemsSource = null;
                itemsEditorSettings.ItemsSource = null;
                return;
            }
            if (force)
                CacheFactory.Invalidate<Sydevan.Asms2.LookupTableItem>();
            // The grid gets its rows from the client service, and the editor settings get cached
            // items filtered by table id. For example, for table Id 5 the grid shows the service's
            // items for 5 and the editor lists cached items whose LookupTableId is 5.
            grid.SetItemsSource(ClientServiceManager.GetLookupTableItems(lookup.Id));
            var items = CacheFactory.Get<Sydevan.Asms2.LookupTableItem>().Where(x => x.LookupTableId == lookup.Id);
            itemsEditorSettings.ItemsSource = items;
        }

        void ButtonSelectorAdd_ItemClick(object sender, ItemClickEventArgs e)
        {
            string name = Utils.PromptForString(Languages.GetLocalizedString("newLookupTable"), Languages.GetLocalizedString("newLookupTableName"), "NewLookupTable");
            // A cancelled prompt or a blank name stops before anything is created.
            if (string.IsNullOrWhiteSpace(name))
                return;
            try
            {
                Sydevan.Asms2.LookupTable lookup = Asms2DbContext.GetThreadContext().Create<Sydevan.Asms2.LookupTable>();
                lookup.Name = name;
                lookup.Save();
                // The selector is refilled before EditValue is set, so the new Id is among its
                // items. Setting EditValue fires EditValueChanged, which loads the new table as
                // the DataContext.
                RefreshLookupTables();
                lookupTablesSelector.EditValue = lookup.Id;
                DAL_Audit.InsertAuditEntry(Environment.UserName, ASMS2.BO.EF.AuditEntryType.CreateLookupTable, ASMS2.BO.EF.AuditEventSource.LookupTableUI, lookup);
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("createdLookupTable") + " " + lookup.Name);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        void ButtonSelectorDelete_ItemClick(object sender, ItemClickEventArgs e)
        {
            ASMS2.BO.EF.LookupTable lookup = DataContext as ASMS2.BO.EF.LookupTable;
            if (lookup == null)
                return;
            // Only an explicit Yes continues with the delete.
            if (DXMessageBox.Show(ApplicationManager.MainWindow, Languages.GetLocalizedString("deleteLookupTable") + " " + lookup.Name, Languages.GetLocalizedString("confirmation"), MessageBoxButton.YesNo,
                MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            // The control stays disabled during the delete, and the finally block re-enables it
            // even if the delete throws.
            this.IsEnabled = false;
            try
            {
                CacheFactory.Get<Sydevan.Asms2.LookupTable>().FirstOrDefault(x => x.Id == lookup.Id).Delete();
                RefreshLookupTables();
                lookupTablesSelector.EditValue = null;
                // The local lookup still holds the deleted table after the DataContext is cleared,
                // so the audit entry and the message can use its name.
                DataContext = null;
                DAL_Audit.InsertAuditEntry(Environment.UserName, ASMS2.BO.EF.AuditEntryType.DeleteLookupTable, ASMS2.BO.EF.AuditEventSource.LookupTableUI, lookup);
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("deletedLookupTable") + " " + lookup.Name);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }


        private void RefreshLookupTables()
        {
            // Projects the cached tables into Id and Name pairs and materializes them, so the
            // selector holds a snapshot taken at this call.
            lookupTablesSelector.ItemsSource = CacheFactory.Get<Sydevan.Asms2.LookupTable>().Select(x => new KeyValue<int, string>(x.Id, x.Name)).ToList();
        }

        private void buttonAddNewLookupTableItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            var tableView = grid.View as TableView;
            if (tableView != null)
            {
                // Commits any pending cell edit before the new row is added, then focuses the row
                // at list index 0.
                tableView.CommitEditing();
                tableView.FocusedRowHandle = grid.GetRowHandleByListIndex(0);
                tableView.AddNewRow();
                // Picks the first visible column in visible order whose AllowEditing is not False,
                // so the editor opens on a cell the user can type into.
                grid.CurrentColumn = grid.Columns.Where(x => x.Visible).OrderBy(x => x.VisibleIndex).Where(x => x.AllowEditing != DevExpress.Utils.DefaultBoolean.False).FirstOrDefault();
                tableView.ShowEditor();
            }
        }

        private async void buttonSaveLookupTableItems_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // Pending edits are committed first, so that GetChanges sees them.
                view.CommitEditing();

                // The grid's items are used as a DataView whose Table is passed to the save.
                DataTable t = (grid.ItemsSource as System.Data.DataView).Table;
                // Query for table changes:
                if (t.GetChanges() != null)
                {
                    this.IsEnabled = false;
                    (grid.ItemsSource as System.Data.DataView).Table.Columns[nameof(Sydevan.Asms2.LookupTableItem.LookupTableId)].ReadOnly = false;
                    // The control stays disabled across the await, until the finally block runs.
                    bool success = await ClientServiceManager.TrySaveAsync(t);

                    ASMS2.BO.EF.LookupTable lkTable = this.DataContext as ASMS2.BO.EF.LookupTable;
                    // The cached view for this table is invalidated before success is checked, so
                    // it is also invalidated when the save fails.
                    DataViewCache.InvalidateLookupTableView(lkTable.Id);

                    if (!success)
                        throw new Exception(Languages.GetLocalizedString("errorSavingData") + "\r\n" + DataUtils.GetSummary(t));
                    DAL_Audit.InsertAuditEntry(Environment.UserName, ASMS2.BO.EF.AuditEntryType.SaveLookupTableItems, ASMS2.BO.EF.AuditEventSource.LookupTableUI, lkTable);

                    RefreshGrid(false);
                    ApplicationManager.MainWindow.ShowSuccess("Lookuptable properties & items updated : " + DataUtils.GetSummary(t));
                    // After the items are saved, the table's own properties are saved through the
                    // same handler the apply button uses.
                    this.buttonSaveLookupTable_ItemClick(null, null);
                    return;

                }
                // With no changed rows, only the table properties are saved.
                this.buttonSaveLookupTable_ItemClick(null, null);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
            finally
            {
                this.IsEnabled = true;
                System.Data.DataView dataView = grid.ItemsSource as System.Data.DataView;
                if (dataView != null)
                {
                    dataView.Table.Columns[nameof(Sydevan.Asms2.LookupTableItem.LookupTableId)].ReadOnly = true;

                    // FirstOrDefault yields 0 when no row has errors, so only a positive Id moves
                    // focus. For example, if the row with Id 12 failed, the view focuses the row
                    // whose Id is 12.
                    int errors = dataView.Table.Rows.Cast<System.Data.DataRow>().Where(x => x.HasErrors).
                        Select(x => DataUtils.GetId(x)).FirstOrDefault();
                    if (errors > 0)
                        view.FocusedRowHandle = grid.FindRowByValue(nameof(Sydevan.Asms2.LookupTableItem.Id), errors);
                }
            }
        }

        private void buttonSaveLookupTable_ItemClick(object sender, ItemClickEventArgs e)
        {
            ASMS2.BO.EF.LookupTable t = this.DataContext as ASMS2.BO.EF.LookupTable;
            if (t == null)
                return;

            this.IsEnabled = false;
            try
            {
                // The service returns the updated table, and later steps use its Id and Name.
                t = ClientServiceManager.UpdateLookupTable(t);
                DataViewCache.InvalidateLookupTableView(t.Id);
                // EditValue is cleared and then set back after the refill, so EditValueChanged
                // fires even when the Id is unchanged. That reloads the DataContext from the
                // service.
                lookupTablesSelector.EditValue = null;
                RefreshLookupTables();
                lookupTablesSelector.EditValue = t.Id;
                DAL_Audit.InsertAuditEntry(Environment.UserName, ASMS2.BO.EF.AuditEntryType.UpdateLookupTable, ASMS2.BO.EF.AuditEventSource.LookupTableUI, t);
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("updatedLookupTable") + " '" + t.Name + "'");
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
            finally
            {
                this.IsEnabled = true;
            }
        }
    }
}
