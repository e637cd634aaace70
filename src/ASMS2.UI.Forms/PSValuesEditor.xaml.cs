/*
 * Modal window for editing the value rows of one property set in a DevExpress grid. The static
 * ShowDialog builds the window through the private constructor, and the Loaded handler then
 * fetches the set and its values off the UI thread and binds them to the grid. Apply commits the
 * edits, saves them asynchronously and tries to keep focus on a new or previously selected row.
 * Cancel asks for confirmation when rows have pending changes. The caller gets back the Id of the
 * focused row if the window closes with a true result.
 */
using System;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Sydevan.Data.Cache;
using Sydevan.UI;
using Sydevan.Asms2;
using ASMS2.BO;
using ASMS2.BL;
using ASMS2.ClientSVC;
using ASMS2.BO.Generic;
using ASMS2.UI;
using Sydevan.Desktop;
using Sydevan.Desktop.Extensions;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using System.Windows.Controls;

namespace ASMS2.UI.Forms
{
    /// <summary>
    /// Interaction logic for PSValuesEditor.xaml
    /// </summary>
    public partial class PSValuesEditor : DevExpress.Xpf.Core.DXWindow
    {
        #region Local Members

        /// <summary>
        /// Set by the private constructor and used in the Loaded handler to fetch the set.
        /// </summary>
        private int propertySetId;
        /// <summary>
        /// Assigned in the Loaded handler and used later by Apply, so it stays null until loading
        /// has run.
        /// </summary>
        private PropertySet propertySet;
        /// <summary>
        /// Id of the row to focus when the grid is first bound.
        /// </summary>
        public int? selectedId;
        /// <summary>
        /// Set by ShowDialog after construction but before the window is shown, so it already holds
        /// its value when the Loaded handler reads it.
        /// </summary>
        public bool IsAdminScreen { get; set; }

        #endregion Local Members

        /// <summary>
        /// Builds the controls, localizes the button captions and adds a column-menu item that
        /// filters the grid.
        /// </summary>
        public PSValuesEditor()
        {
            InitializeComponent();
            #region Translate

            // Update Bar Item text
            buttonAdd.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("addButton", string.Empty);
            buttonApply.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("applyButton", string.Empty);
            buttonCancel.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("cancelButton", string.Empty);

            #endregion Translate

            BarButtonItem customizeMenuItem = new BarButtonItem();
            view.ColumnMenuCustomizations.Add(customizeMenuItem);

            // Matches only rows flagged as new, edited or deleted.
            DevExpress.Data.Filtering.CriteriaOperator showChangedRowsOnlyCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse("XP.Row.IsNew = True Or XP.Row.IsDirty = True Or XP.Row.IsDeleted = True");

            // Each click toggles the filter: with no filter it shows changed rows only, otherwise
            // it clears the filter.
            customizeMenuItem.ItemClick += (s, e) => { if (NoFilterCriteria) grid.FilterCriteria = showChangedRowsOnlyCriteria; else grid.FilterCriteria = null; };
            // The caption is refreshed every time the menu opens, so it always names the action a
            // click would take.
            view.ShowGridMenu += (s, e) => { if (NoFilterCriteria) customizeMenuItem.Content = "Show Changed Rows Only"; else customizeMenuItem.Content = "Show All Rows"; };
        }

        /// <summary>
        /// A null or whitespace-only criteria string counts as no filter.
        /// </summary>
        private bool NoFilterCriteria => grid.FilterCriteria == null || grid.FilterCriteria.ToString().Trim().Length == 0;

        private PSValuesEditor(int propertySetId, int? selectedId) : this()
        {
            this.selectedId = selectedId;
            this.propertySetId = propertySetId;
            // Loading is deferred until the window is actually shown.
            this.Loaded += PSValuesEditor_Loaded;
            this.DataContext = this;
        }

        private async void PSValuesEditor_Loaded(object sender, RoutedEventArgs e)
        {
            var originalContent = Content;
            // The content is swapped for a loading message and restored on success. On failure it
            // is left showing the exception message.
            Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("loadingData", string.Empty);
            try
            {
                // Get the Data...
                var dtProperty = await Task.Run<DataTable>(() =>
                {
                    // This lambda runs on a thread-pool thread.
                    propertySet = PropertySets.Get(propertySetId);
                    // The cached table is invalidated before the values are fetched.
                    ClientServiceManager.InvalidateCachedTable(propertySet.Name); // Make sure we have the latest Metadata...
                    // The delete button belongs to the UI thread, so its visibility must be set
                    // through the Dispatcher.
                    Dispatcher.Invoke(() =>
                    {
                        buttonDelete.IsVisible = IsAdminScreen || propertySet.AllowUsersToDeleteValues;
                    });
                    return ClientServiceManager.GetPropertySetValues(propertySet.Name, false, 0);
                });

                // Get the translated value...
                var ptc = CacheFactory.Get<PropertySetTable>(propertySet.Id, useProxy: false);
                this.Title = Sydevan.Asms2.Localization.Languages.GetLocalizedString("editorPropertySet", string.Empty) + " - " + ptc.Translation;


                // Set Name...
                dtProperty.TableName = propertySet.Name;

                // Set the NameFormula, so the view can calculate the Name in "real-time" everytime the user makes a change...
                (dtProperty as ExtendedDataTable).DefaultNameExpression = propertySet.NameFormula;

                // Set the ItemsSource...
                grid.SetItemsSource(dtProperty as ExtendedDataTable, selectedId);

                // Layout Management...
                UIConfigurationOptions.ApplyGridLayout(grid);

                // Restore the original content...
                Content = originalContent;
            }
            catch (Exception ex)
            {
                Content = ex.Message;
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Returns the focused row's Id when the window closes with true. It returns null on
        /// cancel, or when the focused cell is not an int.
        /// </summary>
        public static int? ShowDialog(int propertySetId, int? selectedId, bool adminScreen)
        {
            var psv = new PSValuesEditor(propertySetId, selectedId);
            psv.IsAdminScreen = adminScreen;
            // Gives the grid a name that differs per set; for example, id 12 gives
            // GridPropertySet_12.
            psv.grid.Name = "GridPropertySet_" + propertySetId;
            psv.Owner = ApplicationManager.MainWindow;
            psv.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? dr = psv.ShowDialog();
            if (dr == true) return psv.grid.GetFocusedRowCellValue("Id") as int? ?? default(int?); else return default(int?);
        }

        /// <summary>
        /// First discards any row edit in progress, then looks for a row that is new, edited or
        /// deleted. FirstOrDefault yields 0 when there is none, which leads to the else branch and
        /// closes straight away.
        /// </summary>
        private void buttonCancel_ItemClick(object sender, ItemClickEventArgs e)
        {
            view.CancelRowEdit();

            var FirstCanceledId = (grid.ItemsSource as DataView).Table.Rows.Cast<DataRow>().Where(x => x.IsNew() || x.IsDirty() || x.IsDeleted()).Select(x => x.GetId()).FirstOrDefault();

            if (FirstCanceledId > 0)
            {
                // Focuses the first changed row so the user sees it behind the confirmation box.
                // Only a Yes answer closes the window.
                view.FocusedRowHandle = grid.FindRowByValue("Id", FirstCanceledId);
                if (DevExpress.Xpf.Core.DXMessageBox.Show(this, GridUtils.GetChangesSummary(grid), "Lose these changes?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    DialogResult = false;
                }
                // Else don't do anything...
            }
            else
            {
                DialogResult = false;
            }
        }

        /// <summary>
        /// Commits the edit in progress, then saves the table only if it has changes. While the
        /// save runs, the window is disabled. The finally block re-enables it and focuses the first
        /// row left with errors.
        /// </summary>
        private async void buttonApply_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                view.CommitEditing();

                var table = (grid.ItemsSource as DataView).Table;
                if (table.GetChanges() != null)
                {
                    IsEnabled = false;

                    // Remember the currently selected item
                    var selectedId = grid.GetFocusedRowCellValue("Id") as int?;

                    // Records the Ids of rows that existed before saving; added rows are in the
                    // Added state and are excluded. Example: rows 1, 2 and 3 plus one added row
                    // give [1,2,3]. If the save leaves the new row unchanged with Id 4, newIds
                    // below becomes [4].
                    var initialIds = table.Select("", "", DataViewRowState.Unchanged | DataViewRowState.ModifiedCurrent).Select(x => x.Field<int>("Id")).ToList();

                    var saved = await ClientServiceManager.TrySaveAsync(table, propertySet);

                    #region Update Data Views...

                    // Runs whether or not the save succeeded.
                    DataViewCache.InvalidatePropertySetView(propertySet.Name); // In case the user is looking at the same PropertySet in the other tab...

                    #endregion Update Data Views...

                    if (!saved)
                    {
                        // Thrown so the catch below reports it. The table keeps its changes and
                        // row errors for the finally block.
                        throw new Exception(Sydevan.Asms2.Localization.Languages.GetLocalizedString("errorSavingData", string.Empty) + "\r\n" + table.GetSummary());
                    }
                    ApplicationManager.MainWindow.ShowSuccess(table.GetSummary());

                    #region Try to keep the row at the same position

                    var savedIds = table.Select("", "", DataViewRowState.Unchanged | DataViewRowState.ModifiedCurrent).Select(x => x.Field<int>("Id")).ToList();
                    var newIds = savedIds.Except(initialIds).ToList();
                    bool newEqualsSelected = false;

                    // Focuses the first new row if there is one, otherwise the row that was
                    // selected before saving.
                    if (newIds.Count > 0)
                    {
                        grid.SetValue(GridControlBehaviors.CurrentItemIdProperty, newIds.First());
                        // Adding two or more rows leaves the window open; a single new row allows
                        // it to close.
                        newEqualsSelected = newIds.Count == 1;
                    }
                    else if (selectedId.HasValue)
                    {
                        newEqualsSelected = savedIds.Contains(selectedId.Value);
                        grid.SetValue(GridControlBehaviors.CurrentItemIdProperty, selectedId);
                    }

                    // Closes only when the row to keep is identified and the grid reports an int
                    // Id in the focused row.
                    if (newEqualsSelected && grid.GetFocusedRowCellValue("Id") is int)
                    {
                        DialogResult = true;
                    }

                    #endregion Try to keep the row at the same position
                }
                else
                {
                    // Nothing was changed, so just close
                    DialogResult = true; //close
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
            finally
            {
                this.IsEnabled = true;
                // As in Cancel, 0 means no row has errors, and focus is left unchanged.
                var FirstWithError = (grid.ItemsSource as DataView).Table.Rows.Cast<DataRow>().Where(x => x.HasErrors).Select(x => x.GetId()).FirstOrDefault();
                if (FirstWithError > 0) view.FocusedRowHandle = grid.FindRowByValue("Id", FirstWithError);
            }
        }

        private void DXWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape goes through the same confirmation logic as the Cancel button.
                buttonCancel.PerformClick();
            }
        }

        /// <summary>
        /// Commits the current edit, focuses the first row and adds a new row. It then opens an
        /// editor on the first visible column, by visible index, whose editing is not disabled.
        /// </summary>
        private void buttonAdd_ItemClick(object sender, ItemClickEventArgs e)
        {
            var gv = grid.View as TableView;
            if (gv != null)
            {
                gv.CommitEditing();
                gv.FocusedRowHandle = grid.GetRowHandleByListIndex(0);
                gv.AddNewRow();
                grid.CurrentColumn = (from x in grid.Columns where x.Visible orderby x.VisibleIndex where x.AllowEditing != DevExpress.Utils.DefaultBoolean.False select x).FirstOrDefault();
                gv.ShowEditor();
            }
        }
    }
}
