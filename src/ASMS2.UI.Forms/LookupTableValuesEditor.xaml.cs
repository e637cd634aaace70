/*
 * A modal editor for the items of one lookup table, shown in a grid bound to a DataTable. The
 * static ShowDialog builds the window through the private constructor, which hooks Loaded. Loaded
 * fetches the table and its items off the UI thread and binds them to the grid. Apply commits
 * edits, saves the changed rows and invalidates the item cache. Cancel warns before discarding
 * changes. When the dialog closes with true, ShowDialog returns the Id of the focused row.
 */
using ASMS2.BO.Generic;
using ASMS2.ClientSVC;
using Sydevan.Asms2.Localization;
using Sydevan.Data.Cache;
using Sydevan.Desktop;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ASMS2.BO;
using Sydevan.Asms2;

using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;


namespace ASMS2.UI.Forms
{
    /// <summary>
    /// Interaction logic for LookupTableValuesEditor.xaml
    /// </summary>
    public partial class LookupTableValuesEditor : DXWindow
    {
        /// <summary>
        /// Set by the private constructor and read in Loaded to fetch both the table record and its
        /// items.
        /// </summary>
        int lookupTableId = 0;
        /// <summary>
        /// Assigned inside the Task.Run in Loaded, so it is only usable after that await completes.
        /// </summary>
        Sydevan.Asms2.LookupTable lookupTable = null;
        /// <summary>
        /// Handed to grid.SetItemsSource together with the loaded items.
        /// </summary>
        public int? selectedId = null;

        public LookupTableValuesEditor()
        {
            InitializeComponent();
            buttonAdd.Content = Languages.GetLocalizedString("addButton");
            buttonApply.Content = Languages.GetLocalizedString("applyButton");
            buttonCancel.Content = Languages.GetLocalizedString("cancelButton");

            // Any row whose IsDisabled column is true is painted light gray across the whole row.
            this.view.FormatConditions.Add(new DevExpress.Xpf.Grid.FormatCondition()
            {
                ApplyToRow = true,
                Expression = "IsDisabled = True",
                Format = new DevExpress.Xpf.Core.ConditionalFormatting.Format()
                {
                    Background = System.Windows.Media.Brushes.LightGray
                }
            });

            // A column-menu item that switches between showing only changed rows and showing all
            // rows.
            BarButtonItem showChangesOnly = new BarButtonItem();
            view.ColumnMenuCustomizations.Add(showChangesOnly);

            // Parsed once and reused on every click; it matches rows that are new, dirty or
            // deleted.
            CriteriaOperator showChangedRowsOnlyCriteria = CriteriaOperator.Parse("XP.Row.IsNew = True Or XP.Row.IsDirty = True Or XP.Row.IsDeleted = True");
            showChangesOnly.ItemClick += (s, e) =>
            {
                // With no filter active, the changed-rows filter is applied; otherwise the grid
                // filter is cleared, including any filter the user set.
                if (NoFilterCriteria)
                {
                    grid.FilterCriteria = showChangedRowsOnlyCriteria;
                }
                else
                {
                    grid.FilterCriteria = null;
                }
            };

            // The caption is refreshed each time the menu opens, so it always names the action the
            // next click performs.
            view.ShowGridMenu += (s, e) =>
            {
                if (NoFilterCriteria)
                {
                    showChangesOnly.Content = "Show Changed Rows Only";
                }
                else
                {
                    showChangesOnly.Content = "Show All Rows";
                }
            };
        }

        bool NoFilterCriteria
        {
            get
            {
                object fc = grid.FilterCriteria;
                // A filter whose string form is empty or only whitespace counts as no filter.
                return fc == null || fc.ToString().Trim().Length == 0;
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor so the buttons and grid menu are set up first;
        /// DataContext is the window itself.
        /// </summary>
        private LookupTableValuesEditor(int lookupTableId, int? selectedId) : this()
        {
            this.selectedId = selectedId;
            this.lookupTableId = lookupTableId;
            this.Loaded += LookupTableValuesEditor_Loaded;
            this.DataContext = this;
        }

        public static int? ShowDialog(int lookupTableId, int? selectedId)
        {
            var editor = new LookupTableValuesEditor(lookupTableId, selectedId);
            editor.Owner = ApplicationManager.MainWindow;
            editor.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Only a true dialog result yields a value; an Id cell that is not an int also gives
            // null.
            return editor.ShowDialog() == true ? editor.grid.GetFocusedRowCellValue("Id") as int? : null;
        }

        private async void LookupTableValuesEditor_Loaded(object sender, RoutedEventArgs e)
        {
            var originalContent = this.Content;
            // The whole window content is replaced by a loading message until the data arrives.
            this.Content = Languages.GetLocalizedString("loadingData");
            try
            {
                ExtendedDataTable et = await Task.Run(() =>
                {
                    // Clears the cached items first so the fetch reflects the current stored
                    // values.
                    ClientServiceManager.InvalidateCachedTable("LookupTableItems");
                    lookupTable = CacheFactory.Get<Sydevan.Asms2.LookupTable>(lookupTableId);
                    return ClientServiceManager.GetLookupTableItems(lookupTableId);
                });
                this.Title = string.Format(Languages.GetLocalizedString("editorLookupTable") + " " + lookupTable.Name);
                grid.SetItemsSource(et, selectedId);
                this.Content = originalContent;
                Sydevan.UI.UIConfigurationOptions.ApplyGridLayout(grid, Sydevan.UI.UIConfigurationOptions.ApplyLayoutType.Default);
            }
            catch (Exception ex)
            {
                // On failure the window keeps showing the error text, and the original content is
                // not restored.
                this.Content = ex.Message;
                ApplicationManager.ManageException(ex);
            }
        }

        private void buttonCancel_ItemClick(object sender, ItemClickEventArgs e)
        {

            // Discards the row being edited before the scan, so an unfinished edit does not count
            // as a change.
            view.CancelRowEdit();

            // Yields 0 when no row is new, dirty or deleted, because FirstOrDefault returns the
            // default int.
            int firstChangedId = (grid.ItemsSource as DataView).Table.Rows.
                Cast<DataRow>().
                Where(x => x.IsNew() || x.IsDirty() || x.IsDeleted()).
                Select(x => x.GetId()).
                FirstOrDefault();

            // A changed row whose Id is 0 or negative is treated like no change, and the window
            // closes without asking.
            if (firstChangedId > 0)
            {
                // Focuses the first changed row, then closes only when the user answers Yes; No
                // leaves the dialog open.
                view.FocusedRowHandle = grid.FindRowByValue("Id", firstChangedId);
                bool decision = DXMessageBox.Show(this, GridUtils.GetChangesSummary(grid), "Lose these changes?",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                if (decision)
                    this.DialogResult = false;
            }
            else
            {
                this.DialogResult = false;
            }
        }

        private async void buttonApply_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // Commits the pending cell edit so that it is included in GetChanges.
                view.CommitEditing(true, false);

                var dt = (grid.ItemsSource as DataView).Table;
                if (dt.GetChanges() != null)
                {
                    // The window stays disabled during the save; finally re-enables it on every
                    // path.
                    this.IsEnabled = false;
                    DataRow newlyInserted = null;
                    // When several rows are new, the last one in table order is kept.
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dr.IsNew())
                        {
                            newlyInserted = dr;
                        }
                    }
                    bool allok = await ClientServiceManager.TrySaveAsync(dt);
                    // The cache is invalidated whether or not the save succeeded.
                    await CacheFactory.GetCache<Sydevan.Asms2.LookupTableItem>().InvalidateAsync();

                    if (!allok)
                    {
                        // Passes the failure to the catch block, which reports it and leaves the
                        // dialog open for correction.
                        throw new Exception(Languages.GetLocalizedString("errorSavingData") + "\r\n" + dt.GetSummary());
                    }
                    else
                    {
                        if (newlyInserted != null)
                        {
                            // Selects the grid item that wraps the inserted DataRow.
                            grid.SelectedItem = (grid.ItemsSource as DataView).Cast<DataRowView>().FirstOrDefault(x => x.Row == newlyInserted);
                        }

                        ApplicationManager.MainWindow.ShowSuccess(dt.GetSummary());
                        this.DialogResult = true;
                    }
                }
                else
                {
                    // With nothing to save, the dialog closes with true, so the caller still gets
                    // the focused row's Id.
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
            finally
            {
                {
                    this.IsEnabled = true;
                    // After a save attempt, focus moves to the first row with errors whose Id is
                    // above 0.
                    int firstWithErrorId = (grid.ItemsSource as DataView).Table.Rows.
                    Cast<DataRow>().
                    Where(x => x.HasErrors).
                    Select(x => x.GetId()).FirstOrDefault();
                    if (firstWithErrorId > 0)
                    {
                        view.FocusedRowHandle = grid.FindRowByValue("Id", firstWithErrorId);
                    }
                }
            }

        }

        private void DXWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape goes through Cancel, so the same prompt about losing changes applies.
                this.buttonCancel.PerformClick();
            }
        }

        private void buttonAdd_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.grid.View is DevExpress.Xpf.Grid.TableView view)
            {
                view.CommitEditing(true, false);
                // Focuses the first row before AddNewRow.
                view.FocusedRowHandle = this.grid.GetRowHandleByListIndex(0);
                view.AddNewRow();

                // Puts the cursor in the leftmost visible column that is not explicitly read-only;
                // this is null if there is no such column.
                this.grid.CurrentColumn =
                    this.grid.Columns.
                    Where(x => x.Visible).OrderBy(x => x.VisibleIndex).
                    Where(x => x.AllowEditing != DevExpress.Utils.DefaultBoolean.False).
                    FirstOrDefault();
                view.ShowEditor();
            }

        }
    }
}
