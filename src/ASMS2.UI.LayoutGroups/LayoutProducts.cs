/*
 * Builds the products screen as a WPF user control. It sets up a dock layout with a product-group
 * selector panel, a product grid and, depending on stored settings, an editor side panel and an
 * items/reservations tab. Picking a product group, either in the diagram or in the simple
 * selector, replaces the grid's Factory with a query filtered by the criteria of that group and
 * its ancestors. Moving the grid selection updates the editor, the child grids and which per-type
 * "More" print menu is shown. Settings are stored as JSON in a ConfigurationSetting, and saving
 * them from Configure rebuilds the whole control through ResetControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Data;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using Sydevan.Asms2;
using Sydevan.Asms2.DataModelling;
using Sydevan.Data;
using Sydevan.Data.Business;
using ASMS2.UI;
using ASMS2.UI.Controls;
using ASMS2.UI.LayoutGroups;
using ASMS2.UI.Reports;
using Sydevan.UI;
using Newtonsoft.Json;
using Sydevan.Asms2.Settings;
using Sydevan.Data.Dynamic;
using Sydevan.Asms2.Localization;
using ASMS2.ClientSVC;
using ASMS2.Common;
using ASMS2.BO.Generic;
using ASMS2.DAL;
using System.Threading.Tasks;

namespace ASMS2.UI.LayoutGroups
{
    /// <summary>
    /// All fields below are replaced each time ResetControl runs, so references to old controls are
    /// dropped when settings change.
    /// </summary>
    public class LayoutProducts : UserControl
    {
        private Grid grid;
        private MultiGridEditor multigrid;
        private ObjectEdit editor;
        private ProductGroupSelector simpleselector;
        private LayoutPanel selectorPanel;
        /// <summary>
        /// True while selectorPanel shows the simple selector instead of the diagram. The simple
        /// selector's SelectionChanged handler only acts when this is true, and Loaded only
        /// rebuilds the diagram when it is false.
        /// </summary>
        private bool simpleselectorActive;
        /// <summary>
        /// Cached diagram. CreateProductsDiagram rebuilds it only when it is null or reports
        /// IsObsolete.
        /// </summary>
        PanelProductGroupsDiagram diagram;
        /// <summary>
        /// One "More" submenu per product type id, added only for types with more than one label
        /// setting. At most the entry matching the current row's TypeId is visible.
        /// </summary>
        Dictionary<int, BarSubItem> PrintMoreButtons = new Dictionary<int, BarSubItem>();
        /// <summary>
        /// Product-type property sets read from the cache when the create-product buttons are
        /// built.
        /// </summary>
        List<PropertySetTable> prodtypes;
        LayoutPanel rightSide;
        LayoutGroup root;
        /// <summary>
        /// Host for the items/reservations MultiGridControl. It is null when reservations are off,
        /// which makes LoadChildren return at once.
        /// </summary>
        Grid PanelChildGrid;
        BusyIndicator LoadingDetailsGrid;
        DockLayoutManager rootManager;

        /// <summary>
        /// Static, so it is shared by every instance. When it is false at Loaded, the cached
        /// diagram is dropped and the selector's groups are reloaded, and then it is set back to
        /// true.
        /// </summary>
        public static bool productGroupUpToDate = true;

        public LayoutProducts()
        {
            // The content is built right away. Each later Loaded event only refreshes the group
            // selector or diagram.
            Loaded += LayoutProducts_Loaded;
            ResetControl();
        }

        /// <summary>
        /// Rebuilds the whole visual tree from the current settings and drops the previous grid,
        /// diagram and print menus. Order matters: multigrid must exist before CreateReportsButton
        /// and CreateProductTypesButtons add to its toolbar, and selectorPanel must exist before
        /// CreateProductsDiagram fills it.
        /// </summary>
        void ResetControl()
        {
            diagram = null;
            PrintMoreButtons = new Dictionary<int, BarSubItem>();
            // Settings are read once per rebuild. Instance returns a fresh object on each call, so
            // later changes to settings are not seen here until the next reset.
            var settings = LayoutProductsSettings.Instance;

            grid = new Grid();
            // Replacing Content detaches the previously built tree in one step.
            Content = grid;

            rootManager = new DockLayoutManager();
            grid.ClearAndAdd(rootManager);

            root = new LayoutGroup() { Orientation = Orientation.Horizontal };
            rootManager.LayoutRoot = root;

            // The star width lets this group take whatever width is left beside the fixed 250-wide
            // editor panel.
            var fullWidthPanel = new LayoutGroup() { Orientation = Orientation.Vertical, ItemWidth = new GridLength(1, GridUnitType.Star), HorizontalAlignment = HorizontalAlignment.Stretch };
            root.Add(fullWidthPanel);

            // With ShowEditor off, editor and rightSide stay null, and each handler that touches
            // the editor checks for null first.
            if (settings.ShowEditor)
            {

                rightSide = new LayoutPanel()
                {
                    Caption = Languages.GetLocalizedString("selectedProduct"),
                    ItemWidth = new GridLength(250),
                    AllowClose = false,
                    AllowHide = true,
                    AllowDock = true,
                    AllowFloat = false,
                    AllowMaximize = false,
                    AllowRestore = true,
                    AllowMove = false,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                };
                root.Add(rightSide);
                rightSide.Content = editor = new ObjectEdit();
                // Assigns a newly created instance of the persistent Product type and then clears
                // it, leaving the editor with no bound object.
                editor.DataContext = Activator.CreateInstance(Sydevan.Data.Business.Context.GetPersistentType<Product>());
                editor.DataContext = null;
                // Selection changes skip the editor while it is auto-hidden, so the current row is
                // loaded here once it becomes visible.
                editor.IsVisibleChanged += Editor_IsVisibleChanged;

            }
            else
            {
                rightSide = null;
                editor = null;
            }


            multigrid = new MultiGridEditor();
            // The grid's layout reset goes through the static ResetGridLayout below, which fixes
            // the product column set.
            multigrid.ResetLayoutInterceptor = ResetGridLayout;
            // Passes the Id of the grid's current row. This assumes a row is current when the menu
            // is used.
            multigrid.RowContextMenu.Add(new KeyValuePair<string, Action>(Languages.GetLocalizedString("reserveButton"), () => LayoutReservations.CreateReservation(multigrid.CurrentItem.GetValue<int>("Id"), 0)));
            // Needs ConfigManager.EditProductProfileId. Without it only a warning is shown;
            // otherwise the import wizard starts with that profile and the current row's Id.
            multigrid.RowContextMenu.Add(new KeyValuePair<string, Action>(Languages.GetLocalizedString("Create Offcut"), () =>
            {
                if(ConfigManager.EditProductProfileId == null)
                {
                    WpfHelpers.ProcessMessage(UserMessage.Warning("Plase set EditProductProfileId in the configuration screen to use this feature"));
                    return;
                }
                LayoutImportExportExec.StartImportWizard(ConfigManager.EditProductProfileId.Value, multigrid.CurrentItem.GetValue<int>("Id"), null, false);
            }));
            multigrid.IsReadOnly = settings.IsReadOnlyGrid;
            // The three quantity columns are always included in the grid, whatever the stored
            // layout says.
            multigrid.IncludeColumns.Add("Quantity");
            multigrid.IncludeColumns.Add("AvailableQuantity");
            multigrid.IncludeColumns.Add("ReservedQuantity");
            // After a save, the editor is reloaded so it shows the saved state of the current row.
            multigrid.AfterSave += Multigrid_AfterSave;
            multigrid.SetParentObject(this);
            multigrid.AddApplyButton();
            multigrid.AddRefreshButton();
            multigrid.AddCopyButton();
            multigrid.AddDeleteButton();
            multigrid.AddRowCountLabel();
            multigrid.AddButton(Languages.GetLocalizedString("printButton"), LayoutPrintFunction, "Print");
            multigrid.AddButton(Languages.GetLocalizedString("previewButton"), LayoutPreviewFunction, "Preview");
            // Opens the settings dialog. A confirmed dialog rebuilds this control, and the
            // returned null means no message is shown.
            multigrid.AddButton(Languages.GetLocalizedString("configuration", "Configuration"), x => { Configure(); return (UserMessage)null; }, "Settings");

            //Diagram panel
            selectorPanel = new LayoutPanel()
            {
                ItemHeight = new GridLength(200),
                AllowHide = true,
                AllowDock = true,
                AllowClose = true,
                AllowMaximize = true,
                AllowDrag = true,
                AllowDrop = true,
                AllowFloat = true,
                AllowMinimize = true,
                AllowMove = true,
                AllowSizing = true,
            };
            // Sits above the product grid in the vertical group. Its content is set later by
            // CreateProductsDiagram or SwitchToSimpleSelector.
            fullWidthPanel.Add(selectorPanel);



            CreateReportsButton();


            // The default query lists all products. Choosing a group replaces this factory with a
            // filtered one.
            multigrid.Factory = () => Asms2DbContext.GetThreadContext().Set<Product>().SelectAll();


            //Products panel
            var dockable = new LayoutPanel()
            {
                Caption = Languages.GetLocalizedString("products"),
                ShowCaption = false,
                AllowClose = false,
                AllowHide = false,
                AllowDock = false,
                AllowFloat = false,
                AllowMaximize = false,
                AllowRestore = true,
                AllowMove = false,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            var detailsGrid = new Grid();
            dockable.Content = detailsGrid;
            detailsGrid.Children.Add(multigrid);

            var productGridGroup = new LayoutGroup() { Orientation = Orientation.Vertical };
            productGridGroup.Add(dockable);


            //Reservations tab within products
            if (settings.ShowReservations)
            {
                // The items/reservations panel only exists when ShowReservations is on. The
                // read-only rule in the settings ties ReservationsHidden to this flag.
                var reservationsPanel = new LayoutPanel()
                {
                    Caption = Languages.GetLocalizedString("items") + " / " + Languages.GetLocalizedString("reservations"),
                    AllowClose = false,
                    AllowHide = true,
                    ShowCaption = settings.ReservationsHidden,
                    AllowDock = true,
                    AllowFloat = false,
                    AllowMinimize = true,
                    AllowMaximize = false,
                    AllowRestore = true,
                    AllowMove = false
                };
                var reservationsGrid = new Grid();
                // Two equal columns: the bar manager sits right-aligned in the second, and the
                // busy indicator spans both.
                reservationsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Star) });
                reservationsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Star) });

                var bm = new BarManager() { CreateStandardLayout = true, Margin = new Thickness(3), HorizontalAlignment = HorizontalAlignment.Right };
                Grid.SetColumn(bm, 1);
                Bar sb = new Bar() { Caption = "Main Menu", IsMainMenu = true, BarItemHorzIndent = 10 };
                sb.DockInfo = new BarDockInfo() { ContainerType = BarContainerType.Top, Row = 2 };
                bm.Bars.Add(sb);
                reservationsGrid.Children.Add(bm);

                // LoadChildren fills PanelChildGrid, which is wrapped by this busy indicator.
                LoadingDetailsGrid = new BusyIndicator();
                Grid.SetColumnSpan(LoadingDetailsGrid, 2);

                PanelChildGrid = new Grid();
                LoadingDetailsGrid.Content = PanelChildGrid;

                reservationsGrid.Children.Add(LoadingDetailsGrid);


                reservationsPanel.Content = reservationsGrid;
                productGridGroup.Add(reservationsPanel);

                // The product group is added only after its child panels, in both branches, so the
                // grid always sits below the selector panel.
                fullWidthPanel.Add(productGridGroup);

                if (settings.ReservationsHidden)
                {
                    // Hidden panels dock to the bottom edge, from where the user can bring them
                    // back.
                    rootManager.DockController.Hide(reservationsPanel, System.Windows.Controls.Dock.Bottom);
                }
            }
            else
            {
                fullWidthPanel.Add(productGridGroup);
                // A null PanelChildGrid turns LoadChildren into a no-op.
                PanelChildGrid = null;
            }


            //Simple Selector
            simpleselector = new ProductGroupSelector(false);
            simpleselector.SelectionChanged += SimpleProdGroupSelector_SelectionChanged;
            simpleselector.BackPressed += SimpleProdGroupSelector_BackPressed;
            simpleselector.Margin = new Thickness(10);
            // Product groups come from the cache, so the group list reflects the cache at the time
            // of the reset.
            simpleselector.ProductGroups = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().ToList();
            multigrid.SelectionChanged += Multigrid_SelectionChanged;



            // Async: the panel shows placeholder text until the diagram is built.
            CreateProductsDiagram();

            // Runs last because it adds the create, More, search and group buttons after the
            // print, preview and reports buttons.
            CreateProductTypesButtons();
        }

        /// <summary>
        /// Static so it can be handed to the grid as its layout-reset hook without holding an
        /// instance. The two lists name product columns, and their roles are defined by
        /// UIConfigurationOptions.ResetGridLayout.
        /// </summary>
        public static void ResetGridLayout(GridControl grid)
        {
            UIConfigurationOptions.ResetGridLayout(grid, new string[] { "TypeId", "IsUnique" }, new string[] { "Id", "Name", "Quantity", "AvailableQuantity", "ReservedQuantity" });
        }

        private void LayoutProducts_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears the editor's bound object when an editor exists.
            if (editor != null) editor.EditValue = null;
        }
        /// <summary>
        /// Clears the editor, yields for 50 ms, then rebinds the current row, so the editor rebinds
        /// to the saved object instead of keeping its previous binding.
        /// </summary>
        private async void Multigrid_AfterSave(object sender, EventArgs e)
        {
            if (editor != null && multigrid.CurrentItem != null)
            {
                editor.EditValue = null;
                await Task.Delay(50);
                editor.EditValue = multigrid.CurrentItem;
            }
        }
        /// <summary>
        /// Only a visible editor is loaded here, which covers an auto-hidden panel that was skipped
        /// during selection changes.
        /// </summary>
        private void Editor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (editor != null)
            {
                if (editor.IsVisible)
                    editor.EditValue = multigrid.CurrentItem;
            }
        }

        /// <summary>
        /// Builds one "reports" submenu with a button for each cached report that is not a label
        /// and is a product report. Each button sends its own report to PrintReport.
        /// </summary>
        private void CreateReportsButton()
        {
            BarSubItem rob = new BarSubItem()
            {
                Content = Languages.GetLocalizedString("reports"),
                BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph,
                Glyph = DXImageHelper.GetImageSource("Print", DevExpress.Utils.Design.ImageSize.Size32x32, DevExpress.Utils.Design.ImageType.Colored),
            };
            foreach(var x in Sydevan.Data.Cache.CacheFactory.Get<Sydevan.Asms2.Reports.Report>().Where(x=> x.IsLabel == false && x.IsProductReport()))
            {
                // Each button's click handler captures its own report.
                var r = x;
                BarButtonItem rb = new BarButtonItem()
                {
                    Content = x.Name,
                    BarItemDisplayMode = BarItemDisplayMode.Content
                };
                rb.ItemClick += (s, e) =>
                {
                    PrintReport(r);
                };
                rob.Items.Add(rb);
            }
            multigrid.AddBarSubItem(rob);

        }

        private void PrintReport(Sydevan.Asms2.Reports.Report r)
        {
            // Reloads the report by Id from the thread context, so the current ReportSource is
            // used rather than the cached copy. First throws if the Id is gone.
            r = Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Reports.Report>().First(x => x.Id == r.Id);            
            GridControl currentGrid = multigrid.GetCurrentGrid();
            // A report without a ReportSource is fed with dictionaries of all visible Product
            // rows. Otherwise rows are chosen from a group, the selection or the current item.
            if (string.IsNullOrWhiteSpace(r.ReportSource))
            {
                List<IDictionary<string, object>> data = new List<IDictionary<string, object>>();
                int kind = 0;
                // Visible indexes include group rows. Those are not Product instances and are
                // skipped by the cast.
                for (int i = 0; i < currentGrid.VisibleRowCount; i++)
                {
                    var rh = currentGrid.GetRowHandleByVisibleIndex(i);
                    var row = currentGrid.GetRow(rh) as Product;
                    if (row != null)
                    {
                        // The kind is the first positive TypeId met. For rows with TypeId null, 5,
                        // 7 it stays 0 at the first row (null becomes 0) and becomes 5 at the
                        // second.
                        if (kind == 0) kind = row.TypeId.GetValueOrDefault();
                        data.Add(row.ToDictionary());
                    }

                }
                // When no visible row has a positive TypeId, nothing is shown.
                if (kind > 0)
                {
                    ReportManager rm = new ReportManager(new ReportManager.ReportDesignObjects() { rep = r });
                    rm.LaunchReportPrintPreview(kind, data);
                }
                return;
            }

            IList items = null;
            // For a focused group row, the rows that follow it in visible order are collected
            // until GetRow no longer yields a BusinessEntity. For example, a group at visible
            // index 3 with data rows at 4–6 gives three items.
            if (currentGrid.IsGroupRowHandle(currentGrid.View.FocusedRowHandle))
            {
                items = new List<BusinessEntity>();
                var i = currentGrid.GetRowVisibleIndexByHandle(currentGrid.View.FocusedRowHandle) + 1;
                while (true)
                {
                    var row = currentGrid.GetRow(currentGrid.GetRowHandleByVisibleIndex(i)) as BusinessEntity;
                    if (row == null)
                        break;
                    items.Add(row);
                    i++;
                }
            }
            else if (currentGrid.SelectedItems?.Count > 0)
            {
                items = currentGrid.SelectedItems;
            }
            else if (currentGrid.CurrentItem != null)
            {
                items = new List<BusinessEntity>() { (BusinessEntity)currentGrid.CurrentItem };
            }
            else throw new Exception("No selection");

            new ReportManager(new ReportManager.ReportDesignObjects() { rep = r }).LaunchReportInPrintPreview(items);
        }

        private void CreateProductTypesButtons()
        {
            // Only property sets of the Product type are considered.
            prodtypes = Sydevan.Data.Cache.CacheFactory.Get<PropertySetTable>().Where(x => x.Type == PropertySetTable.propertySetType.Product).ToList();
            // Distinct ids keep PrintMoreButtons.Add from meeting a duplicate key.
            foreach (int cat in prodtypes.Select(x => x.Id).Distinct())
            {
                CreateNewMoreSectionForProductType(cat);
            }

            // With exactly two product types, a single button creates the first type that has a
            // parent. First requires that such a type exists.
            if (prodtypes.Count == 2)
            {
                BarButtonItem bbi = new BarButtonItem() { Content = Languages.GetLocalizedString("createProduct"), BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph, Glyph = DXImageHelper.GetImageSource("Add", DevExpress.Utils.Design.ImageSize.Size32x32, DevExpress.Utils.Design.ImageType.Colored) };
                bbi.DataContext = prodtypes.First(x => x.ParentId != null);
                bbi.ItemClick += (s, e) =>
                {
                    CreateNewEntity((PropertySetTable)bbi.DataContext);
                };
                multigrid.AddBarButtonItem(bbi);
            }
            else
            {
                BarSubItem bsi = new BarSubItem() { Content = Languages.GetLocalizedString("createProduct"), BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph, Glyph = DXImageHelper.GetImageSource("Add", DevExpress.Utils.Design.ImageSize.Size32x32, DevExpress.Utils.Design.ImageType.Colored) };
                // Otherwise the menu starts at the first type without a parent, and the recursive
                // helper adds its descendants as nested items.
                bsi.DataContext = prodtypes.First(x => x.ParentId == null);
                AddCreateProductBarSubItems(bsi, prodtypes);
                multigrid.AddBarSubItem(bsi);

            }

            // All More menus start hidden. Multigrid_SelectionChanged shows the one for the
            // current row's type.
            foreach (int kind in PrintMoreButtons.Keys)
            {
                PrintMoreButtons[kind].IsVisible = false;
            }

            multigrid.AddSearchAndGroupButtons();
        }

        private void LayoutProducts_Loaded(object sender, RoutedEventArgs e)
        {
            // Another screen can clear the static flag. The diagram is then rebuilt and the
            // selector reloads groups from the cache.
            if (!productGroupUpToDate)
            {
                diagram = null;
                simpleselector.ProductGroups = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().ToList();
            }
            // In simple-selector mode the diagram is left alone. Otherwise the cached diagram is
            // reused unless it is missing or obsolete.
            if (!simpleselectorActive)
            {
                CreateProductsDiagram();
            }
            productGroupUpToDate = true;
        }

        /// <summary>
        /// When the editor already shows an object, the handler waits 50 ms and then drops the
        /// event if the current item has moved on, so a burst of selection changes only handles the
        /// last one.
        /// </summary>
        private async void Multigrid_SelectionChanged(object sender, BusinessEntity e)
        {
            try
            {
                if (editor != null && editor.EditValue != null && e != null)
                {
                    await Task.Delay(50);
                }
                if (e != multigrid.CurrentItem) return;
                LoadChildren(e as Product);

                // rightSide is non-null whenever editor is. An auto-hidden editor is loaded later
                // by Editor_IsVisibleChanged instead.
                if (editor != null && rightSide.AutoHidden == false)
                    editor.EditValue = e;
                // Hides every More menu before showing at most the one for the new row's type.
                foreach (var key in PrintMoreButtons.Keys)
                {
                    PrintMoreButtons[key].IsVisible = false;
                }
                if (multigrid.CurrentItem != null && multigrid.CurrentItem.GetValue<int>("TypeId") > 0)
                {
                    // Types with at most one label have no entry. The lookup then fails, the
                    // failure is swallowed, and all More menus stay hidden.
                    try
                    {
                        PrintMoreButtons[multigrid.CurrentItem.GetValue<int>("TypeId")].IsVisible = true;
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }



        /// <summary>
        /// Builds a More menu for one product type, with print and preview submenus that each list
        /// every label setting of that type. Clicks act on the grid's current row at click time.
        /// </summary>
        private void CreateNewMoreSectionForProductType(int productTypeId)
        {
            var labels = DAL_LabelsReports.GetLabelSettings(productTypeId, true);
            // A type with zero or one label gets no menu and no dictionary entry.
            if (labels.Count <= 1) return;
            BarSubItem bsi = new BarSubItem() { Content = Languages.GetLocalizedString("moreButton"), BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph, };
            BarSubItem bsiPrint = new BarSubItem() { Content = Languages.GetLocalizedString("printWithSelectButton") };
            bsi.Items.Add(bsiPrint);
            foreach (var ls in labels)
            {
                BarButtonItem bi = new BarButtonItem() { Content = ls.Name };
                bi.ItemClick += (s, e) =>
                {
                    try
                    {
                        var rm = new ASMS2.UI.Reports.ReportManager(ls);
                        // A failure is passed to the application exception handler, so a print
                        // error does not escape the click.
                        rm.Print(multigrid.CurrentItem.GetValue<int>("TypeId"), multigrid.CurrentItem.ToDictionary(), 1);
                    }catch(Exception ex) { ApplicationManager.ManageException(ex); }
                };
                bsiPrint.Items.Add(bi);
            }
            BarSubItem bsiPreview = new BarSubItem() { Content = Languages.GetLocalizedString("previewWithSelectButton") }; 
            foreach ( var ls in labels)
            {
                BarButtonItem bi = new BarButtonItem() { Content = ls.Name,Tag=ls };
                bi.ItemClick += (s, e) =>
                {
                    try
                    {
                        var rm = new ASMS2.UI.Reports.ReportManager(ls);
                        rm.LaunchLabelInPrintPreview(multigrid.CurrentItem.GetValue<int>("TypeId"), multigrid.CurrentItem.ToDictionary(), 1);
                    }
                    catch (Exception ex) { ApplicationManager.ManageException(ex); }
                };
                bsiPreview.Items.Add(bi);
            }
            bsi.Items.Add(bsiPreview);
            multigrid.AddBarSubItem(bsi);
            // Registered by type id so the selection handler can toggle it.
            PrintMoreButtons.Add(productTypeId, bsi);
        }

        private void SimpleProdGroupSelector_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<ProductGroupTable> e)
        {
            try
            {
                // Acts only in simple-selector mode with a group chosen, so selection events
                // raised while the diagram is showing change nothing.
                if (simpleselectorActive && simpleselector.SelectedProductGroup != null)
                {
                    // The lambda reads SelectedProductGroup when the grid runs the factory, not
                    // when it is assigned, so a later selection change also changes a pending
                    // query.
                    multigrid.Factory = () => Asms2DbContext.GetThreadContext().Set<Product>().Where(GenerateFilter(simpleselector.SelectedProductGroup)).Rewrite<Product>().SelectAll();
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Public entry for choosing a group from outside the simple selector. It keeps the
        /// selector's id in step and captures this group in the new factory. A null group fails
        /// here and is reported through the main window.
        /// </summary>
        public void SelectedProductGroupChanged(ProductGroupTable productGroup)
        {
            try
            {
                simpleselector.SelectedProductGroupId = productGroup.Id;
                multigrid.Factory = () => Asms2DbContext.GetThreadContext().Set<Product>().Where(GenerateFilter(productGroup)).Rewrite<Product>().SelectAll();
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Combines the group's own criteria with those of its ancestors, each wrapped in
        /// parentheses and joined with " And ". Group with "A", parent 7 with blank criteria, its
        /// parent 4 with "B", whose parent is 1, gives "(A) And (B)". Groups with no criteria give
        /// an empty string.
        /// </summary>
        public static string GenerateFilter(ProductGroupTable productGroup)
        {
            List<string> filters = new List<string>();
            if (!string.IsNullOrWhiteSpace(productGroup.Criteria))
            {
                filters.Add(productGroup.Criteria);
            }
            var id = productGroup.ParentId;

            // The walk stops at an id of 1 or below, or at null (a lifted comparison with null is
            // false), so those ids are never read.
            while (id > 1)
            {
                // Each ancestor id must be present in the cached group table for the walk to
                // continue.
                var pg = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().FirstOrDefault(x => x.Id == id);
                if (!string.IsNullOrWhiteSpace(pg.Criteria))
                {
                    filters.Add(pg.Criteria);
                }
                id = pg.ParentId;
            }

            return string.Join(" And ", filters.Select(x => "(" + x + ")"));
        }


        public List<int> GenerateListOfIds(string filter)
        {
            // Asks the client service for products matching the filter and returns their distinct
            // Ids in first-seen order.
            return ClientServiceManager.GetProductsByFilter(filter, "").Select(x => (int)x["Id"]).Distinct().ToList();
        }

        /// <summary>
        /// Returns from the simple selector to the diagram and restores the panel's diagram height.
        /// </summary>
        void SimpleProdGroupSelector_BackPressed(object sender, EventArgs e)
        {
            try
            {
                CreateProductsDiagram();
                selectorPanel.ItemHeight = new GridLength(200);
                // Also cleared inside CreateProductsDiagram after its await. Setting it here makes
                // the flag change immediately.
                simpleselectorActive = false;
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Async void: exceptions are caught inside and passed to the main window. The placeholder
        /// is set first, and the 100 ms delay returns control to the dispatcher before the diagram
        /// is built on the UI thread.
        /// </summary>
        internal async void CreateProductsDiagram()
        {
            try
            {
                if (diagram == null || diagram.IsObsolete == true)
                {
                    selectorPanel.Content = "...loading...";
                    await Task.Delay(100);
                    // The diagram receives this control, so it can call back into public members
                    // such as SelectedProductGroupChanged.
                    diagram = new PanelProductGroupsDiagram(this);
                }
                selectorPanel.Content = diagram;
                simpleselectorActive = false;
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }



        /// <summary>
        /// Recursively adds one menu entry per child type of the type stored in bsi.DataContext.
        /// Types with children become nested submenus and leaf types become buttons. Depth follows
        /// the type tree.
        /// </summary>
        private void AddCreateProductBarSubItems(BarSubItem bsi, List<PropertySetTable> prodtypes)
        {
            try
            {
            var currentprodtype = (PropertySetTable)bsi.DataContext;
            // A type with no child types adds nothing, leaving the submenu empty.
            if (prodtypes.Where(x => x.ParentId == currentprodtype.Id).Count() > 0)
            {
                foreach (var p in prodtypes.Where(x => x.ParentId == currentprodtype.Id))
                {
                    if (prodtypes.Where(x => x.ParentId == p.Id).Count() > 0)
                    {
                        var childMenu = new BarSubItem()
                        {
                            Content = p.Translation,
                            BarItemDisplayMode = BarItemDisplayMode.Content,
                            DataContext = p
                        };
                        // Clicking an intermediate submenu also creates an entity of that
                        // intermediate type, not just of its leaves.
                        childMenu.ItemClick += (s, e) =>
                        {
                            CreateNewEntity(p);
                        };

                        bsi.Items.Add(childMenu);
                        AddCreateProductBarSubItems(childMenu, prodtypes);
                    }
                    else
                    {
                        var bi = new BarButtonItem() { BarItemDisplayMode = BarItemDisplayMode.Content, Content = p.Translation, DataContext = p };
                        bi.ItemClick += (s, e) =>
                        {
                            CreateNewEntity(p);
                        };
                        bsi.Items.Add(bi);
                    }
                }
            }
        }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        private void CreateNewEntity(PropertySetTable p)
        {
            // The entity is created with the false argument and handed to the grid as a new row.
            multigrid.AddNewEntity(p.CreateEntity(false));
        }

        /// <summary>
        /// Reloads groups from the cache and keeps the previously selected group id across the
        /// reload.
        /// </summary>
        public void SwitchToSimpleSelector()
        {
            try
            {
                int id = simpleselector.SelectedProductGroupId;
                simpleselector.ProductGroups = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().ToList();
                selectorPanel.Content = simpleselector;
                selectorPanel.ItemHeight = new GridLength(80);
                // The flag is set before the id is restored, so if that assignment raises
                // SelectionChanged, the handler sees simple-selector mode and replaces the grid's
                // factory.
                simpleselectorActive = true;
                simpleselector.SelectedProductGroupId = id;
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }



        /// <summary>
        /// Waits 100 ms and drops stale calls when the selection has moved. A null item clears the
        /// child area. An existing child grid is only refreshed; otherwise it is created once with
        /// an items grid and a reservations grid.
        /// </summary>
        public async void LoadChildren(Product selectedItem)
        {
            if (PanelChildGrid == null)
                return;
            await Task.Delay(100);
            if (selectedItem != multigrid.CurrentItem) return;
            if (selectedItem == null)
            {
                PanelChildGrid.Children.Clear();
            }
            else
            {
                try
                {
                    // Reuse: after the first build, later selections only refresh, and the grid
                    // factories read the focused product Id again.
                    if (PanelChildGrid.Children.Count > 0)
                    {
                        var mgc = PanelChildGrid.Children.OfType<MultiGridControl>().FirstOrDefault();
                        if (mgc != null)
                        {
                            mgc.RefreshAll();
                        }
                    }
                    else
                    {
                        PanelChildGrid.Children.Clear();
                        MultiGridControl mg = new MultiGridControl();
                        mg.AddGrid(Languages.GetLocalizedString("items"), GetItemLocations, "GridProduct_ItemLocations");
                        mg.AddGrid(Languages.GetLocalizedString("reservations"), () =>
                        {
                            var productId = GetSelectedProductId();
                            // Keeps only reservations with quantity left. Quantity 10 with
                            // UsedQuantity 4 stays; 10 with 10 is excluded.
                            return productId == null ? null : Sydevan.Asms2.Reservations.ReservationView.CreateQuery().Where(x => x.ProductId == productId && x.Quantity - x.UsedQuantity > 0).ToList();
                        }, "GridProduct_Reservations");
                        // The child grids refresh only when CreateReservation returns true.
                        mg.AddButton(Languages.GetLocalizedString("reserveButton"), (x => { if (LayoutReservations.CreateReservation(multigrid.CurrentItem.GetValue<int>("Id"), 0)) mg.RefreshAll(); return null; }));
                        mg.AddButton(Languages.GetLocalizedString("refreshButton"), (x => { mg.RefreshAll(); return UserMessage.OK(Languages.GetLocalizedString("dataRefreshed")); }), "Refresh");
                        PanelChildGrid.Children.Add(mg);
                    }
                }
                catch(Exception ex)
                {
                    ApplicationManager.ManageException(ex);
                }
            }
        }

        private object GetItemLocations()
        {
            var productId = GetSelectedProductId();
            if (productId == null)
                return null;
            // Only locations holding a positive quantity of the focused product are listed.
            return Sydevan.Asms2.ItemLocation.ItemLocationView2.CreateQuery().Where(x => x.ProductId == productId && x.Quantity > 0).ToList();
        }

        private int? GetSelectedProductId()
        {
            // Runs on the dispatcher, so grid factories running on another thread can still read
            // the focused row. It returns null with no grid or when the focused Id is not an int.
            return Dispatcher.Invoke(
                () =>
                {
                    var currentGrid = multigrid.GetCurrentGrid();
                    return currentGrid?.GetFocusedRowCellValue("Id") as int?;
                });
        }

        /// <summary>
        /// Edits the current settings in a modal dialog. On confirmation it persists them and
        /// rebuilds the whole control so layout flags take effect.
        /// </summary>
        public void Configure()
        {
            var settings = LayoutProductsSettings.Instance;
            if(Sydevan.UI.Modal.Dialog.ShowDialog("Configuration",settings, x => null))
            {
                settings.Save();
                ResetControl();
            }
        }
        #region Preview/Print handlers

        /// <summary>
        /// Prints with the first label, by Position, whose Condition evaluates to true for the
        /// current row. If none matches, the label marked Default is used. Labels with a blank
        /// Condition are only reachable as the default.
        /// </summary>
        private UserMessage LayoutPrintFunction(object y)
        {
            if (multigrid.CurrentItem != null)
            {
                var labels = DAL_LabelsReports.GetLabelSettings(multigrid.CurrentItem.GetValue<int>("TypeId"), true);
                if (labels != null)
                {
                    foreach (var l in labels.OrderBy(x => x.Position).Where(x => string.IsNullOrWhiteSpace(x.Condition) == false))
                    {
                        var result = ExtendedDataSet.Evaluator(l.Condition, multigrid.CurrentItem.ToDictionary());
                        // Only a result that is a boolean true counts; any other value skips that
                        // label.
                        if (result is bool b && b == true)
                        {
                            var rm = new ReportManager(l);
                            rm.Print(multigrid.CurrentItem.GetValue<int>("TypeId"), multigrid.CurrentItem.ToDictionary(), 1);
                            return "";
                        }
                    }
                    new ReportManager(labels.FirstOrDefault(x => x.Default)).Print(multigrid.CurrentItem.GetValue<int>("TypeId"), multigrid.CurrentItem.ToDictionary(), 1);
                    return "";
                }
            }
            return "";
        }
        private UserMessage LayoutPreviewFunction(object y)
        {
            if (multigrid.CurrentItem != null)
            {
                var labels = DAL_LabelsReports.GetLabelSettings(multigrid.CurrentItem.GetValue<int>("TypeId"), true);
                if (labels != null)
                {
                    // The row dictionary is built once and reused for every condition and for the
                    // preview.
                    var dict = multigrid.CurrentItem.ToDictionary();
                    foreach (var l in labels.OrderBy(x => x.Position).Where(x => string.IsNullOrWhiteSpace(x.Condition) == false))
                    {
                        var result = ExtendedDataSet.Evaluator(l.Condition, dict);
                        if (result is bool b && b == true)
                        {
                            var rm = new ReportManager(l);
                            rm.LaunchLabelInPrintPreview(multigrid.CurrentItem.GetValue<int>("TypeId"), dict, 1);
                            return "";
                        }
                    }
                    new ReportManager(labels.FirstOrDefault(x => x.Default)).LaunchLabelInPrintPreview(multigrid.CurrentItem.GetValue<int>("TypeId"), dict, 1);
                    return "";
                }
            }
            return "";
        }
        #endregion

        #region Settings

        /// <summary>
        /// Abstract, so instances come from the data Context, which supplies the proxy type used
        /// for JSON deserialization.
        /// </summary>
        public abstract class LayoutProductsSettings : BusinessEntity
        {
            [Display (Name ="Products/Grid Is ReadOnly")]
            public virtual bool IsReadOnlyGrid { get; set; } 

            [Display(Name = "Products/Show Editor")]
            public virtual bool ShowEditor { get; set; } 

            [Display(Name = "Products/Show Reservations")]
            public virtual bool ShowReservations { get; set; } 

            [Display(Name = "Products/Reservations Hidden")]
            public virtual bool ReservationsHidden { get; set; } 

            static LayoutProductsSettings()
            {
                // ReservationsHidden is read-only whenever ShowReservations is false.
                Context.AddReadOnlyRule((LayoutProductsSettings x) => x.ReservationsHidden, (x) => x.ShowReservations == false);
            }
            /// <summary>
            /// Defaults apply when nothing is stored: editable grid, editor shown, reservations
            /// off, ReservationsHidden false.
            /// </summary>
            public LayoutProductsSettings() 
            {
                IsReadOnlyGrid = false;
                ShowEditor = true;
                ShowReservations = false;
            }

            public static string Key { get { return "LayoutProductsSettings"; } }

            /// <summary>
            /// Looks up an existing row through the cache, reloads it by Id in a new context and
            /// marks it modified. Otherwise it adds a new JSON UI setting under Key. It then stores
            /// this object as JSON and invalidates the cache entry so Instance reads the new value.
            /// It always returns 1.
            /// </summary>
            public override int Save()
            {
                var existingSettings = Sydevan.Data.Cache.CacheFactory.Get<ConfigurationSetting>().Where(x => x.SettingName == Key).FirstOrDefault();
                using (var db = Asms2DbContext.CreateContext())
                {
                    ConfigurationSetting setting = null;
                    if (existingSettings != null)
                    {
                        setting = db.Set<ConfigurationSetting>().FirstOrDefault(x => x.Id == existingSettings.Id);
                        db.Entry(setting).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        setting = db.AddNew<ConfigurationSetting>();
                        setting.SettingName = Key;
                        setting.SettingFormat = "JSON";
                        setting.SettingType = "UI";
                    }
                    setting.Settings = JsonConvert.SerializeObject(this);
                    db.SaveChanges();
                    Sydevan.Data.Cache.CacheFactory.Invalidate(setting);
                    return 1;
                }
            }

            public static LayoutProductsSettings Instance
            {
                get
                {
                    // Each access reads the cache and builds a new object, so edits to one
                    // instance are not seen elsewhere until Save runs.
                    var settings = Sydevan.Data.Cache.CacheFactory.Get<ConfigurationSetting>().Where(x => x.SettingName == Key).Select(x => x.Settings).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(settings))
                    {
                        return (LayoutProductsSettings)JsonConvert.DeserializeObject(settings, Context.GetRules<LayoutProductsSettings>().ProxyType);
                    }
                    else
                    {
                        // With no stored or only blank JSON, a fresh instance with constructor
                        // defaults is returned.
                        return Context.Create<LayoutProductsSettings>();
                    }
                }
            }
        }


        #endregion
    }
}
