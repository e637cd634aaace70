/*
 * A WPF control for maintaining the product group tree and the filter condition that decides which
 * products fall into each group. Picking a group in the selector turns on the edit buttons and
 * loads the group's saved condition into the formula editor. That condition can be tried against a
 * read-only product grid or saved onto the group's tree link. Adding, renaming and deleting write
 * through the data objects, invalidate the "ProductGroup" cache, bump the static version, mark
 * other layouts stale and reload the selector. The group list, the shared static reorder dialog
 * and the product grid are the state these handlers share.
 */
using System;
using System.Collections.Generic; 
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq; 
using Sydevan.UI;
using Sydevan.Asms2;
using Sydevan.Asms2.Localization; 
using Sydevan.Asms2.DataModelling; 
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Sydevan.Data.Cache;
using ASMS2.UI.Controls;
using Sydevan.UI.Modal;
using DevExpress.Data.Filtering;
using Sydevan.Data.Business; 
using Sydevan.Data.Dynamic;
using System.Linq.Expressions;

namespace ASMS2.UI
{
    /// <summary>
    /// Interaction logic for LayoutProductGroupsModeling.xaml
    /// </summary>
    public partial class LayoutProductGroupsModeling : UserControl
    {
        /// <summary>
        /// Static, so one counter is shared by every instance. It is incremented after each add,
        /// rename, delete and condition save, and only this class can change it.
        /// </summary>
        public static int ProductGroupsVersion { get; private set; }

        /// <summary>
        /// The group list last read from the cache by RefreshProductGroups and handed to the
        /// selector.
        /// </summary>
        List<ProductGroupTable> pgroups;
        /// <summary>
        /// Product properties, loaded once in the constructor from the "View_Product" data.
        /// </summary>
        List<ASMS2.BO.Property> productprops;
        /// <summary>
        /// Wires the button handlers and disables the group-specific buttons.
        /// ProdGroupSelector_SelectionChanged enables them once a group is selected. Any exception
        /// stops construction at the failing step and is reported through the main window.
        /// </summary>
        public LayoutProductGroupsModeling()
        {
            try
            {
                InitializeComponent();
                this.CustomView.Caption = Languages.GetLocalizedString("productGroups");
                this.PanelModelDetails.Caption = Languages.GetLocalizedString("productsInGroup");
                ProdGroupSelector.SelectionChanged += ProdGroupSelector_SelectionChanged;
                this.ButtonTestCondition.ItemClick += TestCondition;
                this.ButtonTestCondition.IsEnabled = false;
                this.ButtonSaveCondition.ItemClick += SaveCondition;
                this.ButtonSaveCondition.IsEnabled = false;
                this.ButtonAddSubgroup.ItemClick += AddSubgroup;
                this.ButtonAddSubgroup.IsEnabled = false;
                ButtonAddSubgroup.Content = Languages.GetLocalizedString("addSubGroupButton");
                ButtonDelGroup.Content = Languages.GetLocalizedString("deleteButton");
                ButtonRenameGroup.Content = Languages.GetLocalizedString("renameButton");
                ButtonReorderGroups.Content = Languages.GetLocalizedString("reorderButton");
                ButtonSaveCondition.Content = Languages.GetLocalizedString("saveConditionButton");
                ButtonSelectorRefresh.Content = Languages.GetLocalizedString("refreshButton");
                ButtonTestCondition.Content = Languages.GetLocalizedString("testConditionButton");

                // The reorder button is hidden, though its handler is still attached below.
                ButtonReorderGroups.IsVisible = false;
                this.ButtonDelGroup.ItemClick += RemoveGroup;
                this.ButtonDelGroup.IsEnabled = false;
                this.ButtonRenameGroup.ItemClick += RenameGroup;
                this.ButtonRenameGroup.IsEnabled = false;
                this.ButtonReorderGroups.ItemClick += ReorderGroups;
                this.ButtonSetGroupOrder.ItemClick += ButtonSetGroupOrder_ItemClick;


                this.ButtonSelectorRefresh.ItemClick += RefreshProductGroups;

                FormulaEdit.DefaultButtonClick += OpenFormulaEditor;
                this.FormulaEdit.IsEnabled = false;

                productprops = ClientSVC.ClientServiceManager.GetPropertiesFromData(ClientSVC.ClientServiceManager.GetData("View_Product", 1));

                UIConfigurationOptions.InitializeLayoutManager(DockManagerLayoutGroupProductGroups);
                // Loads the groups into the selector before the product grid below exists.
                RefreshProductGroups(ButtonSelectorRefresh, null);


                // The grid is created and assigned to the field inside the same expression, then
                // placed in the left panel.
                PanelLeftGrid.Children.Add(multigrid = new MultiGridEditor());

            // Each query comes from the current thread's data context with SetNoInclude applied to
            // Product.
            multigrid.Factory = () => Asms2DbContext.GetThreadContext().SetNoInclude<Product>();
                // A filter of "false" matches no rows, so the grid stays empty until a condition
                // is tested.
                multigrid.Filter = "false";

                multigrid.ResetLayoutInterceptor = LayoutGroups.LayoutProducts.ResetGridLayout;
                multigrid.IsReadOnly = true;
                // The three stock quantity columns are added explicitly to the grid's included
                // columns.
                multigrid.IncludeColumns.Add("Quantity");
                multigrid.IncludeColumns.Add("AvailableQuantity");
                multigrid.IncludeColumns.Add("ReservedQuantity");

                multigrid.AddRowCountLabel();
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

     
         

        /// <summary>
        /// Works only when the selected group has a Parent tree link. It copies that link's Id,
        /// ChildId and SeqNb into a new ProductGroupSequence, with a null SeqNb becoming 0, and
        /// shows it in a dialog. On confirm it saves and reloads the groups. Unlike the other
        /// edits, it does not invalidate the "ProductGroup" cache or bump ProductGroupsVersion.
        /// </summary>
        private void ButtonSetGroupOrder_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                var selectedGroup = this.ProdGroupSelector.SelectedProductGroup;
                if (selectedGroup != null && selectedGroup.Parent != null)
                {
                    var pg = Context.Create<ProductGroupSequence>();
                    pg.Id = selectedGroup.Parent.Id;
                    pg.ChildId = selectedGroup.Parent.ChildId;
                    pg.SeqNb = selectedGroup.Parent.SeqNb.GetValueOrDefault(); 

                    Dialog.ShowDialog<ProductGroupSequence>("Set sequence number", pg,
                        a =>
                        {
                            a.Save();
                            {
                                RefreshProductGroups(this.ButtonSelectorRefresh, null); 
                                return "OK";
                            }
                        }, false);
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }


        /// <summary>
        /// Deletes the selected group after a Yes/No confirmation. The group with Id 1 is refused
        /// by throwing, and the catch shows that message. ParentId is read before Delete so that,
        /// after the reload, the selection moves to the former parent.
        /// </summary>
        private void RemoveGroup(object sender, ItemClickEventArgs e)
        {
            try
            {
                ProductGroupTable pg = ProdGroupSelector.SelectedProductGroup;
                if (pg != null)
                {
                    if (DXMessageBox.Show(ApplicationManager.MainWindow, Languages.GetLocalizedString("deleteProductGroupAndSubGroups"),
                                                          Languages.GetLocalizedString("confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        string pgName = pg.Name;
                        int id = pg.ParentId;

                        if (pg.Id == 1)
                        {
                            throw new Exception(Languages.GetLocalizedString("errorDeleteRootGroup"));
                        }

                        pg.Delete();
                        // The cache is invalidated before RefreshProductGroups, because that
                        // method reads from the cache. Clearing reorderDialog makes the next
                        // reorder rebuild with the current groups.
                        CacheFactory.Invalidate("ProductGroup");
                        reorderDialog = null;
                        ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("productGroupDeleted"));
                        ProductGroupsVersion++;
                        LayoutLocations.ProductGroupsUpToDate = false;
                        RefreshProductGroups(ButtonSelectorRefresh, null);
                        ProdGroupSelector.SelectedProductGroupId = id;
                        LayoutGroupProduct.productGroupUpToDate = false;

                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// The dialog is built on first use and kept in the static field, so later calls show the
        /// same window again. After it closes, the groups are reloaded and the previously selected
        /// group is reselected by Id.
        /// </summary>
        private void ReorderGroups(object sender, ItemClickEventArgs e)
        {
            try
            {
                ProductGroupTable pg = ProdGroupSelector.SelectedProductGroup;

                if (reorderDialog == null)
                {
                    reorderDialog = new DXDialog(Languages.GetLocalizedString("reorderProductGroups"), DialogButtons.Ok, true);
                    ProductGroupsReorder groupsReorder = new ProductGroupsReorder();
                    groupsReorder.ProductGroups = CacheFactory.Get<ProductGroupTable>().ToList();
                    reorderDialog.Content = groupsReorder;
                    reorderDialog.SizeToContent = SizeToContent.Manual;
                    reorderDialog.Width = 600;
                    reorderDialog.Height = 700;
                    reorderDialog.ResizeMode = ResizeMode.CanResize;
                    reorderDialog.WindowStyle = WindowStyle.ToolWindow;
                    reorderDialog.Owner = ApplicationManager.MainWindow;
                    reorderDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                    // Closing is cancelled and the window only hidden, so the instance can be
                    // shown again instead of being disposed.
                    reorderDialog.Closing += (s, f) =>
                    {
                        f.Cancel = true;
                        reorderDialog.Visibility = Visibility.Hidden;
                    };
                }
                reorderDialog.ShowDialog();
                RefreshProductGroups(ButtonSelectorRefresh, null);
                if (pg != null)
                {
                    ProdGroupSelector.SelectedProductGroupId = pg.Id;
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Loads an editable copy of the selected group by Id and shows it in a dialog titled with
        /// the group's name in quotes. The callback saves it, clears the same caches and flags as a
        /// delete, reselects the group and returns the localized saved message.
        /// </summary>
        private void RenameGroup(object sender, ItemClickEventArgs e)
        {
            try
            {
                var pg = this.ProdGroupSelector.SelectedProductGroup;
                if (pg == null)
                    return;

                var prod = ProductGroupEdit.Get(pg.Id);
                Dialog.ShowDialog<ProductGroupEdit>(Languages.GetLocalizedString("editProductGroup") + " '" + pg.Name + "'", prod,
                    x =>
                    {
                        x.Save();
                        CacheFactory.Invalidate("ProductGroup");
                        reorderDialog = null;
                        ProductGroupsVersion++;
                        LayoutLocations.ProductGroupsUpToDate = false;
                        RefreshProductGroups(ButtonSelectorRefresh, null);
                        ProdGroupSelector.SelectedProductGroupId = pg.Id;
                        return Languages.GetLocalizedString("productGroupSaved");
                    }, false);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }


        /// <summary>
        /// Creates two rows: the group itself, then a tree link placing it under
        /// SelectedOriginalProductGroupId. Null or whitespace input does nothing, and the name is
        /// trimmed, so "  Tools " becomes "Tools".
        /// </summary>
        private void AddSubgroup(object sender, ItemClickEventArgs e)
        {
            try
            {
                string result = Utils.PromptForString(Languages.GetLocalizedString("addProductGroup"), Languages.GetLocalizedString("specifyProductGroupName"), "New Group Name");
                if (!(string.IsNullOrWhiteSpace(result)))
                {
                    result = result.Trim();
                    ProductGroupTable g = Context.Create<ProductGroupTable>();
                    g.Name = result;
                    g.Id = 0;
                    // The group is saved before the link because the link uses g.Id after this
                    // Save.
                    g.Save();
                    int id = this.ProdGroupSelector.SelectedOriginalProductGroupId;
                    ProductGroupTreeTable gt = Context.Create<ProductGroupTreeTable>();
                    // A new link starts with sequence 0 and empty criteria and SQL, so the new
                    // group has no condition yet.
                    gt.SeqNb = 0;
                    gt.Criteria = string.Empty;
                    gt.SqlWhere = string.Empty;
                    gt.Id = id;
                    gt.ChildId = g.Id;
                    gt.Save();
                    CacheFactory.Invalidate("ProductGroup");
                    reorderDialog = null;
                    ProductGroupsVersion++;
                    LayoutLocations.ProductGroupsUpToDate = false;
                    ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("productGroupAddedSuccess"));
                    RefreshProductGroups(ButtonSelectorRefresh, null);
                    ProdGroupSelector.SelectedProductGroupId = g.Id;
                }
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
            }
        }


        /// <summary>
        /// Previews a condition without saving it. SetCriteria is applied to the selected group
        /// with the editor's text, a null value becoming "", and the grid filter is generated from
        /// the group it returns. If there is no group, the filter falls back to "false" and the
        /// grid shows nothing.
        /// </summary>
        private void TestCondition(object sender, ItemClickEventArgs e)
        {
            var prodgroup = ProdGroupSelector.SelectedProductGroup;
            if (prodgroup != null)
            {
                prodgroup = prodgroup.SetCriteria((FormulaEdit.EditValue as string) ?? "");
            }

            if (prodgroup != null)
                multigrid.Filter = LayoutGroups.LayoutProducts.GenerateFilter(prodgroup);
            else
                multigrid.Filter = "false";

        }

        /// <summary>
        /// Blank input shows an error and saves nothing. Any exception, including an invalid
        /// condition rejected by CriteriaOperator.Parse, ends in the generic update error. The
        /// button is enabled only while a group is selected.
        /// </summary>
        private void SaveCondition(object sender, ItemClickEventArgs e)
        {
            try
            {
                string condition = FormulaEdit.EditValue as string;
                if (string.IsNullOrWhiteSpace(condition))
                {
                    ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorNoCondition"));
                    return;
                }

                // The condition is stored on the group's Parent tree link, not on the group row
                // itself.
                ProductGroupTreeTable pgtree = ProdGroupSelector.SelectedProductGroup.Parent;
                if (pgtree != null)
                {
                    // SaveState is called before any field is changed.
                    pgtree.SaveState();

                    CriteriaOperator crit = CriteriaOperator.Parse(condition);
                    pgtree.Criteria = condition;
                    try
                    {
                        // If the criteria cannot be translated to an MS SQL WHERE clause, the
                        // innermost exception is logged and SqlWhere is saved as an empty string.
                        // The Criteria text is still kept.
                        string where = CriteriaToWhereClauseHelper.GetMsSqlWhere(crit);
                        pgtree.SqlWhere = where;
                    }
                    catch (Exception ex)
                    {
                        while (ex.InnerException != null) ex = ex.InnerException;
                        ASMS2.Common.Logger.Error(ex);
                        pgtree.SqlWhere = "";
                    }
                    // Unlike add, rename and delete, this path neither invalidates the cache nor
                    // reloads the selector.
                    pgtree.Save();

                    ProductGroupsVersion++;
                    LayoutLocations.ProductGroupsUpToDate = false;


                    ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("productGroupUpdateSuccess"));
                }
            }
            catch
            {
                ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorUpdateProductGroupFail"));
            }
        }


        /// <summary>
        /// Static, so one dialog is shared by all instances. Add, rename and delete set it to null
        /// so it is rebuilt with a fresh group list.
        /// </summary>
        static DXDialog reorderDialog;
        private MultiGridEditor multigrid;

        /// <summary>
        /// Starts the editor from the group's saved Criteria, not from text typed but not yet
        /// saved. The product property names and types are packed into a DataPropertyInfo, attached
        /// to the button editor's Tag, and the same editor is passed to
        /// AdvancedExpressionEditor.Edit.
        /// </summary>
        private void OpenFormulaEditor(object sender, RoutedEventArgs e)
        {
            try
            {
                ProductGroupTable prodgrp = ProdGroupSelector.SelectedProductGroup;
                if (prodgrp != null)
                {
                    string initialValue = prodgrp.Criteria;


                    ButtonEdit be = sender as ButtonEdit;

                    var prodtype = Context.GetPersistentType<Product>();
                    // ToDictionary throws on duplicate property names, and that exception lands in
                    // the catch below.
                    DataPropertyInfo mgr = DataPropertyInfo.GetProperties(PropertySetTable.GetProductProperties().ToDictionary(x => x.Name, x => x.PropertyType));


                    mgr.UnboundExpression = initialValue;

                    be.Tag = mgr;
                    AdvancedExpressionEditor.Edit(be, forceshowadvanced: false, showunboundexpressions: true);
                }

            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// The '[' key (OemOpenBrackets) opens a non-modal product browser with one grid per
        /// product type, all excluding scrapped items. An "(all)" grid is added only when there is
        /// more than one type. For types 3 and 7, that gives "(all)" plus two grids with layout
        /// keys "Product_3" and "Product_7". base.OnKeyDown runs for every key.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.OemOpenBrackets)
            {
                var mgc = new MultiGridControl();

                // Distinct compares the anonymous TypeId/TypeName pairs by value. This query runs
                // once to list the types, and each grid runs its own query through its lambda.
                var all = Sydevan.Asms2.ItemLocation.ProductView.Query(noscrapped: true).Select(x=>new { x.TypeId, x.TypeName }).Distinct().ToList();

                if(all.Count>1)
                    mgc.AddGrid("(all)", () => Sydevan.Asms2.ItemLocation.ProductView.Query(noscrapped: true));
                foreach(var type in all)
                    mgc.AddGrid(type.TypeName, () => Sydevan.Asms2.ItemLocation.ProductView.Query(noscrapped: true, subproductTypeId: type.TypeId), "Product_"+type.TypeId);
                LayoutGroups.LayoutAbstractFinalProduct.ResetGridLayout(mgc);
                mgc.ResetLayoutInterceptor += LayoutGroups.LayoutAbstractFinalProduct.ResetGridLayout;
                Sydevan.UI.Modal.Dialog.ShowDialog("Products", mgc, modal: false);
            }
            base.OnKeyDown(e);
        }


        /// <summary>
        /// Reads the list from the cache, so callers invalidate it first when they need fresh data.
        /// It also flags two other layouts' product group data as out of date. The sender and event
        /// arguments are not used, which is why the code calls it directly with null.
        /// </summary>
        private void RefreshProductGroups(object sender, ItemClickEventArgs e)
        {
            try
            {
                pgroups = CacheFactory.Get<ProductGroupTable>().ToList();
                this.ProdGroupSelector.ProductGroups = pgroups;
                LayoutGroupProduct.productGroupUpToDate = false;
                LayoutGroups.LayoutProducts.productGroupUpToDate = false;
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Resets everything first: the grid is emptied, buttons are disabled and the editor is
        /// cleared. Controls are then re-enabled only for a non-null selection, so clearing the
        /// selection leaves them off.
        /// </summary>
        private void ProdGroupSelector_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<ProductGroupTable> e)
        {
            try
            {
                multigrid.Filter = "false";
                ButtonTestCondition.IsEnabled = false;
                ButtonSaveCondition.IsEnabled = false;
                ButtonAddSubgroup.IsEnabled = false;
                ButtonAddSubgroup.Content = "Add root group";
                ButtonDelGroup.IsEnabled = false;
                FormulaEdit.IsEnabled = false;
                FormulaEdit.EditValue = "";
                var pg = ProdGroupSelector.SelectedProductGroup;
                if (pg != null)
                {
                    // Setting the order needs a Parent tree link, so a group without one keeps
                    // that button disabled.
                    ButtonSetGroupOrder.IsEnabled = pg.Parent != null;
                    ButtonTestCondition.IsEnabled = true;
                    ButtonSaveCondition.IsEnabled = true;
                    ButtonAddSubgroup.Content = Languages.GetLocalizedString("addSubGroupButton");
                    ButtonAddSubgroup.IsEnabled = true;
                    ButtonRenameGroup.IsEnabled = true;
                    ButtonDelGroup.IsEnabled = true;
                    FormulaEdit.IsEnabled = true;
                    // The editor shows the saved criteria only when they are non-blank, and
                    // otherwise keeps the empty value set above.
                    if (!String.IsNullOrWhiteSpace(pg.Criteria))
                    {
                        FormulaEdit.EditValue = pg.Criteria;
                    }

                }
                else
                {
                    ButtonSetGroupOrder.IsEnabled = false;
                }

            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

    }

}
