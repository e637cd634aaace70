/*
 * A WPF user control that lists the products of one product group in tabbed grids, with one tab
 * per product type, an editor on the right and an items and reservations panel at the bottom. The
 * group comes from a diagram or a simple selector, chosen by a per-user setting. Picking a group
 * stores it in LayoutManager.currentProductGroup and calls ReloadParentGrid, which fetches the
 * group's products, narrows them by every ancestor group's filter and builds the type tabs.
 * Focusing a row runs Products_SelectedItemChanged, which fills the editor (cached per type id)
 * and the child grids unless dock events have marked those panels hidden. Save, delete, create and
 * refresh actions finish with RefreshData, which rebuilds the tabs and reselects a product.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using Sydevan.Asms2;
using Sydevan.Asms2.DataModelling;
using Sydevan.Asms2.ItemLocation;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Reservations;
using Sydevan.Asms2.Settings;
using Sydevan.UI;
using Sydevan.UI.Modal;
using ASMS2.BO;
using ASMS2.BL;
using ASMS2.ClientSVC;
using ASMS2.Common;
using ASMS2.UI.Controls;
using ASMS2.UI.Reports;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using Sydevan.Data;
using Sydevan.Data.Cache;
using Sydevan.Data.Metadata;
using DevExpress.Xpf.Docking.Base;
using ItemClickEventArgs = DevExpress.Xpf.Bars.ItemClickEventArgs;
using Product = ASMS2.BO.Product;
using ConfigurationSetting = Sydevan.Asms2.Settings.ConfigurationSetting;


namespace ASMS2.UI
{
    /// <summary>
    ///     Interaction logic for LayoutGroupProduct.xaml
    /// </summary>
    public partial class LayoutGroupProduct : UserControl
    {
        /// <summary>
        /// Control-wide workspace. ReloadParentGrid stores the group's products in its Products,
        /// LoadDetails copies that list into each grid's own workspace, and the new-product handler
        /// fills its SelectedData. Nothing in this class assigns it, so it must be set from outside
        /// before a group is selected.
        /// </summary>
        internal WorkSpace WorkSpace;
        /// <summary>
        /// Holds currentProductGroup, which the selector writes and ReloadParentGrid reads; it is
        /// also handed to the diagram and to every details panel.
        /// </summary>
        internal LayoutGroupProductGroupManager LayoutManager;
        /// <summary>
        /// List-based group selector, shown in ProductGroupSelectorContainer whenever the diagram
        /// is switched off for the user.
        /// </summary>
        public Controls.ProductGroupSelector simpleselector;
        /// <summary>
        /// Set by the hidden/collapsed dock events and cleared by restore/expand/activate; while
        /// true, row focus skips LoadChildren so a hidden panel is not filled.
        /// </summary>
        private bool ChildrenHidden;
        /// <summary>
        /// Same role as ChildrenHidden for the editor panel: while true, row focus skips
        /// LoadDetails.
        /// </summary>
        private bool DetailsHidden;
        /// <summary>
        /// Details editors cached by product type id (the TypeId of the selected row), so moving
        /// between products of one type reuses the same control. CreateRightPanel empties it when
        /// the schema version changes.
        /// </summary>
        private ConcurrentDictionary<int, Controls.RightPanelDetailsControl> m_editors = new ConcurrentDictionary<int, Controls.RightPanelDetailsControl>();
        /// <summary>
        /// Static, so it is shared by every instance. While false, the Loaded handler reloads the
        /// group list, drops the cached diagram and selects the first group; Loaded sets it to true
        /// at the end.
        /// </summary>
        public static bool productGroupUpToDate;
        /// <summary>
        /// Reset to false whenever a grid reports a new item. While false, LoadDetails clears the
        /// editor and shows the no-selection footer when it cannot resolve a row; while true, the
        /// editor is left alone.
        /// </summary>
        private bool NewProduct;
        /// <summary>
        /// Last DbSchema.schemaVersion seen by CreateRightPanel. It starts at 0, so the first call
        /// with a non-zero schema version resets the (still empty) editor cache.
        /// </summary>
        private int DatabaseVersion;
        /// <summary>
        /// Cached diagram selector. CreateProductsDiagram reuses it until it is null or reports
        /// IsObsolete.
        /// </summary>
        private PanelProductGroupsDiagram diagram;

        /// <summary>
        /// Wires the selector and the dock manager events, sets localized captions and hides the
        /// child panel at start. It also handles tab switches so the same product stays focused
        /// when the user changes type tab.
        /// </summary>
        public LayoutGroupProduct()
        {
            try
            {
                // Must run first: every named element used below (PanelMaster,
                // DockManagerLayoutGroupProducts, DetailsGrid and so on) is created by it.
                InitializeComponent();

                simpleselector = new Controls.ProductGroupSelector(false);
                simpleselector.SelectionChanged += SimpleProdGroupSelector_SelectionChanged;
                simpleselector.BackPressed += SimpleProdGroupSelector_BackPressed;
                simpleselector.Margin = new Thickness(10);
                DockManagerLayoutGroupProducts.DockItemExpanded += DockMgr_DockItemExpanded;
                DockManagerLayoutGroupProducts.DockItemRestoring += DockMgr_DockItemRestoring;
                DockManagerLayoutGroupProducts.DockItemActivating += DockMgr_DockItemActivating;
                DockManagerLayoutGroupProducts.DockItemCollapsed += DockMgr_DockItemCollapsed;
                DockManagerLayoutGroupProducts.DockItemHidden += DockMgr_DockItemHidden;

                PanelMaster.Caption = Languages.GetLocalizedString("products");
                PanelChildren.Caption = Languages.GetLocalizedString("items") + " / " + Languages.GetLocalizedString("reservations");
                ProductGroupSelectorContainer.Caption = Languages.GetLocalizedString("productGroupSelector");
                PanelChildren.MinHeight = 200;
                // The items/reservations panel starts docked at the bottom but hidden. The
                // expanded and activating handlers bring it back with Restore and then load it.
                DockManagerLayoutGroupProducts.DockController.Hide(PanelChildren, Dock.Bottom);
                // Hides the tab header when only one type tab exists, as happens when all of a
                // group's products share one type.
                PanelParentGrid.ShowTabForSinglePage = false;
                // On a tab switch, keeps the editor and the new grid in step. If the editor
                // currently shows a product, that product's Id is looked up in the new grid and
                // focused, and LoadDetails runs only if no row became current. Otherwise the grid
                // is focused on whatever FindRowByValue returns for Id -1, and LoadDetails then
                // either picks the single selected row or clears the editor.
                PanelParentGrid.SelectedItemChanged += async (s, e) =>
                {
                    var item = e.Item as DocumentPanel;
                    GridContainerControl cont = null;
                    if (item != null)
                    {
                        cont = item.Content as GridContainerControl;
                    }

                    // Only the first child of DetailsGrid is inspected. An editor placed by
                    // AddDialogToRightSide is not a RightPanelDetailsControl, so it leads to the
                    // else branch.
                    var rpanel = DetailsGrid.Children.Cast<FrameworkElement>().FirstOrDefault() as Controls.RightPanelDetailsControl;
                    if (rpanel != null)
                    {
                        // GetIntOrZero yields 0 when the editor's selected data has no Id.
                        var id = rpanel.WorkSpace.SelectedData.GetIntOrZero("Id");

                        if (cont != null && cont.Grid != null)
                        {
                            cont.Grid.View.FocusedRowHandle = cont.Grid.FindRowByValue("Id", id);
                            // A null CurrentItem means the Id was not found in this tab, so
                            // LoadDetails falls back to the grid's selection or clears the editor.
                            if (cont.Grid.CurrentItem == null)
                            {
                                await LoadDetails(cont.Grid);
                            }

                        }
                    }
                    else
                    {
                        if (cont != null && cont.Grid != null)
                        {
                            cont.Grid.View.FocusedRowHandle = cont.Grid.FindRowByValue("Id", -1);
                            await LoadDetails(cont.Grid);
                        }
                    }
                };

                // The Loaded handler runs on every load of the control, not only the first, which
                // is why it checks productGroupUpToDate.
                this.Loaded += LayoutGroupProduct_Loaded;

                Sydevan.UI.UIConfigurationOptions.InitializeLayoutManager(DockManagerLayoutGroupProducts);
            }
            catch (Exception e)
            {
                // Construction errors are reported through ApplicationManager instead of being
                // thrown, so the control can exist with only part of its events wired.
                ApplicationManager.ManageException(e);
            }
        }

        /// <summary>
        /// Picks the group selector on each load. When group data is stale it refreshes the list
        /// from the cache and forces a new diagram and a first-group selection.
        /// </summary>
        private void LayoutGroupProduct_Loaded(object sender, RoutedEventArgs e)
        {
            if (!productGroupUpToDate)
            {
                // Clearing the field makes CreateProductsDiagram build a fresh diagram instead of
                // reusing the cached one.
                diagram = null;
                simpleselector.ProductGroups = CacheFactory.Get<ProductGroupTable>().ToList();
            }

            // Detaching and reattaching the same content tree makes WPF rebuild the visual tree
            // under this control.
            var content = this.Content;
            this.Content = null;
            this.Content = content;
            // The per-user PGDiagramVisible setting decides between the diagram and the simple
            // selector.
            if (IsDiagramActiveForUser())
            {
                CreateProductsDiagram();
            }
            else
            {
                ProductGroupSelectorContainer.Content = simpleselector;


                if (!productGroupUpToDate)
                {
                    // Setting the id raises SelectionChanged, which loads the product grids. This
                    // requires the ProductGroupTable cache to hold at least one group.
                    simpleselector.SelectedProductGroupId = CacheFactory.Get<ProductGroupTable>().FirstOrDefault().Id;
                }
            }

            // Later loads keep the current selection and the cached diagram until something resets
            // this flag.
            productGroupUpToDate = true;
        }

        /// <summary>
        /// Looks up the current user's PGDiagramVisible row in the thread's database context. Only
        /// the exact string "True" turns the diagram on: a stored "true" or "yes" returns false,
        /// because == on strings is an ordinal, case-sensitive comparison.
        /// </summary>
        private bool IsDiagramActiveForUser()
        {
            var userProductGroupPrefOption = Asms2DbContext.GetThreadContext().Set<ConfigurationSetting>().FirstOrDefault(x => x.UserId == ApplicationManager.UserName && x.SettingName == "PGDiagramVisible");
            if (userProductGroupPrefOption != null)
                return userProductGroupPrefOption.Settings == "True" ? true : false;
            // With no row stored for the user, the diagram is shown.
            return true; // default
        }

        /// <summary>
        /// Restoring only clears the hidden flags. The panel's content is reloaded on the next row
        /// focus, or by the activating handler.
        /// </summary>
        private void DockMgr_DockItemRestoring(object sender, ItemCancelEventArgs e)
        {
            try
            {
                if (e.Item == PanelDetails)
                {
                    DetailsHidden = false;
                }

                if (e.Item == PanelChildren)
                {
                    ChildrenHidden = false;
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Unlike Restoring, expanding the child panel reloads it at once for the current row of
        /// the selected tab. An expansion reported for the container that holds PanelChildren
        /// counts as well.
        /// </summary>
        private void DockMgr_DockItemExpanded(object sender, DockItemExpandedEventArgs e)
        {
            try
            {
                if (e.Item == PanelDetails)
                {
                    DetailsHidden = false;
                }

                if (e.Item == PanelChildren || e.Item == PanelChildren.Parent)
                {
                    // Reload only when the panel was actually hidden, so expanding an already
                    // shown panel does not rebuild its grids.
                    if (ChildrenHidden)
                    {
                        // Restore has to come before LoadChildren so the rebuilt grids land in a
                        // visible panel.
                        DockManagerLayoutGroupProducts.DockController.Restore(PanelChildren);
                        ChildrenHidden = false;
                        if (PanelParentGrid.SelectedItem != null)
                        {
                            // Every tab added by ReloadParentGrid is a DocumentPanel holding a
                            // GridContainerControl, which this cast relies on.
                            var dp = (DocumentPanel)PanelParentGrid.SelectedItem;
                            var cont = dp.Content as GridContainerControl;
                            if (cont.Grid.CurrentItem != null)
                            {
                                LoadChildren(cont.Grid.CurrentItem as BindingRow);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Marks a panel hidden so Products_SelectedItemChanged stops loading into it.
        /// DockItemCollapsed below applies the same rule.
        /// </summary>
        private void DockMgr_DockItemHidden(object sender, ItemEventArgs e)
        {
            try
            {
                if (e.Item == PanelDetails)
                {
                    DetailsHidden = true;
                }

                if (e.Item == PanelChildren)
                {
                    ChildrenHidden = true;
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// A collapsed panel is treated like a hidden one; expanding or activating it clears the
        /// flag again.
        /// </summary>
        private void DockMgr_DockItemCollapsed(object sender, DockItemCollapsedEventArgs e)
        {
            try
            {
                if (e.Item == PanelDetails)
                {
                    DetailsHidden = true;
                }

                if (e.Item == PanelChildren)
                {
                    ChildrenHidden = true;
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        ///     Opens the edit dialog of the focused product on F2
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // The && short-circuits, so the selected tab is cast only when F2 was pressed. The
            // pattern also requires the tab content to be a GridContainerControl.
            if (e.Key == Key.F2 &&
                ((DocumentPanel) PanelParentGrid.SelectedItem).Content is GridContainerControl gcc)
            {
                var cont = ((DocumentPanel) PanelParentGrid.SelectedItem).Content as GridContainerControl;
                if (cont.Grid != null && cont.Grid.CurrentItem != null)
                {
                    // The Id is read from the focused row; a non-int value makes the as-cast yield
                    // null and nothing happens.
                    var productId = cont.Grid.GetFocusedRowCellValue("Id") as int?;
                    if (productId.HasValue)
                    {
                        // The entity is loaded from the thread's database context, not taken from
                        // the grid row. The dialog therefore edits the stored product, and First
                        // requires that it exists.
                        var product = Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Product>().First(x => x.Id == productId);
                        product.RulesEnabled = true;
                        // On confirm, the product is saved, then RefreshData rebuilds every tab
                        // and reselects the edited product by its Id.
                        Dialog.ShowDialog("Edit product", product,
                            x =>
                            {
                                x.Save();
                                RefreshData(x.Id);
                                return "OK";
                            });
                    }
                }
            }

            // The base call runs for every key, F2 included, so other key handlers still see the
            // event.
            base.OnKeyUp(e);
        }

        /// <summary>
        ///     Add a dialog window to the right grid
        /// </summary>
        /// <param name="e"></param>
        public void AddDialogToRightSide(Sydevan.UI.ObjectEdit e)
        {
            // Row 0 takes all remaining height for the editor and row 1 sizes to the status bar,
            // so any earlier layout of DetailsGrid is replaced.
            DetailsGrid.RowDefinitions.Clear();
            DetailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
            DetailsGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

            DetailsGrid.Children.Clear();
            var statusBar = new StatusBarControl {Height = 50};
            // The editor stays in the default row 0; only the status bar is moved to row 1.
            DetailsGrid.Children.Add(e);
            DetailsGrid.Children.Add(statusBar);
            Grid.SetRow(statusBar, 1);
            statusBar.BarItemHorizontalIndent = 10;
            var showbutton = new BarButtonItem
            {
                Glyph = DXImageHelper.GetImageSource("Apply", DevExpress.Utils.Design.ImageSize.Size32x32),
                Content = Languages.GetLocalizedString("applyButton"),
                Alignment = BarItemAlignment.Right,
                BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph
            };

            // The apply action expects the editor's DataContext to be a Sydevan.Asms2.Product. It
            // saves it, removes the editor and rebuilds the grids with the saved product selected.
            showbutton.ItemClick += (s, f) =>
            {
                var ed = e.DataContext as Sydevan.Asms2.Product;
                ed.Save();
                // The editor is removed before RefreshData, so the grids are rebuilt with an empty
                // details area and the saved product selected.
                DetailsGrid.Children.Clear();
                RefreshData(ed.Id);
                ApplicationManager.MainWindow.ShowSuccess("OK");
            };

            statusBar.Items.Add(showbutton);
        }

        /// <summary>
        /// async void handler for dock activation. The details branch reloads only when DetailsGrid
        /// holds some other control, such as an AddDialogToRightSide editor; an empty DetailsGrid
        /// fails the Count check and is left alone.
        /// </summary>
        private async void DockMgr_DockItemActivating(object sender, ItemCancelEventArgs e)
        {
            try
            {
                if (e.Item == PanelDetails)
                {
                    DetailsHidden = false;
                    if (PanelParentGrid.SelectedItem != null &&
                        DetailsGrid.Children.Count > 0 && !(DetailsGrid.Children[0] is Controls.RightPanelDetailsControl))
                    {
                        var dp = (DocumentPanel)PanelParentGrid.SelectedItem;
                        var cont = dp.Content as GridContainerControl;
                        if (cont.Grid.CurrentItem != null)
                        {
                            await LoadDetails(cont.Grid);
                        }
                    }
                }

                // The child panel follows the same rule as in DockMgr_DockItemExpanded: restore
                // and reload only if it was marked hidden.
                if (e.Item == PanelChildren)
                {
                    if (ChildrenHidden)
                    {
                        DockManagerLayoutGroupProducts.DockController.Restore(PanelChildren);
                        ChildrenHidden = false;
                        if (PanelParentGrid.SelectedItem != null)
                        {
                            var dp = (DocumentPanel)PanelParentGrid.SelectedItem;
                            var cont = dp.Content as GridContainerControl;
                            if (cont.Grid.CurrentItem != null)
                            {
                                LoadChildren(cont.Grid.CurrentItem as BindingRow);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Each busy toggle checks for null because named XAML elements are null until
        /// InitializeComponent has filled them.
        /// </summary>
        internal void EnterLoadingParentGrid()
        {
            if (LoadingMainGrid != null)
            {
                LoadingMainGrid.IsBusy = true;
            }
        }

        internal void ExitLoadingParentGrid()
        {
            if (LoadingMainGrid != null)
            {
                LoadingMainGrid.IsBusy = false;
            }
        }

        internal void EnterLoadingDetailsGrid()
        {
            if (LoadingDetailsGrid != null)
            {
                LoadingDetailsGrid.IsBusy = true;
            }
        }

        internal void ExitLoadingDetailsGrid()
        {
            if (LoadingDetailsGrid != null)
            {
                LoadingDetailsGrid.IsBusy = false;
            }
        }

        internal void EnterLoadingRightPanel()
        {
        }

        internal void ExitLoadingRightPanel()
        {
        }

        /// <summary>
        /// Switches the product grids to the group picked in the simple selector. The dirty check
        /// runs before anything changes.
        /// </summary>
        private void SimpleProdGroupSelector_SelectionChanged(object sender,
            RoutedPropertyChangedEventArgs<ProductGroupTable> e)
        {
            try
            {
                if (simpleselector.SelectedProductGroup != null)
                {
                    //Checks if there is a dirty row
                    if (!this.CanContinueIfDirty())
                    {
                        return;
                    }

                    // Must be set before ReloadParentGrid, which reads the group's label, filters
                    // and parent chain from this field.
                    LayoutManager.currentProductGroup = simpleselector.SelectedProductGroup;

                    LblDescription.Content = simpleselector.SelectedProductGroup.Label;
                    PanelMaster.Caption = Languages.GetLocalizedString("productsInGroup") + " : " +
                                          simpleselector.SelectedProductGroup.Label;
                    // The inner catch lets ExitLoadingParentGrid run even when the reload throws,
                    // so the busy indicator is always cleared.
                    EnterLoadingParentGrid();
                    try
                    {
                        ReloadParentGrid();
                    }
                    catch (Exception ex)
                    {
                        ApplicationManager.MainWindow.ManageException(ex);

                    }

                    ExitLoadingParentGrid();
                }
                else
                {
                    // A null selection only changes the caption; the grids keep their previous
                    // group.
                    PanelMaster.Caption = Languages.GetLocalizedString("productsInAllGroups");
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Rebuilds all type tabs from the server, then selects the row whose Id equals
        /// selectedProductId in each visible tab. Callers pass the saved product's Id, or the Id of
        /// the row after a deleted one.
        /// </summary>
        internal void RefreshData(int selectedProductId = 0)
        {
            try
            {
                ReloadParentGrid();
                // ReloadParentGrid has just replaced every tab, so these grids are the new ones.
                foreach (BaseLayoutItem item in PanelParentGrid.Items)
                {
                    if (((DocumentPanel) item).Content is GridContainerControl parent && parent.IsVisible) // Only refresh those that are visible
                    {
                        var grid = parent.Grid;
                        if (grid != null)
                        {
                            var iRow = grid.FindRowByValue("Id", selectedProductId);
                            var row = grid.GetRow(iRow) as BindingRow;
                            var rows = new List<BindingRow>();
                            rows.Add(row);
                            // Selection goes through SelectedItems, which accepts a list; the list
                            // holds just the single looked-up row.
                            grid.SelectedItems = rows;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ApplicationManager.MainWindow.ManageException(e);
            }
        }

        /// <summary>
        /// Static handler attached by CreateDocPanel_Products to every product grid. Because it is
        /// static, it finds the owning LayoutGroupProduct by walking up the visual parents of the
        /// grid.
        /// </summary>
        private static void Products_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var p = (sender as FrameworkElement).FindElementByTypeInParents<LayoutGroupProduct>(null);
                var grid = sender as GridControl;

                // Only the Delete key acts. The parent lookup above runs for every key press.
                if (grid != null && e.Key == Key.Delete)
                {
                    var cur = grid.GetFocusedRow() as BindingRow;
                    if (cur == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning("Please select a record!");
                    }
                    else
                    {
                        // DeleteProduct asks for confirmation before anything is removed.
                        p.DeleteProduct(new Product(cur));
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Deletes one product after confirmation, then rebuilds the grids with the row below the
        /// deleted one selected. Exceptions are routed to ApplicationManager.
        /// </summary>
        public void DeleteProduct(Product prod)
        {
            try
            {
                var caption = prod.Name;
                if (String.IsNullOrWhiteSpace(caption))
                {
                    // Fallback caption for unnamed products: type "Chair" with Id 42 gives
                    // "Chair(42)".
                    caption = prod.ProductTypeName + "(" + prod.Id.ToString() + ")";
                }

                var nextRowId = 0;
                // Records the Id of the row that follows the product in the visible tabs. When the
                // product is the last row, nextRowId stays 0; when several tabs are visible, the
                // last one checked wins.
                foreach (BaseLayoutItem item in PanelParentGrid.Items)
                {
                    if (((DocumentPanel) item).Content is GridContainerControl parent && parent.IsVisible)
                    {
                        var grid = parent.Grid;
                        if (grid != null)
                        {
                            var iRow = grid.FindRowByValue("Id", prod.Id);
                            if (grid.GetRow(iRow + 1) is BindingRow nextRow)
                            {
                                // Assumes the Id column is stored as int; the unboxing cast throws
                                // otherwise.
                                nextRowId = (int) nextRow["Id"];
                            }
                        }
                    }
                }


                int rowsAffected = 0;
                var result = DXMessageBox.Show(ApplicationManager.MainWindow,
                    Languages.GetLocalizedString("deleteProductConfirmation") + " : " + "'" + caption + "'",
                    Languages.GetLocalizedString("confirmation"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // The assignment keeps the server's affected-row count for both the success
                    // and the failure message. Any count above 0 counts as success.
                    if ((rowsAffected = ClientServiceManager.DeleteProduct(prod.Id)) > 0)
                    {
                        var name = prod.Name;
                        RefreshData(nextRowId);
                        ApplicationManager.MainWindow.ShowSuccess(
                            Languages.GetLocalizedString("deleteProductSuccess") + " : " + "'" + caption + "' \r\n(" + Languages.GetLocalizedString("rowsAffected") + " : " + rowsAffected.ToString() + ")");
                        return;
                    }
                }

                // Reached only when the user said Yes and the server reported 0 rows. The grid is
                // reloaded before the error is shown. Answering No ends here with nothing shown.
                if (result == MessageBoxResult.Yes)
                {
                    ReloadParentGrid();
                    ApplicationManager.MainWindow.ShowError(
                        Languages.GetLocalizedString("deleteProductFail") +
                        " : '" + caption + "'" + 
                        "\r\n(" + Languages.GetLocalizedString("rowsAffected") + " : " + rowsAffected.ToString() + ")");
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Runs when a product grid's selection moves. After a short wait it loads the editor and
        /// the child grids for the focused product, honouring the hidden flags.
        /// </summary>
        private async void Products_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            if (e.NewItem != null)
            {
                NewProduct = false;
            }

            // Marks the event handled before the await, while the handler still runs
            // synchronously.
            e.Handled = true;
            var ctrGrid = sender as GridControl;
            var item = e.NewItem;

            // Debounce: after 50 ms, a call whose item is no longer the grid's CurrentItem quits,
            // so quick arrow-key moves load only the last row.
            await Task.Delay(50);
            if (item != ctrGrid.CurrentItem)
            {
                Console.WriteLine("CurrentItem was postponed");
                return;
            }

            // The grid's DataContext is the per-grid workspace set in CreateDocPanel_Products; a
            // grid without one is ignored.
            var wsp = ctrGrid?.DataContext as WorkSpace;

            var tableview = ctrGrid.View as TableView;
            if (wsp == null)
            {
                return;
            }

            foreach (var en in (BindingList) ctrGrid.ItemsSource)
            {
                var x = en.IsDirty;
            }

            var currentRow =
                ctrGrid.CurrentItem as
                    BindingRow;

            var productId = ctrGrid.GetFocusedRowCellValue("Id") as int?;
            if (productId.HasValue)
            {
                // Loading continues only if the focused Id exists in the database; the entity
                // itself is not used further here.
                var prod = Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Product>().FirstOrDefault(x => x.Id == productId);
                if (prod != null)
                {
                    // The Exit calls below come after the catch, so the busy indicator clears on
                    // success and on error alike.
                    EnterLoadingDetailsGrid();
                    EnterLoadingRightPanel();
                    try
                    {
                        if (!DetailsHidden)
                        {
                            await LoadDetails(ctrGrid);
                        }

                        if (!ChildrenHidden)
                        {
                            LoadChildren(currentRow);
                        }
                        

                    }
                    catch (Exception ex)
                    {
                        ApplicationManager.ManageException(ex);
                    }

                    ExitLoadingDetailsGrid();
                    ExitLoadingRightPanel();
                }
            }
        }

        /// <summary>
        /// Puts the grid's current row into the grid's own workspace and shows the type's editor.
        /// The editor is (re)placed only when no row was shown before or the TypeId differs from
        /// the previous row's.
        /// </summary>
        private async Task LoadDetails(GridControl grid)
        {
            // Another 50 ms wait lets the grid settle its CurrentItem before it is read.
            await Task.Delay(50);

            var parent = grid.FindElementByTypeInParents<GridContainerControl>(null);

            if (grid.CurrentItem == null)
            {
                // With exactly one selected row, that row becomes current. With zero or several,
                // nothing is loaded.
                if (grid.SelectedItems.Count == 1)
                {
                    grid.CurrentItem = grid.SelectedItems[0];
                }
                else
                {
                    // When not creating a new product, the editor is cleared and the second footer
                    // line reports that nothing is selected.
                    if (this.NewProduct == false)
                    {
                        parent?.SetFooterMessage(Languages.GetLocalizedString("noSelection"), 1);
                        DetailsGrid.Children.Clear();
                    }

                    return;
                }
            }

            // wsp is the grid's own workspace, separate from this control's WorkSpace;
            // previousWorkSpace holds the row it showed before this call.
            var wsp = grid.DataContext as WorkSpace;
            var row = grid.CurrentItem as BindingRow;
            var previousWorkSpace = wsp.SelectedData;
            wsp.SelectedData = row;
            var product = new Product(row);
            // Without a property set for the product's type, the row is stored in the workspace
            // but no captions or editor are updated.
            var md = PropertySets.Get(product.ProductTypeId);
            if (md != null)
            {
                wsp.MetaDataDetail = md.MergedWithBase;
                // The grid workspace receives the full product list of the group, not only the
                // rows of its own tab.
                wsp.Products = this.WorkSpace.Products;
                if (row.ContainsKey("ProductName"))
                {
                    LblDescription.Content = row.GetString("ProductName");
                }
                else
                {
                    LblDescription.Content = "";
                }

                if (row.ContainsKey("ProductTypeName"))
                {
                    PanelDetails.Caption = Languages.GetLocalizedString("editing") + " " + row["ProductTypeName"].ToString();
                }
                else
                {
                    PanelDetails.Caption = "";
                }
                    
                using (var sc = new MonitoringScope(product.ProductTypeId.ToString()))
                {
                    if (previousWorkSpace == null ||
                        wsp.SelectedData["TypeId"] !=
                        previousWorkSpace[
                            "TypeId"]) // changed product type. If type hasn't changed don't do anything
                    {
                        // CreateRightPanel returns the cached editor for this TypeId, or builds
                        // one, and puts it into DetailsGrid.
                        Controls.RightPanelDetailsControl rightPanel = CreateRightPanel(wsp);

                        if (rightPanel == null)
                        {
                            // The exception propagates to the caller; Products_SelectedItemChanged
                            // catches it, while the tab-switch handler does not.
                            throw new ArgumentNullException(Languages.GetLocalizedString("errorDetailsPanel"));
                        }
                        else
                        {
                            // Tells the editor which grid its data came from.
                            rightPanel.ParentGrid = grid;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the editor for the workspace's TypeId, creating and caching it on first use, and
        /// makes it the content of DetailsGrid. Two products of type 7 give one editor: the first
        /// call builds it, the second reuses it with the new WorkSpace.
        /// </summary>
        private Controls.RightPanelDetailsControl CreateRightPanel(WorkSpace workSpace)
        {
            // A schema version change drops every cached editor, so editors built for the old
            // schema are not reused.
            if (DbSchema.schemaVersion != this.DatabaseVersion)
            {
                DatabaseVersion = DbSchema.schemaVersion;
                m_editors.Clear();
            }

            // The key is TypeId, or 0 when the row has none. The factory runs only when no editor
            // is cached for that key.
            var ctrldet = m_editors.GetOrAdd(workSpace.SelectedData.GetIntOrZero("TypeId"), (typeId) =>
            {
                return Controls.RightPanelDetailsControl.CreateDetailsPanel(workSpace, LayoutManager, true, false, false);
            });
            
            // The cached editor is rebound to the current workspace each time, because it may have
            // been built for another product.
            ctrldet.WorkSpace = workSpace;
            
            DetailsGrid.ClearAndAdd(ctrldet);

            return ctrldet;
        }

        /// <summary>
        /// Fills the bottom panel with an items grid and a reservations grid for the focused
        /// product, or refreshes the existing ones. A null row only clears the panel. Each path
        /// ends with ExitLoadingDetailsGrid.
        /// </summary>
        private void LoadChildren(BindingRow selectedItem)
        {
            if (selectedItem == null)
            {
                PanelChildGrid.Children.Clear();
            }
            else
            {
                var prod = new Product(selectedItem);
                LblDescription.Content = prod.Name;

                EnterLoadingDetailsGrid();

                try
                {
                    var refreshGrids = false;

                    // Child grids are built only when MetadataItemLocationType is set; otherwise
                    // the method ends with only the busy toggle.
                    if (ClientServiceManager.MetadataItemLocationType != null)
                    {
                        if (PanelChildGrid.Children.Count > 0)
                        {
                            // An existing MultiGridControl is reused: RefreshAll re-runs its
                            // queries, which read the focused product through
                            // GetSelectedProductId, so one control serves every product.
                            if (PanelChildGrid.Children.OfType<MultiGridControl>().FirstOrDefault() is MultiGridControl
                                multigrid)
                            {
                                multigrid.RefreshAll();
                                ExitLoadingDetailsGrid();
                                return;
                            }
                            else
                            {
                                // Otherwise the first GridContainerControl child is checked, and
                                // refreshGrids set to true leaves the panel as it is.
                                var parent = PanelChildGrid.Children
                                    .Cast<GridContainerControl>()
                                    .FirstOrDefault();
                                if (parent != null)
                                {
                                    var wsp = parent.DataContext as WorkSpace;
                                    if (wsp != null && wsp.ProductType.Id == prod.Id)
                                    {
                                        refreshGrids = true;
                                    }
                                }
                            }
                        }

                        // Replaces the panel content with a new MultiGridControl. Each grid's
                        // query returns null when no product Id is focused.
                        if (!refreshGrids)
                        {
                            PanelChildGrid.Children.Clear();

                            var mg = new MultiGridControl();
                            // Item locations of the product. For a positive id every row counts,
                            // zero quantities included; for id 0 or below only rows with Quantity
                            // above 0.0 are returned.
                            mg.AddGrid(Languages.GetLocalizedString("items"),
                                () => GetSelectedProductId() is int id
                                    ? ItemLocationView2.CreateQuery().Where(x => x.ProductId == id && (id > 0 || x.Quantity > 0.0)).ToList()
                                    : null,
                                "GridProduct_ItemLocations");

                            // Open reservations only: Quantity 10 with UsedQuantity 10 is left
                            // out, while Quantity 10 with UsedQuantity 4 is shown.
                            mg.AddGrid(Languages.GetLocalizedString("reservations"),
                                () => GetSelectedProductId() is int id
                                    ? ReservationView.CreateQuery()
                                        .Where(x => x.ProductId == id && x.Quantity - x.UsedQuantity > 0).ToList()
                                    : null,
                                "GridProduct_Reservations");

                            // The refresh button re-runs both queries and reports success to the
                            // user.
                            mg.AddButton(Languages.GetLocalizedString("refreshButton"), x =>
                            {
                                mg.RefreshAll();
                                return UserMessage.OK(Languages.GetLocalizedString("dataRefreshed"));
                            },
                            "Refresh");

                            PanelChildGrid.Children.Add(mg);
                            ExitLoadingDetailsGrid();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationManager.ManageException(ex);
                }
            }

            // Reached when the row was null, when MetadataItemLocationType is null, when
            // refreshGrids was set, or after an exception.
            ExitLoadingDetailsGrid();
        }

        /// <summary>
        /// Reads the focused product Id of the selected tab on the UI thread. Dispatcher.Invoke
        /// marshals the call when the grid queries run on another thread, and runs it directly when
        /// already on the UI thread.
        /// </summary>
        private int? GetSelectedProductId()
        {
            return Dispatcher.Invoke(() =>
            {
                // Yields null when the tab holds no GridContainerControl or the focused Id is not
                // an int; the queries in LoadChildren then return null.
                if (((DocumentPanel) PanelParentGrid.SelectedItem).Content is GridContainerControl cont)
                {
                    return cont.Grid.GetFocusedRowCellValue("Id") as int?;
                }

                return null;
            });
        }

        private void ShowReservations(object sender, ItemClickEventArgs e)
        {
        }

        /// <summary>
        ///     CanContinueIfDirty
        ///     Verify if its ok to dump the current transaction regarding
        ///     the dirty value.
        /// </summary>
        /// <returns>
        ///     true if its ok to continue i.e there is nothing dirty
        ///     else if there is something dirty , ask the user if its ok to
        ///     continue.
        /// </returns>
        internal bool CanContinueIfDirty()
        {
            // The question is asked only when IsDirty reports changes. Any answer other than No
            // lets the caller go on.
            if (this.IsDirty())
            {
                MessageBoxResult result = DXMessageBox.Show(Languages.GetLocalizedString("continueWithoutSave"),
                    Languages.GetLocalizedString("attention"),
                    MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                    return false;
            }

            return true;
        }

        /// <summary>
        ///     get the dirty state of the current object.
        /// </summary>
        /// <returns></returns>
        internal bool IsDirty()
        {
            // Without a workspace there is nothing to check, so the state counts as clean.
            if (this.WorkSpace == null)
            {
                return false;
            }

            var data = this.WorkSpace.SelectedData;

            return false;
        }

        /// <summary>
        /// Shows the group diagram in the selector area, building it only when none is cached or
        /// the cached one is obsolete.
        /// </summary>
        internal void CreateProductsDiagram()
        {
            try
            {
                // The Loaded handler nulls diagram when group data is stale, which forces the
                // rebuild here.
                if (diagram == null || diagram.IsObsolete)
                {
                    diagram = new PanelProductGroupsDiagram(LayoutManager);
                    ProductGroupSelectorContainer.Content = diagram;
                }
                else
                {
                    ProductGroupSelectorContainer.Content = diagram;
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Rebuilds every type tab for LayoutManager.currentProductGroup, which must not be null.
        /// It fetches the group's products, keeps only those that also match each ancestor group's
        /// filter, then adds one tab per product type.
        /// </summary>
        internal void ReloadParentGrid()
        {
            var productGroupLabel = LayoutManager.currentProductGroup.Label;
            using (var sc = new MonitoringScope(Languages.GetLocalizedString("loadingProdGroup") + " " + productGroupLabel))
            {
                // Every tab is removed first, so the product grids are always built from fresh
                // data.
                PanelParentGrid.Items.Clear();
                // Clean the property bag root
                var group = PanelProducs.Items[0] as LayoutGroup;
                // Trims the property bag root group down to its first item.
                while (group.Items.Count > 1)
                {
                    group.Items.RemoveAt(group.Items.Count - 1);
                }

                this.WorkSpace.Products =
                    ClientServiceManager.GetProductsByFilter(LayoutManager.currentProductGroup.SqlWhere,
                        LayoutManager.currentProductGroup.Criteria);

                // Walks up the parent chain while the id is above 1. Example: group 5 with parent
                // 3 whose parent is 1 gives products from 5's filter intersected with 3's, and the
                // walk stops at 1.
                var pgId = LayoutManager.currentProductGroup.ParentId;

                while (pgId > 1)
                {
                    var parentGroup = CacheFactory.Get<ProductGroupTable>().FirstOrDefault(x => x.Id == pgId);
                    // The ancestor's Criteria string is parsed into a CriteriaOperator and turned
                    // into an MS SQL WHERE clause, then only the returned Ids are kept for
                    // matching.
                    var list = ClientServiceManager.GetProductsByFilter(
                            DevExpress.Data.Filtering.CriteriaToWhereClauseHelper.GetMsSqlWhere(
                                CriteriaOperator.Parse(parentGroup.Criteria)),
                            parentGroup.Criteria)
                        .Select(x => (int) x.InitialDictionary["Id"]).ToList();

                    // Builds the narrowed list: each row is added, then removed again if its Id is
                    // not among the ancestor's products.
                    var bl = new BindingList();
                    foreach (var bindingRow in this.WorkSpace.Products)
                    {
                        var id = (int) bindingRow.InitialDictionary["Id"];
                        bl.Add(bindingRow);
                        if (!list.Contains(id))
                        {
                            bl.Remove(bindingRow);
                        }
                    }

                    this.WorkSpace.Products = bl;

                    pgId = parentGroup.ParentId;
                }

                // A null product list is logged as 0 products.
                var count = this.WorkSpace.Products == null ? 0 : this.WorkSpace.Products.Count;
                sc.Debug("Retrieved " + count.ToString() + " products for product group " + productGroupLabel);
                this.WorkSpace.ProductType = WorkSpace.MetadataProductTypes.Data;
                if (WorkSpace.MetadataProductTypes.Find(p => p.Data.Id == this.WorkSpace.ProductType.Id) != null)
                {
                    var types = new List<int>();
                    // The type list always starts with the root type, followed by each distinct
                    // TypeId of the products in first-seen order.
                    types.Add(PropertySetTable.ProductTypeRootId()); // This is the ProductType root
                    foreach (BindingRow prod in this.WorkSpace.Products)
                    {
                        if (!types.Contains(prod.GetInt("TypeId")))
                        {
                            types.Add(prod.GetInt("TypeId"));
                        }
                    }

                    if (types != null)
                    {
                        // Exactly two entries means all products share one type, so the root is
                        // dropped and a single tab remains: [root, 12] becomes [12], while [root,
                        // 12, 14] keeps three tabs. An empty group leaves only the root.
                        if (types.Count == 2)
                        {
                            types.RemoveAt(0);
                        }

                        foreach (var productType in types)
                        {
                           
                            var panelProducts = new DocumentPanel();
                            panelProducts.AllowActivate = true;
                            panelProducts.AllowClose = false;
                            panelProducts.AllowFloat = false;
                            
                            GridContainerControl cont = null;
                            // The first tab built uses CreateDocPanel_Products directly, with
                            // multi-select and no editing column, plus a create-product action.
                            // Later tabs go through CreateProductsGrid.
                            if (PanelParentGrid.GetChildrenCount() == 0)
                            {
                                cont = CreateDocPanel_Products(this.WorkSpace, productType, false, sc,
                                    selectMultiple: true);

                                if (cont != null)
                                {
                                    var propertySets = CacheFactory.Get<PropertySetTable>().Where(x => x.Type == PropertySetTable.propertySetType.Product).ToList();
                                    // With exactly two product property sets, a single create
                                    // button targets the set that has a ParentId. Otherwise a
                                    // submenu is built from the root set, the one whose ParentId
                                    // is null.
                                    if (propertySets.Count == 2)
                                    {
                                        var button = cont.AddAction(Languages.GetLocalizedString("createProduct"));
                                        button.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                                        button.Glyph =
                                            DXImageHelper.GetImageSource("Add",
                                                DevExpress.Utils.Design.ImageSize.Size32x32);

                                        button.DataContext = propertySets.First(x => x.ParentId != null);
                                        button.ItemClick += LoadEmptyPropertiesPanelHandler;
                                    }
                                    else
                                    {
                                        var bsi = cont.AddActionAsSubItem(Languages.GetLocalizedString("createProduct"));
                                        bsi.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                                        bsi.Glyph =
                                            DXImageHelper.GetImageSource("Add",
                                                DevExpress.Utils.Design.ImageSize.Size32x32);

                                        bsi.DataContext = propertySets.First(x => x.ParentId == null);

                                        // Fills the submenu recursively with every product type
                                        // under the root.
                                        AddCreateProductBarSubItems(bsi, propertySets);
                                    }
                                }
                            }
                            else
                            {
                                cont = CreateProductsGrid(productType, sc);
                            }

                            // These helpers ignore a null container, so a skipped type gets no
                            // actions.
                            AddSaveAllDirtyProducts(cont);

                            AddDeleteSelectedProducts(cont);
                            AddRefreshButton(cont);
                            // A null container means the type is missing from the metadata, or has
                            // no products and is not named "Product"; no tab is added for it.
                            if (cont != null)
                            {
                                if (types.Count == 1)
                                {
                                    PanelMaster.Caption =Languages.GetLocalizedString("productsInGroup") + " " + cont.Caption?.ToString();
                                }

                                if (cont.Grid != null)
                                {
                                    // Removing before adding keeps a single
                                    // Products_SelectedItemChanged subscription even if the same
                                    // grid passes through here again.
                                    cont.Grid.SelectedItemChanged -= Products_SelectedItemChanged;
                                    cont.Grid.SelectedItemChanged += Products_SelectedItemChanged;

                                    // Starts each rebuilt grid unfiltered; Grid_FilterChanged then
                                    // updates the footer count whenever the user filters.
                                    cont.Grid.FilterCriteria = null;
                                    cont.Grid.FilterChanged += Grid_FilterChanged;

                                }

                                panelProducts.Content = cont;
                                panelProducts.Caption = cont.Caption;
                                PanelParentGrid.Add(panelProducts);
                            }
                        }

                        // Returning here skips nothing: the remaining blocks only close the
                        // scopes.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// After a filter change, writes the grid's visible row count to its container's footer,
        /// for example "12" followed by the localized "productsFound". The sender must be an
        /// ASMS2DataGrid inside a GridContainerControl.
        /// </summary>
        private void Grid_FilterChanged(object sender, RoutedEventArgs e)
        {
            var gr = sender as ASMS2DataGrid;
            var cont = gr.FindElementByTypeInParents<GridContainerControl>(null);
            cont.SetFooterMessage(gr.VisibleRowCount.ToString() + " " + Languages.GetLocalizedString("productsFound"));
        }

        private void AddDeleteSelectedProducts(GridContainerControl parent)
        {
            if (parent != null)
            {
                var deleteAll = parent.AddAction(Languages.GetLocalizedString("deleteChosen"));
                deleteAll.Glyph =
                    DXImageHelper.GetImageSource("Delete",
                        DevExpress.Utils.Design.ImageSize.Size32x32);
        
                deleteAll.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                // Tag carries the container, so the one shared handler knows which grid's
                // selection to delete.
                deleteAll.Tag = parent;
                deleteAll.ItemClick += DeleteAllSelectedProducts;
            }
        }

        private void AddRefreshButton(GridContainerControl parent)
        {
            if (parent != null)
            {
                var refresh = parent.AddAction(Languages.GetLocalizedString("refreshButton"));
                refresh.Glyph =
                    DXImageHelper.GetImageSource("Refresh",
                        DevExpress.Utils.Design.ImageSize.Size32x32);
                
                refresh.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                refresh.Tag = parent;
                // Calls RefreshData with its default Id of 0 for the row to select.
                refresh.ItemClick += (s, e) =>
                {
                    RefreshData();
                };
            }
        }

        /// <summary>
        /// Deletes the selected products of the container stored in the button's Tag. A failed
        /// deletion shows an error naming the product, and the remaining deletions continue.
        /// </summary>
        private void DeleteAllSelectedProducts(object sender, ItemClickEventArgs e)
        {
            var cont = (sender as BarButtonItem).Tag as GridContainerControl;
            var list = cont.Grid.SelectedItems;
            // With one selected row, the Id of the row after the focused row is kept so it can be
            // selected after the refresh. With zero rows, the else loop does nothing and the grids
            // are simply refreshed.
            if (list.Count == 1)
            {
                var rowId = 0;
                var prod = list[0] as BindingRow;

                var iRow = cont.Grid.View.FocusedRowHandle;
                // The row handle is the focused one, not necessarily the selected row's; when no
                // row follows, rowId stays 0.
                if (cont.Grid.GetRow(iRow + 1) is BindingRow nextRow)
                {
                    rowId = (int) nextRow["Id"];
                }


                Product entity = new Product(prod);
                try
                {
                    ClientServiceManager.DeleteProduct(entity.Id);
                }
                catch
                {
                    ApplicationManager.MainWindow.ShowError(
                        Languages.GetLocalizedString("couldNotDeleteProductWithName") + " " +
                        entity.Name);
                }

                RefreshData(rowId);
            }
            else
            {
                foreach (var o in list)
                {
                    Product entity = new Product((BindingRow) o);
                    try
                    {
                        ClientServiceManager.DeleteProduct(entity.Id);
                    }
                    catch
                    {
                        ApplicationManager.MainWindow.ShowError(
                            Languages.GetLocalizedString("couldNotDeleteProductWithName") + " " +
                            entity.Name);
                    }
                }

                // After a multi-row deletion no particular row is reselected.
                RefreshData();
            }
        }

        private void AddSaveAllDirtyProducts(GridContainerControl parent)
        {
            if (parent != null)
            {
                var saveAll = parent.AddAction(Languages.GetLocalizedString("saveAll"));
                saveAll.Glyph =
                    DXImageHelper.GetImageSource("Save",
                        DevExpress.Utils.Design.ImageSize.Size32x32);
                
                saveAll.GlyphAlignment = Dock.Left;
                saveAll.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                // The save handler reads this.WorkSpace directly; the DataContext set here is not
                // used by it.
                saveAll.DataContext = this.WorkSpace;
                saveAll.ItemClick += SaveAllDirtyProducts;
            }
        }

        /// <summary>
        /// Saves every dirty row in this control's WorkSpace.Products, which covers all type tabs
        /// of the group. Each row gets its own success or error message.
        /// </summary>
        private void SaveAllDirtyProducts(object sender, ItemClickEventArgs e)
        {
            try
            {
                bool saved = false;
                foreach (BindingRow item in this.WorkSpace.Products)
                {
                    if (item.IsDirty)
                    {
                        var name = item.GetStringOrEmpty("Name");

                        // EndEdit runs only after a successful update, so a failed row stays
                        // dirty.
                        if (ClientServiceManager.UpdateProduct(item))
                        {
                            // An empty or blank name leaves the quoted name out of the success
                            // message.
                            ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("product") + " " + (
                                                                          String.IsNullOrWhiteSpace(name)
                                                                              ? ""
                                                                              : "'" + name + "' ") +
                                                                      Languages.GetLocalizedString("wasSaved"));
                            item.EndEdit();
                        }
                        else
                        {
                            ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorUpdateProductFail"));
                        }

                        // Set for failed rows too, so the no-save-required warning appears only
                        // when no row was dirty at all.
                        saved = true;
                    }
                }

                if (!saved)
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningNoProductSaveRequired"));
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Recursively fills a create-product menu from the property set held in bsi.DataContext.
        /// Children that have children of their own become clickable submenus; leaves become
        /// buttons. For example, root &gt; Furniture &gt; Chair yields a Furniture submenu
        /// containing a Chair button. The ParentId links must form a tree for the recursion to end.
        /// </summary>
        private void AddCreateProductBarSubItems(BarSubItem bsi, List<PropertySetTable> prodtypes)
        {
            try
            {
                var objtype = (PropertySetTable) bsi.DataContext;
                if (prodtypes.Where(x => x.ParentId == objtype.Id).Count() > 0)
                {
                    foreach (var p in prodtypes.Where(x => x.ParentId == objtype.Id))
                    {
                        if (prodtypes.Where(x => x.ParentId == p.Id).Count() > 0)
                        {
                            var subbsi = new BarSubItem();
                            subbsi.Content = p.Name;
                            subbsi.BarItemDisplayMode = BarItemDisplayMode.Content;
                            subbsi.DataContext = p;
                            // The submenu itself also creates a product of its own type when
                            // clicked.
                            subbsi.ItemClick += LoadEmptyPropertiesPanelHandler;
                            bsi.Items.Add(subbsi);
                            AddCreateProductBarSubItems(subbsi, prodtypes);
                        }
                        else
                        {
                            var button = new BarButtonItem();
                            button.BarItemDisplayMode = BarItemDisplayMode.Content;
                            button.Content = p.Name;
                            button.DataContext = p;
                            button.ItemClick += LoadEmptyPropertiesPanelHandler;
                            bsi.Items.Add(button);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Persists the choice, swaps the diagram for the simple selector and keeps the same group
        /// selected.
        /// </summary>
        public void SwitchToSimpleSelector()
        {
            try
            {
                ChangeUserSetting(active: false);

                // The id is read before the group list is replaced and written back afterwards, so
                // the replacement does not lose the selection.
                var id = simpleselector.SelectedProductGroupId;
                simpleselector.ProductGroups = CacheFactory.Get<ProductGroupTable>().ToList();


                ProductGroupSelectorContainer.Content = simpleselector;
                // The selector area is 80 units high for the simple selector and 320 for the
                // diagram.
                ProductGroupSelectorContainer.ItemHeight = new GridLength(80);

                simpleselector.SelectedProductGroupId = id;
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Finds or creates the current user's PGDiagramVisible row and stores "True" or "False",
        /// the values IsDiagramActiveForUser reads back.
        /// </summary>
        private void ChangeUserSetting(bool active = false)
        {
            var userProductGroupPrefOption = Asms2DbContext.GetThreadContext().Set<ConfigurationSetting>()
                .FirstOrDefault(x => x.UserId == ApplicationManager.UserName && x.SettingName == "PGDiagramVisible");
            // A new row is filled with the fields the lookup above filters on, so later reads find
            // it.
            if (userProductGroupPrefOption == null)
            {
                userProductGroupPrefOption = Asms2DbContext.GetThreadContext().Create<ConfigurationSetting>(false);
                userProductGroupPrefOption.SettingFormat = "Text";
                userProductGroupPrefOption.SettingName = "PGDiagramVisible";
                userProductGroupPrefOption.UserId = ApplicationManager.UserName;
                userProductGroupPrefOption.SettingType = "Param";
            }

            userProductGroupPrefOption.Settings = ((active == true) ? "True" : "False");
            userProductGroupPrefOption.Save();
        }

        /// <summary>
        /// Persists the diagram choice before showing the diagram and enlarging the selector area.
        /// </summary>
        public void SwitchToDiagramSelector()
        {
            try
            {
                ChangeUserSetting(active: true);
                CreateProductsDiagram();
                ProductGroupSelectorContainer.ItemHeight = new GridLength(320);
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Handles the create-product menu items and buttons. It reads the product type from the
        /// sender's DataContext, loads that type's default values into WorkSpace.SelectedData and
        /// shows the type's editor.
        /// </summary>
        public void LoadEmptyPropertiesPanelHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns before the busy indicator is switched on.
                if (!this.CanContinueIfDirty())
                {
                    return;
                }

                if (sender == null)
                {
                    throw new ArgumentNullException(nameof(sender));
                }

                PropertySetTable productType = null;
                // Menu items and bar items both carry the PropertySetTable in DataContext; other
                // sender types leave it null, which is rejected below.
                if (sender is MenuItem)
                {
                    productType = (sender as System.Windows.Controls.MenuItem).DataContext as PropertySetTable;
                }

                if (sender is BarItem)
                {
                    productType = (sender as BarItem).DataContext as PropertySetTable;
                }

                if (sender is BarSubItem)
                {
                    productType = (sender as BarItem).DataContext as PropertySetTable;
                }

                if (productType == null)
                {
                    throw new ArgumentNullException(nameof(productType));
                }

                PanelDetails.Caption = Languages.GetLocalizedString("new") + " " + productType.Name;
                PanelDetails.Visibility = Visibility.Visible;

                EnterLoadingDetailsGrid();
                using (new WaitCursor())
                {
                    // The focused grid row is deselected before the new product's defaults are
                    // loaded into the workspace.
                    if (((DocumentPanel) PanelParentGrid.SelectedItem).Content is GridContainerControl grid &&
                        grid.Grid != null)
                    {
                        grid.Grid.SelectedItem = null;
                    }

                    // The defaults come from the server for the chosen type id; their TypeId also
                    // selects the cached editor in CreateRightPanel.
                    this.WorkSpace.SelectedData =
                        ClientServiceManager.GetProductTypeDefaults(productType.Id); // Create the product
                    // The same merged metadata is used as both MetaData and MetaDataDetail.
                    var md = PropertySets.Get(productType.Id).MergedWithBase;
                    this.WorkSpace.MetaData = md;
                    this.WorkSpace.MetaDataDetail = md;
                    this.WorkSpace.Entity = WorkSpace.MetadataProductTypes.Data;
                    this.WorkSpace.InltializeSelectedData();
                    CreateRightPanel(this.WorkSpace);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                ApplicationManager.MainWindow.ManageException(ex);
            }

            // Placed after the catch, so the busy indicator clears after success or error; the
            // early return above happens before it was switched on.
            ExitLoadingDetailsGrid();
        }

        /// <summary>
        /// The simple selector's back action switches to the diagram and stores that choice for the
        /// user.
        /// </summary>
        private void SimpleProdGroupSelector_BackPressed(object sender, EventArgs e)
        {
            SwitchToDiagramSelector();
        }

        /// <summary>
        /// Placeholder container shown when a type has no products: it carries the type id and a
        /// localized message followed by the type name.
        /// </summary>
        private static GridContainerControl GetEmptyProductsPanel(int productTypeId, string productTypeName)
        {
            var parent = new GridContainerControl {IsEmpty = true, ProductTypeId = productTypeId};
            parent.SetContent(Languages.GetLocalizedString("noProductsForProdType") + ": " + productTypeName);
            parent.Caption = productTypeName;
            parent.Margin = new Thickness(5);

            return parent;
        }

        /// <summary>
        /// Opens the print preview of the label that ReportsLogic.FindLabel returns for the grid's
        /// current row. Without such a label, a message naming the product type is shown instead.
        /// </summary>
        private static void btnPreviewLabel_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // Tag holds the product grid, set when the context menu item is created in
                // CreateDocPanel_Products.
                var grid = ((BarButtonItem) sender).Tag as ASMS2DataGrid;
                var row = grid.CurrentItem as BindingRow;
                var label = BL.ReportsLogic.FindLabel(row);
                var product = new Product(row);
                if (label == null)
                {
                    ApplicationManager.MainWindow.ShowSuccess("No default label for product type " +
                                                              product.ProductTypeName);
                    return;
                }


                var reportManager = new ReportManager(label);
                reportManager.LaunchLabelInPrintPreview(product.ProductTypeId, product.BindingRow, 1);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Builds a type tab with the editing column and adds an "add new" action for that type.
        /// The action passes its property set through DataContext to
        /// LoadEmptyPropertiesPanelHandler.
        /// </summary>
        public GridContainerControl CreateProductsGrid(int productTypeId, MonitoringScope ms)
        {
            var parent = CreateDocPanel_Products(this.WorkSpace, productTypeId, true, ms);

            if (parent != null)
            {
                // The property set is read from the thread's database context for the action's
                // caption and DataContext.
                var prodType = Asms2DbContext.GetThreadContext().Set<PropertySetTable>().FirstOrDefault(x => x.Id == productTypeId);
                var add = parent.AddAction(Languages.GetLocalizedString("addNewButton") + " " + prodType.Name);
                add.ItemClick += LoadEmptyPropertiesPanelHandler;
                add.DataContext = prodType;
            }

            return parent;
        }

        /// <summary>
        /// Builds the grid container for one product type from WorkSpace.Products. It returns null
        /// when the type is missing from the metadata, when it has no products and is not named
        /// "Product", or when an exception occurs. Each grid gets its own workspace, which
        /// LoadDetails and Products_SelectedItemChanged read back through the grid's DataContext.
        /// </summary>
        public static GridContainerControl CreateDocPanel_Products(WorkSpace WorkSpace, int productTypeId,
            bool ShowEditing = true, MonitoringScope ms = null,
            bool selectMultiple = false
        )
        {
            try
            {
                var pmh = WorkSpace.MetadataProductTypes.Find(p => p.Key == productTypeId);
                if (pmh == null)
                {
                    return null;
                }

                var name = pmh.Data.Name;
                ms?.Debug("Creating grid for product type " + name);

                // Products whose ProductTypeId is in this id list go into the tab; the same list
                // also drives the grid's TypeId filter further down.
                var list = pmh.GetListNodeIdOfChildren(pmh);

                var filler = new BindingList();
                foreach (BindingRow item in WorkSpace.Products)
                {
                    var prod = new Product(item);
                    if (list.Contains(prod.ProductTypeId))
                        filler.Add(item);
                }

                ms?.Debug("filtered products count for product type " + name + " is " + filler.Count.ToString());

                GridContainerControl parent = null;
                // Only the type named "Product" gets a placeholder; every other empty type returns
                // null and gets no tab.
                if (filler == null || filler.Count == 0)
                {
                    if (pmh.Data.Name.Equals("Product"))
                    {
                        parent = GetEmptyProductsPanel(productTypeId, pmh.Data.Name);
                        parent.RecordsCount = 0;
                    }
                }
                else
                {
                    // A fresh workspace per grid whose column metadata is derived from the rows it
                    // shows.
                    var wspGrid = new WorkSpace();

                    wspGrid.Entity = WorkSpace.MetadataProductTypes.Data;
                    wspGrid.MetaData = new PropertySet();
                    var props = ClientServiceManager.GetPropertiesFromData(filler);
                    ms?.Debug("properties count for product type " + name + " is " + props.Count.ToString());
                    wspGrid.MetaData.AddProperties(props);
                    wspGrid.Data = filler;

                    parent = new GridContainerControl(true, selectMultiple);
                    parent.ProductTypeId = productTypeId;
                    // The tab caption is the translation of the cached property set for this type.
                    var pst = CacheFactory.Get<PropertySetTable>(productTypeId, false);
                    parent.Caption = pst.Translation;
                    parent.RecordsCount = filler.Count;
                    parent.SetFooterMessage(filler.Count.ToString() + " " + Languages.GetLocalizedString("productsFound"));
                    parent.SetFooterMessage(String.Empty, 1);

                    var gridManager = new ASMS2DatagridManager(wspGrid);
                    gridManager.ShowEditingColumn = ShowEditing;

                    // The grid is filtered on the TypeId column to the ids in list and uses Id as
                    // its key column.
                    var productsGrid =
                        gridManager.CreateGridControlWithFilters(parent.Grid, "TypeId", list, "Id");

                    productsGrid.DataContext = wspGrid;

                    // Attaches the static Delete-key handler, which finds this control through the
                    // grid's parents.
                    productsGrid.PreviewKeyDown += Products_PreviewKeyDown;

                    var barItemPreviewLabel = new BarButtonItem();
                    barItemPreviewLabel.Name = "btnPreviewLabel";
                    barItemPreviewLabel.Content = Languages.GetLocalizedString("previewButton");
                    barItemPreviewLabel.ItemClick += btnPreviewLabel_ItemClick;
                    // The grid rides in Tag so the static preview handler can reach its current
                    // row.
                    barItemPreviewLabel.Tag = productsGrid;
                    ((TableView) productsGrid.View).RowCellMenuCustomizations.Add(barItemPreviewLabel);

                    var barItemNewReservation = new BarButtonItem();
                    barItemNewReservation.Name = "btnReservation";
                    barItemNewReservation.Content = Languages.GetLocalizedString("reserveButton");
                    barItemNewReservation.ItemClick += btnReservation_ItemClick;
                    
                    // The one-way binding keeps the menu item's DataContext equal to the grid's
                    // CurrentItem, so the click handler receives the row under focus.
                    barItemNewReservation.SetBinding(FrameworkContentElement.DataContextProperty, new Binding()
                    {
                        Source = productsGrid,
                        Path = new PropertyPath("CurrentItem"),
                        Mode = BindingMode.OneWay
                    });
                    ((TableView) productsGrid.View).RowCellMenuCustomizations.Add(barItemNewReservation);
                }

                ms?.Debug("Created grid for product type " + name);

                return parent;
            }
            catch (Exception e)
            {
                ApplicationManager.ManageException(e);
                return null;
            }
        }

        /// <summary>
        /// Opens a new reservation for the row bound to the menu item. A null row, or an Id of 0 or
        /// below, does nothing.
        /// </summary>
        private static void btnReservation_ItemClick(object sender, ItemClickEventArgs e)
        {
            
            var row = (sender as BarButtonItem).DataContext as BindingRow;
            if (row != null)
            {
                if (row.GetIntOrZero("Id")>0)
                {
                    LayoutReservations.CreateReservation(row.GetIntOrZero("Id"));
                }
            }
        }
    }
}
