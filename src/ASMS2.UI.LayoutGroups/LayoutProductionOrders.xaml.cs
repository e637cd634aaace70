/*
 * Runs a production-order screen built from five linked grids: production orders, unassigned
 * parts, parts assigned to the current order, that order's layouts, and the items of the chosen
 * layout. Choosing an order rewrites the filters of the assigned-parts and layouts grids, and
 * choosing a layout loads the full entity into the editor and filters the layout-items grid. Parts
 * move between the unassigned and assigned grids by drag and drop or by four panel buttons, which
 * save a single ComponentXProductionOrder link or, when an import profile is set, run an import
 * wizard and then the same batch path as a drop. A nested settings entity, stored as JSON in a
 * cached ConfigurationSetting row, decides which buttons show and which profiles they use. A
 * static upToDate flag lets later Loaded events skip rebuilding the reports menu.
 */
using Sydevan.Asms2;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Optimizer;
using ASMS2.UI.Reports;
using Sydevan.Asms2.Production;
using Sydevan.Asms2.Reports;
using Sydevan.Asms2.Settings;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;
using Sydevan.Data.Metadata;
using Sydevan.UI;
using Sydevan.UI.Modal;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ASMS2.UI.LayoutGroups
{
    public partial class LayoutProductionOrders : UserControl
    {
        /// <summary>
        /// A single submenu object lives for the whole control. CreateReportsButton only clears and
        /// refills its Items, so the reference added to the order grid's toolbar stays valid across
        /// rebuilds.
        /// </summary>
        private BarSubItem reportsButton = new BarSubItem();
        public LayoutProductionOrders()
        {
            InitializeComponent();

            // BtnRight and BtnRightStar move parts from the unassigned grid to the current order.
            // BtnRemove and BtnRemoveStar move them back.
            BtnRightStar.Click += BtnRightStar_Click;
            BtnRight.Click += BtnRight_Click;
            BtnRemoveStar.Click += BtnRemoveStar_Click;
            BtnRemove.Click += BtnRemove_Click;

            //  Configure ProductionOrders List
            productionOrdersGrid.SingleGridCaption = Languages.GetLocalizedString("productionOrders", "");

            // The lambda returns the task from OptimizeProductionOrder, so the grid receives the
            // async result.
            optimizeButton = productionOrdersGrid.AddButton(Languages.GetLocalizedString("optimize", ""), x =>
            {
                return OptimizeProductionOrder();
            }, "Refresh");

            // The button starts disabled. RefreshOprimizeButton enables it once the order grid has
            // a ProductionOrder as its current item.
            optimizeButton.IsEnabled = false;

            productionOrdersGrid.AddRefreshButton();

            productionOrdersGrid.AddDeleteButton();

            productionOrdersGrid.AddApplyButton();

            productionOrdersGrid.AddRowCountLabel();

            // Configure shows its own dialog, so the handler hands back a null message.
            productionOrdersGrid.AddButton(Languages.GetLocalizedString("configuration", "Configuration"), x => { Configure(); return (UserMessage)null; }, "Settings");

            productionOrdersGrid.AllowGridViewsCustomization = true;
            productionOrdersGrid.GridViewLayoutsKey = "GridViews_ProductionOrders";

            // The report list is built now and rebuilt on Loaded only while the static upToDate
            // flag is still false.
            CreateReportsButton();

            productionOrdersGrid.AddBarSubItem(reportsButton);

            // The factory resolves the thread's context each time it is invoked instead of holding
            // one context.
            productionOrdersGrid.Factory = () => Asms2DbContext.GetThreadContext().Set<ProductionOrder>();

            // Order selection drives the filters of the assigned-parts and layouts grids and the
            // optimize button's state.
            productionOrdersGrid.SelectionChanged += ProductionOrdersGrid_SelectionChanged;

            //  Configure PartsAvailableForProductionOrders
            productionOrdersAvailable.AllowDragDrop = true;

            productionOrdersAvailable.SingleGridCaption = Languages.GetLocalizedString("unassignedParts", "");
            productionOrdersAvailable.IsReadOnly = true;
            // Rows here are ComponentView items. QueryAllowDrop on the assigned grid accepts only
            // that type.
            productionOrdersAvailable.Factory = () => ComponentView.GetUnassignedComponents();
            productionOrdersAvailable.AddRefreshButton();
            productionOrdersAvailable.AddRowCountLabel();
            productionOrdersAvailable.AllowGridViewsCustomization = true;
            productionOrdersAvailable.GridViewLayoutsKey = "GridViews_UnassignedParts";

            // A drop on this grid means "unassign": the handler takes AssignedComponentView rows
            // dragged from the assigned grid.
            productionOrdersAvailable.HandleDrop += ProductionOrdersAvailable_HandleDrop;
            // A drop is accepted only when an order is selected, that order is still in its
            // initial state, and at least one dragged row came from the assigned grid. The cast
            // assumes CurrentItem is a ProductionOrder whenever SelectedId has a value.
            productionOrdersAvailable.QueryAllowDrop += rows => productionOrdersGrid.SelectedId.HasValue && ((ProductionOrder)productionOrdersGrid.CurrentItem).IsInitialState && rows.OfType<AssignedComponentView>().Any();

            // Reloads the unassigned parts after rows are deleted in the order grid.
            productionOrdersGrid.AfterDelete += (s,e) => productionOrdersAvailable.RefreshData();

            //  Configure PartsAssignedToSelectedProductionOrder
            productionOrdersAssigned.AllowDragDrop = true;

            productionOrdersAssigned.SingleGridCaption = Languages.GetLocalizedString("assignedParts", "");
            productionOrdersAssigned.IsReadOnly = true;
            // "False" shows no rows until an order is chosen.
            // ProductionOrdersGrid_SelectionChanged then replaces it with a ProductionOrderId
            // filter.
            productionOrdersAssigned.Filter = "False";
            productionOrdersAssigned.Factory = () => AssignedComponentView.GetAssignedComponents();
            productionOrdersAssigned.AddRefreshButton();
            productionOrdersAssigned.AddRowCountLabel();
            productionOrdersAssigned.AllowGridViewsCustomization = true;
            productionOrdersAssigned.GridViewLayoutsKey = "GridViews_AssignedParts";

            productionOrdersAssigned.HandleDrop += ProductionOrdersAssigned_HandleDrop;
            // This mirrors the rule on the unassigned grid: the order must be selected and in its
            // initial state, and at least one dragged row must be a ComponentView from the
            // unassigned grid.
            productionOrdersAssigned.QueryAllowDrop += rows => productionOrdersGrid.SelectedId.HasValue && ((ProductionOrder)productionOrdersGrid.CurrentItem).IsInitialState && rows.OfType<ComponentView>().Any();

            //  Layout
            productionOrderLayouts.Filter = "False";
            productionOrderLayouts.GridViewLayoutsKey = "GridViews_Layouts";
            productionOrderLayouts.SingleGridCaption = Languages.GetLocalizedString("layouts", "");
            productionOrderLayouts.IsReadOnly = true;
            // The grid shows a LayoutView projection. The editor below receives the full Layout
            // entity loaded in the selection handler.
            productionOrderLayouts.Factory = () => Asms2DbContext.GetThreadContext().Set<Layout>().CreateProjection<LayoutView>();
            productionOrderLayouts.AddRefreshButton();
            productionOrderLayouts.AddRowCountLabel();
            productionOrderLayouts.AllowGridViewsCustomization = true;
            productionOrderLayouts.GridViewLayoutsKey = "GridViews_ProductionOrderLayouts";
            // The handler is async and runs on the UI thread. Only the database lookup is moved to
            // a worker thread.
            productionOrderLayouts.SelectionChanged += async (s, e) => 
            { 
                try
                {
                    int? id = productionOrderLayouts.SelectedId;

                    if(id != null)
                    {
                        // Single throws when no Layout has this id. The catch below reports that
                        // instead of letting it escape the event.
                        Layout layout = await Task.Run(() => Asms2DbContext.GetThreadContext().Set<Layout>().Single(x => x.Id == id.Value));


                        // Sets the editor's value to the loaded entity, and the editor's apply
                        // button later hands this object to SaveLayout.
                        editor.EditValue = layout;

                    }
                    else
                    {
                        editor.EditValue = null;
                    }
                    

                    


                    // A null id compares false here, so clearing the selection falls to "False".
                    // For example, id 7 gives the filter "IdLayout = 7".
                    if (id > 0)
                    {
                        productionOrderLayoutItems.Filter = "IdLayout = " + id;
                    }
                    else
                    {
                        productionOrderLayoutItems.Filter = "False";
                    }
                }
                catch (Exception ex)
                {
                     WpfHelpers.ProcessException(ex);
                }
            };


            // The items grid stays empty until a layout is chosen in the handler above.
            productionOrderLayoutItems.Filter = "False";
            productionOrderLayoutItems.SingleGridCaption = Languages.GetLocalizedString("layoutItems", "");
            productionOrderLayoutItems.IsReadOnly = true;
            productionOrderLayoutItems.Factory = () => Asms2DbContext.GetThreadContext().Set<ComponentItem>().CreateProjection<ComponentItemView>();
            productionOrderLayoutItems.AddRefreshButton();

            // Creates and saves a new order, then selects it by its new Id and resets the order
            // and unassigned grids. The returned localized text is the message the grid shows.
            productionOrdersGrid.AddButton(Languages.GetLocalizedString("createProductionOrderButton", "") , x =>
            {
                ProductionOrder po = Context.Create<ProductionOrder>();
                po.Notify("Name");

                po.Save();

                productionOrdersGrid.SelectedId = po.Id;
                productionOrdersGrid.Reset();
                productionOrdersAvailable.Reset();

                return Languages.GetLocalizedString("createSuccessPO", "");
            }, "Add");

            productionOrderLayoutItems.AddRowCountLabel();
            productionOrderLayoutItems.AllowGridViewsCustomization = true;
            productionOrderLayoutItems.GridViewLayoutsKey = "GridViews_ProductionOrderLayoutItems";

            // SaveLayout receives whatever value the editor currently holds.
            editor.AddButton(Languages.GetLocalizedString("applyButton", ""), x => SaveLayout(x), "Apply");

            // The reports menu may need rebuilding each time the control is loaded, depending on
            // the static flag.
            Loaded += LayoutProductionOrders_Loaded;

            // Runs last, so the action panel matches the stored settings before the control is
            // first shown.
            ApplySettings();
        }

        private void LayoutProductionOrders_Loaded(object sender, RoutedEventArgs e)
        {
            // upToDate is static, so once any instance has built at least one report button, no
            // instance rebuilds the menu on Loaded.
            if (!upToDate)
            {
                CreateReportsButton();
            }
        }

        /// <summary>
        /// Fills the reports submenu with one button per printable report for production orders.
        /// Each button prints the focused group, the selection or the current row of the order
        /// grid.
        /// </summary>
        void CreateReportsButton()
        {
            reportsButton.Content = "Reports";
            reportsButton.Items.Clear();
            // Single throws unless the cache holds exactly one property set whose Type is the
            // production-order load source.
            var propertySet = CacheFactory.Get<PropertySetTable>().Single(x => x.Type == (int)LoadSourceType.ProductionOrder);

            // Label reports, reports without a source and reports of other property sets are left
            // out.
            foreach (var item in CacheFactory.Get<Report>().Where(x => x.IsLabel == false && !string.IsNullOrWhiteSpace(x.ReportSource) && x.PropSetId == propertySet.Id))
            {
                Report rep = item;
                BarButtonItem b = new BarButtonItem();
                b.Content = rep.Name;
                b.ItemClick += async (s, e) =>
                {
                    // Shows the wait cursor, then awaits a short delay so the dispatcher can
                    // render it before the report work starts on the UI thread.
                    Cursor = Cursors.Wait;
                    await Task.Delay(100);
                    try
                    {
                        GridControl gridControl = productionOrdersGrid.GetCurrentGrid();

                        IList entities = null;
                        // When a group row is focused, the data rows that follow it in visible
                        // order are collected until the first row that is not a BusinessEntity,
                        // such as the next group row. For example, a group at visible index 3 with
                        // rows at 4, 5 and 6 and the next group at 7 yields rows 4 to 6.
                        if (gridControl.IsGroupRowHandle(gridControl.View.FocusedRowHandle))
                        {
                            entities = new List<Sydevan.Data.Business.BusinessEntity>();
                            for (int rh = gridControl.GetRowVisibleIndexByHandle(gridControl.View.FocusedRowHandle) + 1; gridControl.GetRow(gridControl.GetRowHandleByVisibleIndex(rh)) is Sydevan.Data.Business.BusinessEntity; rh++)
                            {
                                entities.Add((Sydevan.Data.Business.BusinessEntity)gridControl.GetRow(gridControl.GetRowHandleByVisibleIndex(rh)));
                            }
                        }
                        else if (gridControl.SelectedItems?.Count > 0)
                        {
                            // Otherwise the grid's multi-selection is used, then the single
                            // current item. If there is neither, an error is raised and shown by
                            // the catch.
                            entities = gridControl.SelectedItems;
                        }
                        else if (gridControl.CurrentItem != null)
                        {
                            entities = new List<Sydevan.Data.Business.BusinessEntity>() { (Sydevan.Data.Business.BusinessEntity)gridControl.CurrentItem };
                        }
                        else
                        {
                            throw new Exception("No selection");
                        }

                        // Reloads the report by Id from the thread context instead of printing the
                        // cached instance.
                        Report report = Asms2DbContext.GetThreadContext().Set<Report>().Single(x => x.Id == rep.Id);

                        ReportManager reportManager = new ReportManager(new ReportManager.ReportDesignObjects { rep = report });
                        
                        reportManager.LaunchReportInPrintPreview(entities);

                    }
                    catch (Exception ex)
                    {
                        WpfHelpers.ProcessException(ex);
                    }
                    finally
                    {
                        Cursor = Cursors.Arrow;
                    }
                    
                };

                reportsButton.Items.Add(b);
             // The flag is set inside the loop, so it becomes true only when at least one report
             // button is added. With no matching reports, every Loaded event rebuilds the menu.
             upToDate = true;
            }
        }

        /// <summary>
        /// Assigned in the constructor and toggled by OptimizeProductionOrder and
        /// RefreshOprimizeButton.
        /// </summary>
        BarButtonItem optimizeButton;

        /// <summary>
        /// Disables the button for the whole run so it cannot start twice. Pending edits are saved
        /// first, then the optimizer runs on a worker thread. It runs only for an order that has
        /// assigned components and is not already in COWIN_OPTIMIZED status; each other case only
        /// shows a warning.
        /// </summary>
        async Task<UserMessage> OptimizeProductionOrder()
        {
            optimizeButton.IsEnabled = false;

            try
            {
                // Saves grid edits before reading the order, so the optimizer sees the latest
                // stored data.
                await productionOrdersGrid.Save(false);

                // The cast relies on the button being enabled only while the current item is a
                // ProductionOrder.
                ProductionOrder po = (ProductionOrder)productionOrdersGrid.CurrentItem;

                if (po.HasAssignedComponents())
                {
                    if (po.StatusId != (int)ProductionOrder.Status.COWIN_OPTIMIZED)
                    {
                        await Task.Run(() => Cowin.OptimizeProductionOrder(po.Id));
                        productionOrdersGrid.RefreshData();
                    }
                    else
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("chosenPOAlreadyOptimized", ""));
                    }
                }
                else
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("chosenPOIsEmpty", ""));
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
            finally
            {
                // Re-enables the button from the current item whether the run succeeded, warned or
                // failed.
                RefreshOprimizeButton();
            }

            return (string)null;
        }

        /// <summary>
        /// Saves any BusinessEntity the editor holds. Only a Layout is reselected in the layouts
        /// grid and reported as saved.
        /// </summary>
        string SaveLayout(object x)
        {
            if(x is BusinessEntity)
            {
                ((BusinessEntity)x).Save();

                if(x is Layout)
                {
                    // Reselects the saved layout by Id before the refresh, so the grid returns to
                    // the same row.
                    productionOrderLayouts.SelectedId = ((Layout)x).Id;
                    productionOrderLayouts.RefreshData();

                    return Languages.GetLocalizedString("successSaveLayout", "");
                }
            }


            // A non-Layout entity is still saved above but ends here, as does a null or non-entity
            // value.
            return "w:" + Languages.GetLocalizedString("nothingToSave", "");
        }

        /// <summary>
        /// Unassigns the dropped rows from the selected order. This runs for drag and drop and is
        /// also called directly by the remove buttons after a successful import wizard.
        /// </summary>
        async void ProductionOrdersAvailable_HandleDrop(IList obj)
        {
            // The three grids involved are locked while the work runs, so the selection and the
            // row lists cannot change underneath it.
            productionOrdersAssigned.BeginLoading(Languages.GetLocalizedString("unassigning", ""));
            productionOrdersAssigned.IsEnabled = false;
            productionOrdersAvailable.IsEnabled = false;
            productionOrdersGrid.IsEnabled = false;

            try
            {
                await Task.Run(() =>
                {
                    // Only AssignedComponentView rows are passed, by Id. Other row types in the
                    // dropped list are ignored.
                    ComponentXProductionOrder.UnassignComponents(productionOrdersGrid.SelectedId.Value, obj.OfType<AssignedComponentView>().Select(x => x.Id).ToList());
                });
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }

            // The catch reports errors without rethrowing, so the grids are re-enabled and
            // reloaded after both success and failure.
            productionOrdersAvailable.IsEnabled = true;
            productionOrdersAssigned.IsEnabled = true;
            productionOrdersGrid.IsEnabled = true;

            productionOrdersAssigned.EndLoading();
            productionOrdersAvailable.RefreshData();
            productionOrdersAssigned.RefreshData();
        }

        /// <summary>
        /// Assigns the dropped rows to the selected order. This runs for drag and drop and is also
        /// called by the assign buttons after a successful import wizard.
        /// </summary>
        async void ProductionOrdersAssigned_HandleDrop(IList obj)
        {
            productionOrdersAssigned.BeginLoading(Languages.GetLocalizedString("assigning", ""));

            productionOrdersAvailable.IsEnabled = false;
            productionOrdersAssigned.IsEnabled = false;
            productionOrdersGrid.IsEnabled = false;

            try
            {
                await Task.Run(() =>
                {
                    // Only ComponentView rows from the unassigned grid are passed, by Id.
                    ComponentXProductionOrder.AssignComponents(productionOrdersGrid.SelectedId.Value, obj.OfType<ComponentView>().Select(x => x.Id).ToList());
                });
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }

            // The grids are re-enabled after both outcomes, because the catch above does not
            // rethrow.
            productionOrdersGrid.IsEnabled = true;
            productionOrdersAvailable.IsEnabled = true;
            productionOrdersAssigned.IsEnabled = true;

            productionOrdersAssigned.EndLoading();
            productionOrdersAvailable.RefreshData();
            productionOrdersAssigned.RefreshData();
        }

        /// <summary>
        /// The button is enabled only while a ProductionOrder is the current item of the order
        /// grid.
        /// </summary>
        void RefreshOprimizeButton()
        {
            optimizeButton.IsEnabled = productionOrdersGrid.CurrentItem is ProductionOrder;
        }

        /// <summary>
        /// With no order selected, GetValueOrDefault yields 0, so the filters become "IdPO = 0" and
        /// "ProductionOrderId = 0". For example, order 12 gives "ProductionOrderId = 12".
        /// </summary>
        void ProductionOrdersGrid_SelectionChanged(object sender, BusinessEntity e)
        {
            try
            {
                RefreshOprimizeButton();

                productionOrderLayouts.Filter = "IdPO = " + productionOrdersGrid.SelectedId.GetValueOrDefault();

                productionOrdersAssigned.Filter = "ProductionOrderId = " + productionOrdersGrid.SelectedId.GetValueOrDefault();
            }
            catch(Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        #region Grid Management Buttons
        /// <summary>
        /// Unassigns parts from the selected order, which must still be in its initial state. With
        /// ImportProfile3 set, the selected rows go through EditComponents and then the batch
        /// unassign. Otherwise the single current part gets a link saved with Remove set and no
        /// quantity.
        /// </summary>
        void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (productionOrdersGrid.SelectedId.HasValue)
                {
                    if(((ProductionOrder)productionOrdersGrid.CurrentItem).IsInitialState == false)
                    {
                        WpfHelpers.UIWarningPresenter(Languages.GetLocalizedString("mustBeInInitialState", ""));
                    }
                    else
                    {
                        // The profile path works on the grid's selected rows, while the fallback
                        // path uses only CurrentItem.
                        var rows = productionOrdersAssigned.GetCurrentGrid().GetSelectedRows();
                        if (LayoutProductionOrdersSettings.Instance.ImportProfile3 != null)
                        {
                            // EditComponents returns false for an empty selection or a cancelled
                            // wizard, and nothing is unassigned in either case. A profile value of
                            // 0 skips the wizard and unassigns right away.
                            if (EditComponents(rows, LayoutProductionOrdersSettings.Instance.ImportProfile3))
                            {
                                ProductionOrdersAvailable_HandleDrop(rows);
                            }
                        }
                        else
                        {
                            var av = productionOrdersAssigned.CurrentItem as AssignedComponentView;
                            if (av != null)
                            {
                                ComponentXProductionOrder cxpo = Context.Create<ComponentXProductionOrder>();
                                cxpo.Remove = true;
                                cxpo.IdPO = productionOrdersGrid.SelectedId.Value;
                                cxpo.IdComponent = av.Id;
                                
                                cxpo.Save();

                                productionOrdersAvailable.RefreshData();
                                productionOrdersAssigned.RefreshData();
                                
                                ApplicationManager.MainWindow.ShowSuccess("OK");

                            }
                            else
                            {
                                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("selectPart", "Please select a part"));
                            }
                        }
                    }
                }
                else
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("selectPO", "Please select a production order"));
                }

            }
            catch (Exception x)
            {
                ApplicationManager.ManageException(x);
            }
        }

        /// <summary>
        /// Like BtnRemove_Click, but it uses ImportProfile4. Without a profile, it asks how much of
        /// the current part to remove.
        /// </summary>
        void BtnRemoveStar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (productionOrdersGrid.SelectedId.HasValue)
                {
                    if (((ProductionOrder)productionOrdersGrid.CurrentItem).IsInitialState == false)
                    {
                        WpfHelpers.UIWarningPresenter(Languages.GetLocalizedString("mustBeInInitialState", ""));
                    }
                    else
                    {
                        var rows = productionOrdersAssigned.GetCurrentGrid().GetSelectedRows();
                        if (LayoutProductionOrdersSettings.Instance.ImportProfile4 != null )
                        {
                            if (EditComponents(rows, LayoutProductionOrdersSettings.Instance.ImportProfile4))
                            {
                                ProductionOrdersAvailable_HandleDrop(rows);
                            }
                        }
                        else
                        {

                            var av = productionOrdersAssigned.CurrentItem as AssignedComponentView;
                            if (av != null)
                            {
                                // The prompt defaults to the part's assigned quantity.
                                int? qty = Dialog.GetQuantity($"Quantity of `{av.Name}` (Id: {av.Id}) to remove", "Remove Quantity", av.Quantity);

                                // A null result or a value of zero or less saves nothing and shows
                                // no message.
                                if (qty != null && qty > 0)
                                {
                                    ComponentXProductionOrder cxpo = Context.Create<ComponentXProductionOrder>();
                                    cxpo.Remove = true;
                                    cxpo.Quantity = qty.Value;
                                    cxpo.IdPO = productionOrdersGrid.SelectedId.Value;
                                    cxpo.IdComponent = av.Id;

                                    cxpo.Save();

                                    productionOrdersAvailable.RefreshData();
                                    productionOrdersAssigned.RefreshData();

                                    ApplicationManager.MainWindow.ShowSuccess("OK");

                                }
                            }
                            else
                            {
                                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("selectPart", "Please select a part"));
                            }
                        }
                    }
                }
                else
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("selectPO", "Please select a production order"));
                }

            }
            catch (Exception x)
            {
                ApplicationManager.ManageException(x);
            }
        }

        /// <summary>
        /// Assigns parts to the selected order, which must be in its initial state. It uses
        /// ImportProfile1 and the unassigned grid's selection. Without a profile, it saves a link
        /// for the current part without setting Quantity or Remove.
        /// </summary>
        void BtnRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                if (productionOrdersGrid.SelectedId.HasValue)
                {
                    if (((ProductionOrder)productionOrdersGrid.CurrentItem).IsInitialState == false)
                    {
                        WpfHelpers.UIWarningPresenter(Languages.GetLocalizedString("mustBeInInitialState", ""));
                    }
                    else
                    {
                        // Rows come from the unassigned grid and go to the assign handler.
                        var rows = productionOrdersAvailable.GetCurrentGrid().GetSelectedRows();
                        if (LayoutProductionOrdersSettings.Instance.ImportProfile1 != null )
                        {
                            if (EditComponents(rows, LayoutProductionOrdersSettings.Instance.ImportProfile1))
                            {
                                ProductionOrdersAssigned_HandleDrop(rows);
                            }
                        }
                        else
                        {
                            var av = productionOrdersAvailable.CurrentItem as ComponentView;
                            if (av != null)
                            {
                                ComponentXProductionOrder cxpo = Context.Create<ComponentXProductionOrder>();
                                cxpo.IdPO = productionOrdersGrid.SelectedId.Value;
                                cxpo.IdComponent = av.Id;

                                cxpo.Save();

                                productionOrdersAvailable.RefreshData();
                                productionOrdersAssigned.RefreshData();

                                ApplicationManager.MainWindow.ShowSuccess("OK");


                            }
                            else
                            {
                                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("selectPart", "Please select a part"));
                            }
                        }
                    }
                }
                else
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("selectPO", "Please select a production order"));
                }

            }
            catch (Exception x)
            {
                ApplicationManager.ManageException(x);
            }
        }

        /// <summary>
        /// Like BtnRight_Click, but it uses ImportProfile2. Without a profile, it asks for a
        /// quantity, defaulting to the part's available quantity, and saves it with Remove set to
        /// false.
        /// </summary>
        void BtnRightStar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                if (productionOrdersGrid.SelectedId.HasValue)
                {
                    if (((ProductionOrder)productionOrdersGrid.CurrentItem).IsInitialState == false)
                    {
                        WpfHelpers.UIWarningPresenter(Languages.GetLocalizedString("mustBeInInitialState", ""));
                    }
                    else
                    {
                        var rows = productionOrdersAvailable.GetCurrentGrid().GetSelectedRows();
                        if (LayoutProductionOrdersSettings.Instance.ImportProfile2 != null)
                        {
                            if (EditComponents(rows, LayoutProductionOrdersSettings.Instance.ImportProfile2))
                            {
                                ProductionOrdersAssigned_HandleDrop(rows);
                            }
                        }
                        else
                        {
                            var av = productionOrdersAvailable.CurrentItem as ComponentView;
                            if (av != null)
                            {
                                int? qty = Dialog.GetQuantity($"Quantity of `{av.Name}` (Id: {av.Id}) to assign", "Assign Quantity", av.AvailableQuantity);

                                // Cancelling the prompt or entering zero or less leaves the order
                                // unchanged.
                                if(qty  != null && qty > 0)
                                {
                                    ComponentXProductionOrder cxpo = Context.Create<ComponentXProductionOrder>();
                                    cxpo.Quantity = qty.Value;
                                    cxpo.Remove = false;

                                    cxpo.IdPO = productionOrdersGrid.SelectedId.Value;
                                    cxpo.IdComponent = av.Id;

                                    cxpo.Save();

                                    productionOrdersAvailable.RefreshData();
                                    productionOrdersAssigned.RefreshData();

                                    ApplicationManager.MainWindow.ShowSuccess("OK");

                                }


                            }
                            else
                            {
                                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("selectPart", "Please select a part"));
                            }
                        }
                    }
                }
                else
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("selectPO", "Please select a production order"));
                }
            }
            catch (Exception x)
            {
                ApplicationManager.ManageException(x);
            }
        }

        /// <summary>
        /// Returns false for an empty list and true without a wizard when profileId is null or 0.
        /// Otherwise it shows an import wizard seeded with the first component and returns the
        /// dialog's result. Callers perform the assign or unassign only when this returns true.
        /// </summary>
        public static bool EditComponents(IList components, int? profileId)
        {
            if (components.Count == 0)
            {
                return false;
            }

            var ie = Context.Create<ImportExecution>();
            ie.EntityTypePrefix = typeof(Component).FullName + "[";
            ie.ProfilesHidden = true;
            // The execution is set up with hidden profiles and prototype-only mode before the
            // profile check. The profile id is applied only when one is given.
            ie.PrototypeOnly = true;

            if (profileId.GetValueOrDefault() == 0)
            {
                return true;
            }

            ie.ImportProfileId = profileId;

            // The Count check above still needs at least one BusinessEntity in the list, or First
            // throws.
            ie.Parameters.SetPrototype(components.OfType<BusinessEntity>().First().GetValue<int>("Id"));

            return Dialog.ShowWizardDialog(Wizard.CreateWizard(ie).EndWith(x =>
            {
                
                StringBuilder sb = new StringBuilder();

                // Each component is imported in turn with itself as the prototype, and each
                // preview is saved as it goes. An error on one component does not stop the others.
                foreach (BusinessEntity comp in components)
                {
                    x.Entity.Parameters.SetPrototype(comp.GetValue<int>("Id"));
                    ImportResults res = x.Entity.Preview();
                    res.Save();

                    var row = res.Rows.First();
                    // An error is collected only when the first result row has a message and its
                    // Id equals 0.
                    if (!string.IsNullOrWhiteSpace(row.ErrorMessage) && Equals(row.Id, 0))
                    {
                        sb.AppendLine(row.ErrorMessage);
                    }
                }

                if (sb.Length > 0)
                {
                    // All collected errors are raised as one exception, one message per line.
                    throw new Exception(sb.ToString());
                }

                return "Saved successfully";
            }));
            

            
        }

        #endregion

        /// <summary>
        /// A configurable BusinessEntity holding the panel's button flags and import profiles,
        /// persisted as one JSON ConfigurationSetting row named after the class. The class is
        /// abstract, so instances come from Context.Create or from JSON deserialized into the
        /// registered proxy type.
        /// </summary>
        public abstract class LayoutProductionOrdersSettings : BusinessEntity
        {
            public static string Key
            {
                get
                {
                    return nameof(LayoutProductionOrdersSettings);
                }
            }

            /// <summary>
            /// Looks up the row through the cache, then loads it by Id in a fresh context and marks
            /// it modified, or adds a new row when none exists. It writes the JSON of this instance
            /// and invalidates the cache so later Instance reads see it.
            /// </summary>
            public override int Save()
            {
                ConfigurationSetting setting = CacheFactory.Get<ConfigurationSetting>()
                    .Where(x => x.SettingName == Key).FirstOrDefault();

                using (Asms2DbContext rp = Asms2DbContext.CreateContext())
                {

                    if (setting != null)
                    {
                        setting = rp.Set<ConfigurationSetting>().Where(x => x.Id == setting.Id).FirstOrDefault();

                        rp.Entry(setting).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        // A new row gets the key as its name, with JSON format and the UI type.
                        setting = rp.AddNew<ConfigurationSetting>();
                        setting.SettingName = Key;
                        setting.SettingFormat = "JSON";
                        setting.SettingType = "UI";
                    }

                    setting.Settings = JsonConvert.SerializeObject(this);


                    rp.SaveChanges();

                    CacheFactory.Invalidate(setting);

                    // Returns 1 whenever SaveChanges does not throw.
                    return 1;
                }

            }

            /// <summary>
            /// Each read builds a new object from the cached JSON, so separate reads do not share
            /// edits. A missing or blank setting yields a fresh instance with the constructor's
            /// defaults.
            /// </summary>
            public static LayoutProductionOrdersSettings Instance
            {
                get
                {
                    LayoutProductionOrdersSettings instance = null;

                    var settings =
                        CacheFactory.Get<ConfigurationSetting>()
                        .Where(x => x.SettingName == Key).Select(x => x.Settings).FirstOrDefault();


                    if (!string.IsNullOrWhiteSpace(settings))
                    {
                        // The abstract class cannot be instantiated, so the JSON is read into the
                        // ProxyType registered for it.
                        instance = (LayoutProductionOrdersSettings)JsonConvert.DeserializeObject(settings, Context.GetRules<LayoutProductionOrdersSettings>().ProxyType);
                    }
                    else
                    {
                        instance = Context.Create<LayoutProductionOrdersSettings>();
                    }

                    return instance;
                }
            }

            /// <summary>
            /// Each profile becomes read-only while its matching button is hidden. Profile1 pairs
            /// with ShowRightButton, 2 with ShowRightPlusButton, 3 with ShowLeftButton and 4 with
            /// ShowLeftPlusButton.
            /// </summary>
            static LayoutProductionOrdersSettings()
            {
                Context.AddReadOnlyRule<LayoutProductionOrdersSettings>(x => x.ImportProfile1, x => !x.ShowRightButton, null);
                Context.AddReadOnlyRule<LayoutProductionOrdersSettings>(x => x.ImportProfile2, x => !x.ShowRightPlusButton, null);
                Context.AddReadOnlyRule<LayoutProductionOrdersSettings>(x => x.ImportProfile3, x => !x.ShowLeftButton, null);
                Context.AddReadOnlyRule<LayoutProductionOrdersSettings>(x => x.ImportProfile4, x => !x.ShowLeftPlusButton, null);
            }

            /// <summary>
            /// A new instance shows all four buttons.
            /// </summary>
            public LayoutProductionOrdersSettings()
            {
                ShowRightButton = true;
                ShowRightPlusButton = true;
                ShowLeftButton = true;
                ShowLeftPlusButton = true;
            }

            [Display(Name = "Show Right Button")]
            public virtual bool ShowRightButton { get; set; }


            [Display(Name = "Show Right Plus Button")]
            public virtual bool ShowRightPlusButton { get; set; }


            [Display(Name = "Show Left Button")]
            public virtual bool ShowLeftButton { get; set; }

            [Display(Name = "Show Left Plus Button")]
            public virtual bool ShowLeftPlusButton { get; set; }

            /// <summary>
            /// False only when all four buttons are hidden, and ApplySettings then removes the
            /// whole action panel.
            /// </summary>
            [Browsable(false)]
            public virtual bool ShowButtons
            {
                get
                {
                    return ShowLeftButton || ShowLeftPlusButton || ShowRightButton || ShowRightPlusButton;
                }
            }

            /// <summary>
            /// When null, BtnRight uses its single-part fallback. Lookup values come from
            /// ImportExecution.GetComponentProfiles.
            /// </summary>
            [AcceptNull]
            [Lookup(typeof(ImportExecution), nameof(ImportExecution.GetComponentProfiles))]
            [Display(Name = "Assign Profile")]
            public virtual int? ImportProfile1 { get; set; }

            [AcceptNull]
            [Lookup(typeof(ImportExecution), nameof(ImportExecution.GetComponentProfiles))]
            [Display(Name = "Assign Many Profile")]
            public virtual int? ImportProfile2 { get; set; }

            [AcceptNull]
            [Lookup(typeof(ImportExecution), nameof(ImportExecution.GetComponentProfiles))]
            [Display(Name = "Unassign Profile")]
            public virtual int? ImportProfile3 { get; set; }

            [AcceptNull]
            [Lookup(typeof(ImportExecution), nameof(ImportExecution.GetComponentProfiles))]
            [Display(Name = "Unassign Many Profile")]
            public virtual int? ImportProfile4 { get; set; }

        }

        /// <summary>
        /// Static, so one reports-menu build marks every instance of this control as up to date.
        /// </summary>
        public static bool upToDate = false;

        /// <summary>
        /// Edits a fresh settings object and saves it only if the dialog is confirmed.
        /// ApplySettings runs either way and reads the settings again from the cache, which Save
        /// has invalidated.
        /// </summary>
        public void Configure()
        {
            LayoutProductionOrdersSettings settings = LayoutProductionOrdersSettings.Instance;

            if (Dialog.ShowDialog("Configuration", settings, x => null, false))
            {
                settings.Save();
            }

            ApplySettings();
        }

        /// <summary>
        /// Panel membership is checked through Parent, so the panel is never removed twice or
        /// inserted twice. Each button's visibility is updated only while the panel is shown.
        /// </summary>
        void ApplySettings()
        {
            if (!LayoutProductionOrdersSettings.Instance.ShowButtons)
            {
                if (PanelActions.Parent != null)
                {
                    LayoutParts.Items.Remove(PanelActions);
                }
            }
            else
            {
                if (PanelActions.Parent == null)
                {
                    // The panel goes back at index 1 of LayoutParts.
                    LayoutParts.Items.Insert(1, PanelActions);
                }

                // BtnRight follows ShowRightButton, BtnRightStar follows ShowRightPlusButton, and
                // the Remove buttons follow the Left flags, matching the read-only rules on the
                // profiles.
                BtnRight.Visibility = LayoutProductionOrdersSettings.Instance.ShowRightButton ? Visibility.Visible : Visibility.Collapsed;
                BtnRightStar.Visibility = LayoutProductionOrdersSettings.Instance.ShowRightPlusButton ? Visibility.Visible : Visibility.Collapsed;
                BtnRemove.Visibility = LayoutProductionOrdersSettings.Instance.ShowLeftButton ? Visibility.Visible : Visibility.Collapsed;
                BtnRemoveStar.Visibility = LayoutProductionOrdersSettings.Instance.ShowLeftPlusButton ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
