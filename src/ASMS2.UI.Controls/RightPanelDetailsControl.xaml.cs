/*
 * Hosts the editable details panel for the row selected in a WorkSpace, and carries out apply,
 * copy, reset, delete, cancel and label printing for that row. CreateDetailsPanel is the entry
 * point: it checks the workspace, builds the control and its property layout group, wires the
 * action buttons for template or existing-record mode, then applies hide and read-only rules.
 * Editors are registered in EditControls with their BO.Property in Tag, and ComputeFormulas and
 * ComputeFormattingRules re-evaluate that metadata against WorkSpace.SelectedData. When the
 * control loads, it fetches label settings in the background to decide which print buttons are
 * enabled. Save and cancel outcomes reach the host through ItemUpdated and EditingCanceled.
 */
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.BO.Generic;
using ASMS2.Common;
using ASMS2.UI.Reports;
using DevExpress.Xpf.LayoutControl;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;

namespace ASMS2.UI.Controls
{
    /// <summary>
    /// Interaction logic for RightPanelDetailsControl.xaml
    /// </summary>
    public partial class RightPanelDetailsControl : UserControl
    {
        /// <summary>
        /// Set by CreateDetailsPanel from isUpdateAllowed.
        /// </summary>
        internal bool Editable { get; set; }
        /// <summary>
        /// HandleUpdate and HandleDelete cast this to the product or location-type manager to
        /// refresh the matching list after a change.
        /// </summary>
        internal LayoutGroupManagerBase LayoutGroupManager { get; set; }
        /// <summary>
        /// Raised only after a product update succeeds, carrying the product type and id.
        /// </summary>
        internal event EventHandler<AffectedItem> ItemUpdated;
        /// <summary>
        /// Raised by HandleCancel; the AffectedItem holds zero ids when no row is selected.
        /// </summary>
        internal event EventHandler<AffectedItem> EditingCanceled;

        /// <summary>
        /// Created in code rather than in XAML; HandleSelectPropSetName fills it with child product
        /// types and opens its popup.
        /// </summary>
        internal ComboBoxEdit cmbProductTypeName = new ComboBoxEdit();

        internal List<BO.Code> listProductTypeChildren;
        /// <summary>
        /// Label settings for the current metadata detail, ordered by Position; null when the
        /// lookup returns none.
        /// </summary>
        internal IOrderedEnumerable<BO.LabelSetting> PrintLabels;
        /// <summary>
        /// Label found from the selected row itself; if it is set, the plain Print and Preview
        /// buttons are enabled even when no label settings exist.
        /// </summary>
        internal BO.LabelSetting FallbackLabel;
        internal DevExpress.Xpf.Grid.GridControl ParentGrid;

        /// <summary>
        /// The workspace is stored as the DataContext. The setter pushes it to Fields and to each
        /// direct LayoutGroup child, so assigning the current value to itself again rebinds those
        /// groups.
        /// </summary>
        internal WorkSpace WorkSpace
        {
            get => DataContext as WorkSpace;
            set
            {
                DataContext = value;
                Fields.DataContext = value;
                foreach (var child in Fields.Children.OfType<LayoutGroup>())
                {
                    child.DataContext = value;
                }
            }
        }

        /// <summary>
        /// Holds the editors, with the BO.Property of each in Tag; ComputeFormattingRules compares
        /// their keys to column names such as Id and Name.
        /// </summary>
        private Dictionary<string, LayoutItem> propertySetPanels = new Dictionary<string, LayoutItem>();
        private Dictionary<string, BaseEdit> editcontrols = new Dictionary<string, BaseEdit>();
        internal Dictionary<string, BaseEdit> EditControls { get => editcontrols; set => editcontrols = value; }

        /// <summary>
        /// Built on first read and then cached, so later changes to the selected row's type do not
        /// rebuild the columns.
        /// </summary>
        internal DataTable CriteriaTable
        {
            get
            {
                if (criteriatable == null)
                {
                    criteriatable = new DataTable();
                    // One column per scalar property of the selected row's type. Key columns (Id,
                    // TypeId, ParentId, IsTemplate), property sets and properties typed as object
                    // are skipped.
                    foreach (var p in ClientSVC.ClientServiceManager.GetMetaDataFromData(WorkSpace.SelectedData, WorkSpace.SelectedData.GetIntOrZero("TypeId")).Properties)
                    {
                        if (!"Id".Eq(p.DBColumnName) && !"TypeId".Eq(p.DBColumnName) && !"ParentId".Eq(p.DBColumnName) && !"IsTemplate".Eq(p.DBColumnName) && p.IsPropertySet == false && p.NetType != typeof(object))
                        {
                            criteriatable.Columns.Add(p.DBColumnName, p.NetType);
                            if (p.IsNumeric) criteriatable.Columns[criteriatable.Columns.Count - 1].DefaultValue = 0; //a mai mult ?! tinem de default valoarea 0, apare in fata DevEx default 0001/01/01        
                        }
                    }
                }
                return criteriatable;
            }
        }
        #region Constructors
        /// <summary>
        /// Print buttons start disabled; RightPanelDetailsControl_Loaded enables them once it knows
        /// which labels exist. The Copy button starts hidden, and later code only changes its
        /// enabled state and caption.
        /// </summary>
        public RightPanelDetailsControl()
        {
            InitializeComponent();

            Info.Visibility = System.Windows.Visibility.Collapsed;
            HeaderActions.Visibility = System.Windows.Visibility.Collapsed;

            ButtonDelete.ItemClick += HandleDelete;
            ButtonUndo.ItemClick += HandleReset;
            ButtonPrint.ItemClick += HandlePrint;
            ButtonPrintPreview.ItemClick += HandlePrintPreview;
            ButtonCancel.ItemClick += HandleCancel;

            ButtonPrint.IsEnabled = false;
            ButtonPrintWithSelect.IsEnabled = false;
            ButtonPrintPreviewWithSelect.IsEnabled = false;
            ButtonPrintPreview.IsEnabled = false;
            ButtonPrintMore.IsEnabled = false;

            Loaded += RightPanelDetailsControl_Loaded;

            ButtonApply.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("applyButton", string.Empty);
            ButtonCancel.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("cancelButton", string.Empty);
            ButtonCopy.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("copyButton", string.Empty);
            ButtonCopy.IsVisible = false;
            ButtonDelete.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("deleteButton", string.Empty);
            ButtonPrint.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("printButton", string.Empty);
            ButtonPrintMore.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("moreButton", string.Empty);
            ButtonPrintPreview.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("previewButton", string.Empty);
            ButtonPrintPreviewWithSelect.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("previewWithSelectButton", string.Empty);
            ButtonPrintWithSelect.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("printWithSelectButton", string.Empty);
            ButtonUndo.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("resetButton", string.Empty);

            Info.Header = Sydevan.Asms2.Localization.Languages.GetLocalizedString("information", string.Empty);
            HeaderActions.Header = Sydevan.Asms2.Localization.Languages.GetLocalizedString("headerActions", string.Empty);
            ActionsGroup.Header = Sydevan.Asms2.Localization.Languages.GetLocalizedString("actions", string.Empty);            
            LabelsGroup.Header = Sydevan.Asms2.Localization.Languages.GetLocalizedString("labels", string.Empty);
        }

        /// <summary>
        /// ButtonCancel visibility is set before the null checks, so it is applied even when
        /// construction then throws for a missing workspace or entity.
        /// </summary>
        public RightPanelDetailsControl(WorkSpace ws, LayoutGroupManagerBase layoutmgr, bool showCancel = false)
            : this()
        {
            ButtonCancel.IsVisible = showCancel;

            if (ws == null) throw new ArgumentNullException(nameof(ws));
            if (ws.Entity == null) throw new ArgumentNullException("ws.Entity");
            // Failures while assigning the workspace are reported through ApplicationManager and
            // do not propagate, so the control can still be returned without its data context.
            try
            {
                WorkSpace = ws;
                this.LayoutGroupManager = layoutmgr;
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Returns at once when no workspace is bound yet. The workspace is read into a local
        /// before Task.Run because DataContext is a dependency property and can only be read on the
        /// UI thread.
        /// </summary>
        private async void RightPanelDetailsControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (WorkSpace == null) return;

            var workspace = WorkSpace;
            // Settings are ordered by Position inside the worker so that both print submenus list
            // labels in the same order.
            PrintLabels = await Task.Run(() =>
            {
                var settings = ReportsLogic.GetLabelSettings(workspace.MetaDataDetail.Id, true);
                if ((settings != null) && (settings.Count > 0))
                {
                    return settings.OrderBy(l => l.Position);
                }
                return null;
            });

            // A failed label lookup is swallowed and leaves FallbackLabel as it was; only the
            // print buttons are affected.
            try
            {
                FallbackLabel = ReportsLogic.FindLabel(WorkSpace.SelectedData);
            }
            catch
            {
            }
            if (FallbackLabel != null)
            {
                ButtonPrint.IsEnabled = true;
                ButtonPrintPreview.IsEnabled = true;
            }
            // With two or more labels, each submenu gets one item per label. The label goes in
            // Tag, so HandlePrint and HandlePrintPreview print that label and do not look one up.
            if ((PrintLabels != null) && (PrintLabels.Count() > 1))
            {
                ButtonPrintMore.IsEnabled = true;

                ButtonPrintWithSelect.IsEnabled = true;
                // Both submenus are cleared first because Loaded can fire again when the control
                // is re-added to the visual tree, and the items would otherwise be duplicated.
                ButtonPrintWithSelect.Items.Clear();
                ButtonPrintPreviewWithSelect.Items.Clear();
                foreach (var label in PrintLabels)
                {
                    var item = new BarButtonItem();
                    item.Content = label.Name;
                    item.Tag = label;

                    item.ItemClick += HandlePrint;
                    ButtonPrintWithSelect.Items.Add(item);
                }

                ButtonPrintPreviewWithSelect.IsEnabled = true;
                foreach (var label in PrintLabels)
                {
                    var item = new BarButtonItem();

                    item.Content = label.Name;
                    item.Tag = label;

                    item.ItemClick += HandlePrintPreview;
                    ButtonPrintPreviewWithSelect.Items.Add(item);
                }
            }
            // With exactly one label, the plain buttons are shown and enabled; they still resolve
            // their label through FindLabel, because their Tag is not set from PrintLabels here.
            if ((PrintLabels != null) && (PrintLabels.Count() == 1))
            {
                ButtonPrint.IsEnabled = true;
                ButtonPrint.IsVisible = true;

                ButtonPrintPreview.IsEnabled = true;
                ButtonPrintPreview.IsVisible = true;
            }
        }
       
        #endregion
        /// <summary>
        /// Wraps the selected row in a BO.Product only to pass its type and id to listeners; if no
        /// row is selected, null is passed and both ids stay zero.
        /// </summary>
        internal void HandleCancel(object sender, ItemClickEventArgs e)
        {
            try
            {
                BO.Product prod = null;
                if (WorkSpace.SelectedData != null)
                {
                    prod = new BO.Product(WorkSpace.SelectedData);
                }
                EditingCanceled?.Invoke(this, new AffectedItem(prod));
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Used by the plain Preview button and by each item in the select submenu. The item's
        /// LabelSetting is used when Tag holds one; otherwise the label is looked up from the
        /// selected row on a worker thread. The preview always shows one copy.
        /// </summary>
        internal async void HandlePrintPreview(object sender, ItemClickEventArgs e)
        {
            try
            {
                var button = sender as BarButtonItem;
                var data = WorkSpace.SelectedData;                                             
                var label = button.Tag as BO.LabelSetting ?? await Task.Run(() => ReportsLogic.FindLabel(data));
                var repman = new ReportManager(label);
                repman.LaunchLabelInPrintPreview(WorkSpace.MetaDataDetail.Id, WorkSpace.SelectedData, 1);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Same label choice as HandlePrintPreview; this handler prints one copy directly with no
        /// preview.
        /// </summary>
        internal async void HandlePrint(object sender, ItemClickEventArgs e)
        {
            try
            {
                var button = sender as BarButtonItem;                
                var data = WorkSpace.SelectedData;
                var label = button.Tag as BO.LabelSetting ?? await Task.Run(() => ReportsLogic.FindLabel(data));
                var repman = new ReportManager(label);
                repman.Print(WorkSpace.MetaDataDetail.Id, WorkSpace.SelectedData, 1);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Backs both Apply in template mode and Copy. The selected row is detached from the
        /// workspace, an accepted clone is made, every key starting with one of the listed prefixes
        /// (case-insensitive) is cleared, and Id is set to 0. The copy is then shown as a new
        /// record, and a later HandleUpdate treats it as an insert because its Id is 0. Nothing is
        /// saved here.
        /// </summary>
        internal void HandleCreate(object sender, System.Windows.RoutedEventArgs e)
        {
            var wd = WorkSpace.SelectedData;                       
            WorkSpace.SelectedData = null;

            List<string> barcodes = new List<string>() { "P16_", "P16x", "P7_", "P7x" };
            wd = wd.CloneAndAccept();
            // The matching keys are copied with ToList before values are written, because changing
            // a dictionary while enumerating its Keys throws.
            foreach (var key in wd.Keys.Where(x => barcodes.Any(y => x.StartsWith(y, StringComparison.InvariantCultureIgnoreCase))).ToList())
            {
                wd[key] = null;
            }
            wd["Id"] = 0;
            WorkSpace.SelectedData = wd;
            // Assigning the workspace to itself pushes it again to Fields and its groups so the
            // editors bind to the new row.
            WorkSpace = WorkSpace;

            var message = Sydevan.Asms2.Localization.Languages.GetLocalizedString("copied", string.Empty);
            ApplicationManager.MainWindow.ShowSuccess(message);
        }

        /// <summary>
        /// Does nothing beyond a warning when the row has no changes. Otherwise the row is
        /// validated and saved through the service call that matches the entity name; a save that
        /// succeeds refreshes the row and its list, and one notification reports the result.
        /// </summary>
        internal void HandleUpdate(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!WorkSpace.SelectedData.IsDirty)
                {
                    ApplicationManager.MainWindow.ShowWarning(Sydevan.Asms2.Localization.Languages.GetLocalizedString("warningNoChanges", string.Empty));
                    return;
                }

                bool allowUpdate = false;
                bool block_except_product = false;

                string message = "";
                //
                // luam outerdata ca sa putem procesa diverse proprietati calculabile
                BindingRow row = WorkSpace.SelectedData;

                row.Validate();  //aplica formule, proprietati calculate si proprietati ome                                
                // A row counts as new when Id is missing or 0; for a new row, Id is written as 0
                // and EndEdit commits the pending edit before the save.
                bool isInsert = row.GetIntOrZero("Id") == 0;
                if (isInsert)
                {
                    row["Id"] = 0;
                    row.EndEdit();
                }

                // The three entity checks are separate ifs, and the message from the last matching
                // branch is the one shown.
                if (EntityName.Product.ToString().Eq(WorkSpace.Entity.Name))
                {
                    allowUpdate = true;
                    var prod = new BO.Product(row);

                    // For each read-only property that has a formula and whose read-only condition
                    // is currently true, the formula is evaluated again. Only a non-blank string
                    // result is written back; numbers, nulls and blank strings leave the column
                    // unchanged.
                    foreach (var p in row.Properties)
                    {
                        if (p.HasReadOnlyCondition && !string.IsNullOrWhiteSpace(p.Formula) && (bool)ExtendedDataSet.Evaluator(p.ReadOnlyCondition, row))
                        {
                            var v = ExtendedDataSet.Evaluator(p.Formula, row);
                            if (v is string && (v as string).Trim().Length > 0)
                                row[p.DBColumnName] = v;
                        }
                    }

                    if (ClientSVC.ClientServiceManager.UpdateProduct(row))
                    {
                        message = "Product " + (string.IsNullOrWhiteSpace(prod.Name) ? "" : "'" + prod.Name + "' ") + "was changed";
                        block_except_product = true;
                        ItemUpdated?.Invoke(this, new AffectedItem(prod)); //for updating list view 
                    }
                    else
                    {
                        message = Sydevan.Asms2.Localization.Languages.GetLocalizedString("errorUpdateProductFail", string.Empty);
                    }

                }

                if (EntityName.Location.ToString().Eq(WorkSpace.Entity.Name))
                {
                    allowUpdate = true;
                    var name = row.GetStringOrEmpty("Name");
                    if (ClientSVC.ClientServiceManager.UpdateLocation(row))
                    {
                        message = "Location " + (string.IsNullOrWhiteSpace(name) ? "" : "'" + name + "' ") + "was changed";
                        block_except_product = true;
                        // Marks the cached location data as stale so it is reloaded next time it
                        // is used.
                        LayoutLocations.LocationsUpToDate = false;
                    }
                    else
                    {
                        message = Sydevan.Asms2.Localization.Languages.GetLocalizedString("errorUpdateLocationFail", string.Empty);
                    }

                }

                if (EntityName.Item.ToString().Eq(WorkSpace.Entity.Name))
                {
                    // The item save gets the row and an accepted clone of it. Its return value is
                    // not checked, so this branch always reports success.
                    ClientSVC.ClientServiceManager.UpdateItem(row, row.CloneAndAccept());
                    message = "Item was changed";
                    allowUpdate = true;
                    block_except_product = true;
                }

                if (!allowUpdate)
                {
                    message = "Entity " + WorkSpace.Entity.Name + " cannot be updated";
                }

                // Only after a save that succeeds. Product-type rows are read back by Id and
                // merged in, so later saves carry the stored timestamp fields, and then edit mode
                // is reopened. Other rows just commit and reopen edit mode.
                if (block_except_product)
                {
                    if (WorkSpace.Entity.IsProductType)
                    {
                        int productid = row.GetIntOrZero("Id");                       
                        // Single throws when the filter matches no row or more than one; the outer
                        // catch then reports it and no notification is shown.
                        var storedRow = ClientSVC.ClientServiceManager.GetProductsByFilter("Id = " + productid.ToString(), "").Single();
                        row.ImportRow(storedRow); //importam campurile de timestamp ca sa permitem apoi update fara conf lock. 
                        WorkSpace.SelectedData = row;
                        WorkSpace.SelectedData.BeginEdit();
                        ((LayoutGroupManager as LayoutGroupProductGroupManager).LayoutGroupProduct).RefreshData(productid);
                                                                        
                        // For a new product, the localized creation message replaces the changed
                        // message.
                        if (isInsert)
                        {
                            message = Sydevan.Asms2.Localization.Languages.GetLocalizedString("createProductSuccess", string.Empty);
                        }
                    }
                    else
                    {
                        WorkSpace.SelectedData.EndEdit();
                        WorkSpace.SelectedData.BeginEdit();
                    }

                }
                if (!string.IsNullOrWhiteSpace(message)) ApplicationManager.ShowNotification(message);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Products are deleted through the product layout group, which owns that list. Locations
        /// are deleted by id; the location-type list is refreshed with 0, and the location cache is
        /// marked stale. Any other entity raises NotSupportedException, which is reported through
        /// ApplicationManager like any other failure.
        /// </summary>
        private void HandleDelete(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (WorkSpace == null) throw new ArgumentNullException("WorkSpace");
                if (WorkSpace.Entity == null) throw new ArgumentNullException("Entity");
                if (WorkSpace.Entity.IsProductType)
                {
                    var prod = new BO.Product(WorkSpace.SelectedData);
                    (LayoutGroupManager as LayoutGroupProductGroupManager).LayoutGroupProduct.DeleteProduct(prod);
                }
                else if (WorkSpace.Entity.IsLocationType)
                {
                    ClientSVC.ClientServiceManager.DeleteRow("Location", WorkSpace.SelectedData.GetInt("Id"));
                    (LayoutGroupManager as LayoutGroupLocationTypeManager)?.LayoutGroupLocationType.RefreshData(0);
                    LayoutLocations.LocationsUpToDate = false;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Drops unsaved changes. The row is detached from the workspace while CancelEdit restores
        /// its values, then assigned back so the editors bind to the restored row, and BeginEdit
        /// opens a new edit so later changes are tracked again.
        /// </summary>
        private void HandleReset(object sender, RoutedEventArgs e)
        {
            try
            {
                var row = WorkSpace.SelectedData;
                WorkSpace.SelectedData = null;
                row.CancelEdit();
                WorkSpace.SelectedData = row;
                row.BeginEdit();
            }

            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        internal void HandleSelectPropSetName(object sender, RoutedEventArgs e)
        {
            try
            {

                // The combo is repopulated on each call, so it always reflects the current
                // children of the product-type metadata; it shows Name and returns Id.
                listProductTypeChildren = WorkSpace.MetadataProductTypes.GetListCodeOfChildren(WorkSpace.MetadataProductTypes);
                cmbProductTypeName.ItemsSource = listProductTypeChildren;
                cmbProductTypeName.DisplayMember = "Name";
                cmbProductTypeName.ValueMember = "Id";
                cmbProductTypeName.ShowPopup();
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }



        /// <summary>
        /// Appends to the Fields container; elements added after the workspace was assigned do not
        /// get its DataContext from the WorkSpace setter.
        /// </summary>
        public void Add(UIElement element)
        {
            Fields.Children.Add(element);
        }

        /// <summary>
        /// Info starts collapsed in the constructor and becomes visible only when a message is set.
        /// </summary>
        public void SetInfo(string message)
        {
            try
            {
                Info.Content = message;
                Info.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        public void SetHeaderActions(string Caption, UIElement control)
        {

            HeaderActions.Header = Caption;
            HeaderActions.Content = control;
            HeaderActions.Visibility = System.Windows.Visibility.Visible;

        }
        /// <summary>
        /// The colour is applied after the text, and it stays on the Info element for later calls
        /// that pass no colour.
        /// </summary>
        public void SetInfo(string message, System.Windows.Media.Color color)
        {
            this.SetInfo(message);
            Info.Foreground = new SolidColorBrush(color);
        }

        /// <summary>
        /// False when there is no workspace or no selected row.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return WorkSpace?.SelectedData?.IsDirty ?? false;
            }
        }

        /// <summary>
        /// Calculate all fields from property sets that are calculated 
        /// </summary>
        internal RightPanelDetailsControl ComputeFormulas(BaseEdit TriggeredBy = null)
        {
            try
            {
                // Recomputes every formula-backed editor except TriggeredBy, so the editor the
                // user just changed is not overwritten by its own formula. Editors with no
                // BO.Property in Tag are skipped.
                foreach (var editor in
                        EditControls.Where(x => x.Value != TriggeredBy).Select(x => x.Value.Tag as BO.Property)
                                    .Where(x => x != null && x.IsFormula))
                {
                    // An empty formula is only logged, and the loop moves on.
                    if (string.IsNullOrWhiteSpace(editor.Formula))
                    {
                        Logger.Info("Field for " + editor.Name + " has an empty formula");
                        continue; //no error message
                    }

                    var clc = EvaluateCondition(editor.Formula);
                    // The value is written only when it differs from the stored one and the row is
                    // in edit mode. EqualValueOrBothEmpty counts null and empty as equal, so a
                    // formula giving empty does not dirty a null column.
                    if (!SafeConvert.EqualValueOrBothEmpty(clc, WorkSpace.SelectedData[editor.DBColumnName]))
                    {
                        if (WorkSpace.SelectedData.IsEditing)
                        {
                            WorkSpace.SelectedData[editor.DBColumnName] = clc;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
            // Returns the control so calls can be chained, for example
            // ComputeFormulas().ComputeFormattingRules().
            return this;
        }

        /// <summary>
        /// Every formula and condition is evaluated against the currently selected row.
        /// </summary>
        private object EvaluateCondition(string scondition)
        {
            return ExtendedDataSet.Evaluator(scondition, WorkSpace.SelectedData);
        }

        /// <summary>
        /// Applies hide and read-only rules from each property's conditions to the current row.
        /// Whenever a condition's result is not a boolean, the element keeps its current state.
        /// </summary>
        internal RightPanelDetailsControl ComputeFormattingRules()
        {
            try
            {
                BO.Property p = null;
                // First pass: nested groups, two levels below Fields, that carry a Property in Tag
                // are shown or collapsed by its HideCondition.
                foreach (var lg in Fields.Children.OfType<LayoutGroup>().SelectMany(x => x.Children.OfType<LayoutGroup>()))
                {
                    var visible = true;
                    p = lg.Tag as BO.Property;
                    if (p != null)
                    {
                        var show = EvaluateCondition(p.HideCondition);
                        if (show is bool)
                        {
                            visible = !(bool)show;
                            lg.Visibility = (visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
                        }
                    }

                }

                // Second pass: editors for the key columns and Name are never hidden or locked by
                // conditions.
                foreach (var key in EditControls.Keys)
                {
                    if ("Id".Eq(key) || "Name".Eq(key) || "TypeId".Eq(key) || "TypeName".Eq(key) || "ParentId".Eq(key) || "IsTemplate".Eq(key))
                        continue;

                    var editControl = EditControls[key];

                    p = editControl.Tag as BO.Property;
                    if (p is null)
                    {
                        Logger.Info("Field for " + key + " does not have an associated Property in Tag");
                        continue; //no error message
                    }

                    var visible = true;
                    //
                    // deal with HideCondition
                    // 
                    if (p.HasHideCondition)
                    {
                        var show = EvaluateCondition(p.HideCondition);
                        if (show is bool)
                        {
                            visible = !(bool)show;
                            if (!(((BO.Property)editControl.Tag).IsPropertySet))
                            {
                                LayoutItem li = (LayoutItem)editControl.Parent;
                                li.Visibility = (visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
                            }
                        }
                    }
                    //
                    // deal with ReadOnlyCondition
                    // 
                    if (visible && p.HasReadOnlyCondition)
                    {
                        var ro = EvaluateCondition(p.ReadOnlyCondition);
                        if (ro is bool)
                        {
                            bool isReadOnly = (bool)ro;
                            editControl.EditMode = (isReadOnly ? DevExpress.Xpf.Editors.EditMode.InplaceInactive : DevExpress.Xpf.Editors.EditMode.Standalone);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
            return this;
        }

        /// <summary>
        /// Backing field for CriteriaTable; it stays null until the property is first read.
        /// </summary>
        private DataTable criteriatable;

        /// <summary>
        /// Returns null and builds nothing when metadata, the metadata detail, the entity or the
        /// selected row is missing. In template mode Apply creates a copy; otherwise Apply saves,
        /// and Undo, Copy and Delete are enabled. A MonitoringScope named after the metadata is
        /// created when none is passed in.
        /// </summary>
        internal static RightPanelDetailsControl CreateDetailsPanel(WorkSpace WorkSpace, LayoutGroupManagerBase LayoutGroupManager, bool isUpdateAllowed, bool isFromtemplate, bool hideEmptyFields = false, bool showCancel = false, MonitoringScope ms = null
            )
        {
            if (WorkSpace.MetaData == null) return null;
            if (WorkSpace.MetaDataDetail == null) return null;
            if (WorkSpace.Entity == null) return null;

            if (WorkSpace.SelectedData == null)
            {
                Logger.Debug("SelectedData is missing");
                return null;
            }
            //
            // update control with selected data
            // 
            if (ms == null) ms = new MonitoringScope(WorkSpace.MetaData.Name);

            WorkSpace.Properties = WorkSpace.MetaDataDetail.Properties;
            // A row without property metadata gets the detail's property list, and then
            // Validate(true) runs so calculated values are present before the editors bind.
            if (WorkSpace.SelectedData.Properties == null)
            {
                WorkSpace.SelectedData.Properties = WorkSpace.MetaDataDetail.Properties.ToList();
                WorkSpace.SelectedData.Validate(true);
            }

            var result = new RightPanelDetailsControl(WorkSpace, LayoutGroupManager, showCancel);
            result.Editable = isUpdateAllowed;
            var lg = new RightPanelLayoutGroupProperties(result).CreateLayoutGroup(ms);
            if (lg != null)
            {
                result.Add(lg);
                // The group is added after the constructor assigned the workspace, so the
                // WorkSpace setter never reached it and its DataContext is set here.
                lg.DataContext = WorkSpace;
            }

            if (!isUpdateAllowed)
            {
                result.ActionsGroup.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                result.ActionsGroup.Visibility = System.Windows.Visibility.Visible;
                // All actions start disabled, and only those valid for the chosen mode are
                // re-enabled below.
                result.ButtonApply.IsEnabled = false;
                result.ButtonCopy.IsEnabled = false;
                result.ButtonUndo.IsEnabled = false;
                result.ButtonDelete.IsEnabled = false;
            
                if (isFromtemplate)
                {
                    // In template mode, Apply builds an unsaved copy through HandleCreate; the
                    // user must apply again to store it.
                    result.ButtonApply.ItemClick += result.HandleCreate;
                    result.ButtonApply.IsEnabled = true;
                    if (EntityName.Product.ToString().Equals(WorkSpace.Entity.Name))
                    {
                        result.ButtonApply.Content = "Create " + WorkSpace.MetaData.Name;
                    }
                    if (EntityName.Location.ToString().Eq(WorkSpace.Entity.Name))
                    {
                        result.ButtonApply.Content = "Create " + WorkSpace.MetaData.Name;
                    }
                }
                else
                {
                    result.ButtonApply.ItemClick += result.HandleUpdate;
                    result.ButtonApply.IsEnabled = true;
                    result.ButtonUndo.IsEnabled = true;

                    result.ButtonCopy.IsEnabled = true;
                    result.ButtonCopy.ItemClick += result.HandleCreate;

                    result.ButtonDelete.IsEnabled = true;
                    if (EntityName.Product.ToString().Eq(WorkSpace.Entity.Name))
                    {
                        result.ButtonCopy.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("copyButton", string.Empty);
                        result.ButtonCopy.IsEnabled = true;

                        // Without the PRD_PRINTCOND module, product print buttons are hidden; the
                        // Loaded handler may still enable them, but they stay invisible.
                        if (!ApplicationManager.HasModule("PRD_PRINTCOND"))
                        {
                            result.ButtonPrint.IsVisible = false;
                            result.ButtonPrintPreview.IsVisible = false;
                        }
                    }

                    if (EntityName.Location.ToString().Eq(WorkSpace.Entity.Name))
                    {
                        result.ButtonCopy.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("copyButton", string.Empty);
                        result.ButtonCopy.IsEnabled = true;
                        result.ButtonCopy.IsEnabled = true;

                        // Without the LOC_ALLOWPRINT module, the whole labels group is collapsed
                        // for locations.
                        if (!ApplicationManager.HasModule("LOC_ALLOWPRINT"))
                        {
                            result.LabelsGroup.Visibility = Visibility.Collapsed;
                        }
                    }
                }

            }
            // Run once here so that hidden and read-only fields match the row before the panel is
            // first shown.
            result.ComputeFormattingRules();
            return result;
        }
        /// <summary>
        /// Identifies the changed record to event listeners by property-set (product type) id and
        /// item id.
        /// </summary>
        public class AffectedItem
        {
            private int PropertySetId;
            private int ItemId;

            public AffectedItem(int PropSetId, int ItemId)
            {
                PropertySetId = PropSetId;
                this.ItemId = ItemId;
            }
            /// <summary>
            /// A null product leaves both ids at 0.
            /// </summary>
            public AffectedItem(BO.Product prod)
            {
                if (prod != null)
                {
                    PropertySetId = prod.ProductTypeId;
                    ItemId = prod.Id;
                }
            }
        }
    }
}
