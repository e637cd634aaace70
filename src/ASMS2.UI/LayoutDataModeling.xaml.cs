/*
 * Provides a data-modeling screen: the user picks an entity kind from a combo box, picks a type of
 * that kind where one applies, and edits that type's properties, attributes, translations,
 * triggers, labels, reports and operation links. A change in EntitySelector runs RefreshModeler,
 * which resets the shared panels and calls the matching Load*Modeler. Each loader either adds a
 * lazily built QueryEdit selector or sets currenttypeid from a fixed property set, then calls
 * ReloadPropertiesGrid. That method fills the grid, sets currentpropset and enables buttons for
 * the active kind. The property editor's Apply, New and Delete buttons, plus the grid's delete
 * button, rely on currenttypeid and currentpropset, so a type must be loaded before they act.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Sydevan.Asms2;
using Sydevan.Asms2.DataModelling;
using Sydevan.Asms2.ImportExport;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Production;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;
using Sydevan.UI;
using Sydevan.UI.Modal;
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.BO.Validation;
using ASMS2.Common;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;

namespace ASMS2.UI;

/// <summary>
/// Interaction logic for LayoutDataModeling.xaml
/// </summary>
public partial class LayoutDataModeling : UserControl
{
    /// <summary>
    /// Id of the property set being modeled. Every selector handler and fixed loader writes it, and
    /// ReloadPropertiesGrid, SaveCurrentProperty and DeleteProperties read it. Values of zero or
    /// below mean no type is loaded, and the loaders for component, operation and machine types set
    /// it to -1 on purpose.
    /// </summary>
    int currenttypeid;
    /// <summary>
    /// Property set loaded by the last ReloadPropertiesGrid that had a positive type id. It is not
    /// cleared when the id drops to zero, so it can still hold the previous type's set. The New
    /// button and PropsGrid_SelectedItemChanged both use its Id.
    /// </summary>
    PropertySet currentpropset;
    /// <summary>
    /// Each selector below is created on the first load of its entity kind and then reused.
    /// RefreshModeler only removes it from SelectorPanel, so its event handler is attached exactly
    /// once.
    /// </summary>
    private QueryEdit ProductTypeSelector;
    private QueryEdit LocTypeSelector;
    private QueryEdit PropSetSelector;
    private QueryEdit CompTypeSelector;
    private QueryEdit OperTypeSelector;
    private QueryEdit MachineTypeSelector;
    /// <summary>
    /// Attribute editors for the EntityAttributes area. Only one sits there at a time, chosen by
    /// the active loader: production orders, property sets, product types and component types each
    /// have their own. Each has a fixed width of 500 and is left-aligned.
    /// </summary>
    private readonly ObjectEdit prodOrderAttrs = new() { Width = 500, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly ObjectEdit propSetAttrs = new() { Width = 500, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly ObjectEdit prodAttrs = new() { Width = 500, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly ObjectEdit componentTypeAttrs = new() { Width = 500, HorizontalAlignment = HorizontalAlignment.Left };
    /// <summary>
    /// The single property editor shown in PanelDetails. It is assigned inside the constructor's
    /// object initializer, which is why the field can be readonly. Its EditValue switches between a
    /// PropertyEdit taken from the grid, a new PropertyEdit from the New button, and null.
    /// </summary>
    private readonly ObjectEdit editor;

    /// <summary>
    /// Sets up captions, initial button states, event handlers and the editors' action buttons,
    /// then applies the license, which builds the list of available entity kinds. Buttons and tabs
    /// that depend on a loaded type start disabled or hidden. Later, RefreshModeler and the
    /// Load*Modeler methods switch them on.
    /// </summary>
    public LayoutDataModeling()
    {
        this.InitializeComponent();

        try
        {
            using (new MonitoringScope())
            {
                // Every change of entity kind goes through RefreshModeler, which tears down the
                // previous modeler's selector and panels before loading the new one.
                this.EntitySelector.EditValueChanged += (o, ev) => RefreshModeler();

                this.tabTranslations.Header = Languages.GetLocalizedString("translations", "");
                translationsEdit.VerticalAlignment = VerticalAlignment.Top;
                translationsEdit.HorizontalAlignment = HorizontalAlignment.Left;
                translationsEdit.Width = 600;
                // The translations Apply button validates the PropertySetTranslations object that
                // ReloadPropertiesGrid placed in translationsEdit's DataContext, then saves it. A
                // failed validation stops the save.
                translationsEdit.AddButton(Languages.GetLocalizedString("applyButton", ""), x => { Context.Validate(x); ((PropertySetTranslations)x).Save(); return "OK"; }, "Apply", false);

                this.tabProperties.Header = Languages.GetLocalizedString("properties", "");
                this.tabReports.Header = Languages.GetLocalizedString("reports", "");
                this.tabLabels.Header = Languages.GetLocalizedString("labels", "");
                this.EntitySelector.Content = Languages.GetLocalizedString("messageModeling", "");
                this.ButtonPropGridGoToParent.Content = Languages.GetLocalizedString("goToParent", "");
                this.ButtonPropGridRefresh.Content = Languages.GetLocalizedString("refreshPropGrid", "");
                this.ButtonPropDelete.Content = Languages.GetLocalizedString("deleteChosen", "");

                // The labels and reports tabs start hidden. Only the loaders that use them turn
                // them back on, and RefreshModeler hides them again on every change of entity
                // kind.
                this.tabLabels.Visibility = System.Windows.Visibility.Collapsed;
                this.tabReports.Visibility = System.Windows.Visibility.Collapsed;

                this.PropsGrid.SelectedItemChanged += this.PropsGrid_SelectedItemChanged;
                this.ButtonSelectorRefresh.Content = Languages.GetLocalizedString("refreshSelector", "");
                this.ButtonSelectorRefresh.ToolTip = Languages.GetLocalizedString("refreshSelector", "");
                this.ButtonPropGridRefresh.Content = Languages.GetLocalizedString("refreshPropGrid", "");
                this.ButtonPropGridRefresh.ToolTip = Languages.GetLocalizedString("refreshPropGrid", "");
                // The add button shows only with the module that allows adding product types.
                // ValidateAmountOfProductTypes then also limits it by the licensed number of
                // product types.
                this.ButtonSelectorAdd.IsVisible = ApplicationManager.HasModule("PRD_ADDPRDTYPE");
                this.ButtonSelectorAdd.Content = Languages.GetLocalizedString("addNewProductType", "");
                this.ButtonSelectorAdd.ToolTip = Languages.GetLocalizedString("addNewProductType", "");
                this.ButtonSelectorRename.Content = Languages.GetLocalizedString("renameProductType", "");
                this.ButtonSelectorRename.ToolTip = Languages.GetLocalizedString("renameProductType", "");
                this.tabMachineOperations.Header = Languages.GetLocalizedString("operations", "");
                this.tabMachineOperations.ToolTip = Languages.GetLocalizedString("operations", "");
                this.tabMachineOperations.Visibility = System.Windows.Visibility.Collapsed;
                this.tabComponentOperations.Header = Languages.GetLocalizedString("operations", "");
                this.tabComponentOperations.ToolTip = Languages.GetLocalizedString("operations", "");
                this.tabComponentOperations.Visibility = System.Windows.Visibility.Collapsed;
                // Rename and delete stay disabled until ReloadPropertiesGrid loads a type with a
                // positive id. The rename, delete and add buttons all branch on the current entity
                // kind.
                this.ButtonSelectorRename.IsEnabled = false;
                this.ButtonSelectorRename.IsVisible = true;
                this.ButtonSelectorRename.ItemClick += this.ButtonSelectorRename_ItemClick;
                this.ButtonSelectorDelete.IsEnabled = false;
                this.ButtonSelectorDelete.IsVisible = true;
                this.ButtonSelectorDelete.ItemClick += this.ButtonSelectorDelete_ItemClick;
                this.ButtonSelectorAdd.ItemClick += this.AddNewType_ItemClick;
                this.ButtonPropGridRefresh.ItemClick += this.RefreshPropertiesGrid;
                this.ButtonPropGridRefresh.IsEnabled = false;
                this.ButtonSelectorRefresh.ItemClick += this.RefreshSelector;
                this.ButtonPropGridGoToParent.IsEnabled = false;
                this.ButtonPropDelete.ItemClick += this.DeleteChosenProperties;
                this.ButtonPropDelete.IsVisible = false;
                this.ButtonPropDelete.IsEnabled = false;
                this.ButtonAddContainerType.ItemClick += this.ButtonAddContainerType_ItemClick;

                // The selector area starts empty and hidden. Each selector-based loader adds its
                // own QueryEdit and shows the bar.
                this.SelectorPanel.Children.Clear();
                this.SelectorBar.Visibility = System.Windows.Visibility.Collapsed;

                // Row 0 of the left grid holds EntityAttributes. Auto height makes it size to the
                // attribute editor. The item-location and location-type modelers set a height of
                // zero pixels to hide it.
                this.PanelLeftGrid.RowDefinitions[0].Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto);
                this.EntityAttributes.ClearAndAdd(this.prodAttrs);
                this.PanelLabels.Visibility = System.Windows.Visibility.Collapsed;
                this.tabReports.Visibility = System.Windows.Visibility.Collapsed;

                // Here the reports tab depends only on this module. RefreshModeler hides it again
                // as soon as an entity kind is chosen, and each loader then decides for itself.
                if (ApplicationManager.HasModule("PRD_MANRPT"))
                {
                    this.tabReports.Visibility = System.Windows.Visibility.Visible;
                }

                // CacheEditors is turned off on this editor. Translation editing in the property
                // editor is allowed only when the label-editing module is licensed.
                this.PanelDetails.Content = this.editor = new ObjectEdit
                {
                    CacheEditors = false,
                    TranslationsAllowed = ApplicationManager.HasModule("GEN_EDTLABELS")
                };

                // The Apply, New and Delete actions for single properties exist only with the
                // module that allows adding product attributes. Without it, the editor has no
                // buttons and can only display.
                if (ApplicationManager.HasModule("PRD_ADDPRDATTRIB"))
                {
                    // Apply saves only PropertyEdit values. SaveCurrentProperty runs
                    // asynchronously, so this returns an empty string straight away. The button's
                    // enabled state is bound to the edited object's CanEdit, and falls back to
                    // false when nothing is loaded or the path does not resolve.
                    editor.AddButton(Languages.GetLocalizedString("applyButton", ""), // "Apply"
                                    x =>
                                    {   // make a generic save
                                        if (x is PropertyEdit prop)
                                        {
                                            this.SaveCurrentProperty(prop);
                                        }
                                        return "";
                                    }, "Apply").SetBinding(System.Windows.Controls.ContentControl.IsEnabledProperty, new Binding("DataContext.CanEdit") { Source = editor, FallbackValue = false });

                    editor.AddButton(Languages.GetLocalizedString("newButton", ""),
                                    x =>
                                    {
                                        // A new property needs a loaded set and a positive type
                                        // id. Otherwise the editor is simply cleared.
                                        if (this.currentpropset != null && this.currenttypeid > 0)
                                        {
                                            var ps = CacheFactory.Get<PropertySetTable>(this.currenttypeid);
                                            this.PanelDetails.Caption = $"{Languages.GetLocalizedString("addNewPropFor", "")}: {ps.Translation}";
                                            // An Id of -1 marks an unsaved property. The Delete
                                            // button refuses it, and SaveCurrentProperty builds a
                                            // new Property for any Id that is not positive.
                                            var nextprop = PropertyEdit.Get(-1, this.currentpropset.Id);
                                            editor.IsReadOnly = false;
                                            editor.EditValue = nextprop;
                                        }
                                        else
                                        {
                                            editor.EditValue = null;
                                        }

                                        return "";
                                    }, "Add");

                    editor.AddButton(Languages.GetLocalizedString("deleteButton", ""), // "Delete"
                                    x =>
                                    {
                                        if (x is PropertyEdit editprop)
                                        {
                                            // Ids of zero or below have never been saved, so there
                                            // is nothing to delete. The warning text is returned
                                            // as the button's result.
                                            if (editprop.Id <= 0)
                                            {
                                                return Languages.GetLocalizedString("warningNewProp", "");
                                            }

                                            // The confirmation prompt inserts the property name
                                            // into the localized text through a {0} placeholder.
                                            // The doubled braces in the interpolated string become
                                            // a literal {0} for string.Format.
                                            if (DXMessageBox.Show(
                                                string.Format($"{Languages.GetLocalizedString("deletePropConfirmation", "")} {{0}}?", editprop.Name),
                                                Languages.GetLocalizedString("confirmation", ""),
                                                System.Windows.MessageBoxButton.YesNo,
                                                System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                                            {
                                                // A single property goes through the same path as a
                                                // grid multi-delete, including the import/export
                                                // mapping check.
                                                var ids = new List<int> { editprop.Id };
                                                return DeleteProperties(ids);
                                            }
                                        }
                                        return "";
                                    }, "Delete").SetBinding(System.Windows.Controls.ContentControl.IsEnabledProperty, new Binding("DataContext.CanEdit") { Source = editor, FallbackValue = false });
                }

                // The same save routine backs the Apply buttons on the property-set,
                // production-order and product attribute editors. The message is built from the
                // PropertySetEdit name after the save.
                propSetAttrs.AddButton(Languages.GetLocalizedString("applyButton", ""), // "Apply",
                            x =>
                            {
                                var propset = x as PropertySetEdit;
                                this.SaveCurrentPropertySet(propset);

                                return propset.Name + " was successfully saved";
                            }, "Apply", true);

                this.prodOrderAttrs.AddButton(Languages.GetLocalizedString("applyButton", ""), // "Apply",
                            x =>
                            {
                                var propset = x as PropertySetEdit;
                                this.SaveCurrentPropertySet(propset);

                                return propset.Name + " was successfully saved";
                            }, "Apply", true);

                this.prodAttrs.AddButton(Languages.GetLocalizedString("applyButton", ""), // "Apply",
                            x =>
                            {
                                var propset = x as PropertySetEdit;
                                this.SaveCurrentPropertySet(propset);

                                return propset.Name + " was successfully saved";
                            }, "Apply", true);

                // Component types are saved as their own entity rather than through
                // SaveCurrentPropertySet. The selector is refreshed afterwards so the new name can
                // be shown.
                componentTypeAttrs.AddButton(Languages.GetLocalizedString("applyButton", ""), // "Apply",
                            x =>
                            {
                                var cotype = x as ComponentType;
                                Context.Validate(cotype);
                                ((BusinessEntity)cotype).Save();
                                RefreshSelector(null, null);

                                return cotype.Name + " was successfully saved";
                            }, "Apply");

                // Opens GridEditDialog titled with the set name. Values other than a
                // PropertySetEdit raise an exception instead of opening the dialog.
                propSetAttrs.AddButton(Languages.GetLocalizedString("values", ""), // "Edit Values"
                            x =>
                            {
                                var propd = x as PropertySetEdit;
                                if (propd != null)
                                {
                                    string title = propd.Name;
                                    string message = "";
                                    int? height = null;
                                    // The dialog gets a one-element array: "Name" when the set has
                                    // HasName set to false, otherwise an empty string.
                                    string[] properties = { propd.HasName == false ? nameof(propd.Name) : "" };
                                    GridEditDialog.Edit(title, message, height, properties);
                                }
                                else
                                {
                                    throw new Exception("Property Set Was Not Found");
                                }

                                return "";
                            }, "Edit");

                propSetAttrs.EditValue = null;
                // Binds the editor's visibility to its own DataContext through the
                // VisibleWhenNotNull converter, so it is visible only while something is being
                // edited. Setting EditValue to null just before leaves it hidden at start.
                propSetAttrs.SetBinding(VisibilityProperty, new Binding("DataContext") { Source = propSetAttrs, FallbackValue = false, Converter = OneWayConverters.VisibleWhenNotNull });
                prodAttrs.EditValue = null;
                prodAttrs.SetBinding(VisibilityProperty, new Binding("DataContext") { Source = prodAttrs, FallbackValue = false, Converter = OneWayConverters.VisibleWhenNotNull });

                // This caption holds until a loader or ReloadPropertiesGrid replaces it with the
                // selected type's name.
                this.PanelModelDetails.Caption = $"{Languages.GetLocalizedString("productType", "")} - {Languages.GetLocalizedString("empty", "")}";

                this.DockManagerLayoutGroupDataModel.InitializeLayoutManager();

                // The license found and lost events may fire off the UI thread, so
                // Dispatcher.Invoke marshals ApplyLicense onto it. Every license change rebuilds
                // the entity list and re-evaluates whether the whole control is enabled.
                Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterFound += (x, y) => this.Dispatcher.Invoke(() => this.ApplyLicense());
                Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterLost += (x, y) => this.Dispatcher.Invoke(() => this.ApplyLicense());
                this.ApplyLicense();
            }
        }
        catch (Exception ex)
        {
            // If any step of setup throws, the remaining steps are skipped and the exception goes
            // to the application handler, so the control may be only partly configured.
            ApplicationManager.ManageException(ex);
        }
    }

    /// <summary>
    /// Deletes a batch of properties from the current type. First it finds import/export mappings
    /// that refer to each property by id, either in Expression or in Property. If any exist, the
    /// user must confirm the change to the affected profiles before those mappings are deleted.
    /// Each property is then deleted through PropertySets, caches are invalidated, the grid is
    /// reloaded and an audit entry is written. An empty string is returned on every path that does
    /// not throw.
    /// </summary>
    private string DeleteProperties(List<int> ids)
    {
        List<ImportExportMapping> matched = new();
        foreach (var id in ids)
        {
            // A mapping matches when its text contains "P" + id followed by "_" or "x". For id 42,
            // it matches "P42_" and "P42x". Each id runs its own query on the thread context, and
            // the results are added to the list.
            matched = matched.Concat(Asms2DbContext.GetThreadContext().Set<ImportExportMapping>().Where(y => y.Expression.Contains("P" + id + "_") || y.Expression.Contains("P" + id + "x") || y.Property.Contains("P" + id + "_") || y.Property.Contains("P" + id + "x"))).ToList();
        }

        // profileIds is a lazy sequence of distinct ids, so the profile query and Any below
        // re-enumerate the matched list.
        IEnumerable<int> profileIds = matched.Select(y => y.ProfileId).Distinct();
        var profiles = Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Where(y => profileIds.Contains(y.Id));
        string affectedProfileNames = "";
        // Builds one line per profile in the form "id : name", each preceded by a CRLF, for the
        // warning text.
        foreach (var p in profiles) affectedProfileNames += "\r\n" + p.Id.ToString() + " : " + p.Name;

        // With no matching mappings there is no prompt. Declining the prompt cancels the whole
        // batch, including the property deletions.
        if (profileIds.Any())
        {
            if (DXMessageBox.Show("Warning: the following Import/Export Profiles will be changed: " + affectedProfileNames, Languages.GetLocalizedString("confirmation", ""), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.Yes)
            {
                return "";
            }
            // Each mapping is attached to a new short-lived context, marked Deleted and saved on
            // its own. Every deletion is therefore committed separately.
            foreach (var m in matched)
            {
                using var context = Asms2DbContext.CreateContext();
                context.Entry(m).State = System.Data.Entity.EntityState.Deleted;
                context.SaveChanges();
            }
        }

        // Properties are removed one by one. If DeletePropertyOfPropertySet returns false, the
        // exception stops the loop: properties removed before that point stay deleted and the
        // later ones are left untouched.
        foreach (var id in ids)
        {
            if (PropertySets.DeletePropertyOfPropertySet(this.currenttypeid, id))
            {
                ClientSVC.ClientServiceManager.InvalidateCachedProperty(id);
                PropertySets.InvalidateCachedPropertySet(this.currenttypeid);
                // Reloads with -1. Only positive ids are selected after a reload, so no row is
                // selected.
                this.ReloadPropertiesGrid(-1);
                DAL.DAL_Audit.InsertAuditEntry(Environment.UserName, BO.EF.AuditEntryType.PropDelete, BO.EF.AuditEventSource.UI, id, null);
            }
            else
            {
                throw new InvalidOperationException(Languages.GetLocalizedString("errorCantDeleteProp", ""));
            }
        }

        ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("finishedDeleting", ""));
        return "";
    }

    /// <summary>
    /// Deletes all rows selected in the properties grid. Apart from the import/export warning,
    /// there is no confirmation. The grid is reloaded afterwards whatever the result.
    /// </summary>
    private void DeleteChosenProperties(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        var ids = this.PropsGrid.SelectedItems.Cast<PropertyView>().ToList().Select(x => x.Id).ToList();
        _ = this.DeleteProperties(ids);
        this.RefreshPropertiesGrid(null, null);
    }

    /// <summary>
    /// Runs at startup and on each license event. It rebuilds the entity list from the licensed
    /// modules and disables the whole control when the data-model management module is missing.
    /// </summary>
    private void ApplyLicense()
    {
        this.LoadAvailableModelers();

        // A label count of zero hides the labels tab, even though loaders may have shown it.
        if (ApplicationManager.NofModule("PRD_NOOFPRDLBL") == 0)
        {
            this.tabLabels.Visibility = System.Windows.Visibility.Collapsed;
        }

        this.IsEnabled = ApplicationManager.HasModule("GEN_MANDATAMODEL");
    }
    

    #region SELECTOR HELPERS

    /// <summary>
    /// The entity is identified by the localized text in the combo box, not by a key.
    /// </summary>
    private string SelectedEntity => (string)this.EntitySelector.EditValue;
    /// <summary>
    /// Each check compares the selection with the localized text for one entity kind, using the
    /// same keys as LoadAvailableModelers. Changing a key in one place without the other breaks the
    /// matching loader.
    /// </summary>
    private bool IsCurrentEntityProductTypes => $"{Languages.GetLocalizedString("productTypes", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntityLocationTypes => $"{Languages.GetLocalizedString("locationTypes", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntityPropertySets => $"{Languages.GetLocalizedString("propertySets", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntityItemLocation => $"{Languages.GetLocalizedString("itemLocation", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntitySalesOrder => $"{Languages.GetLocalizedString("salesOrders", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntityReservation => $"{Languages.GetLocalizedString("reservation", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntityAssembly => $"{Languages.GetLocalizedString("assembly", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntityLayouts => $"{Languages.GetLocalizedString("layouts", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntityProductionOrder => $"{Languages.GetLocalizedString("productionOrders", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntityComponentType => $"{Languages.GetLocalizedString("componentTypes", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntityOperationType => $"{Languages.GetLocalizedString("operationTypes", "")}".Eq(this.SelectedEntity);
    private bool IsCurrentEntityMachineType => $"{Languages.GetLocalizedString("machineTypes", "")}".Eq(this.SelectedEntity);

    #endregion

    #region MODELER LOAD METHODS

    /// <summary>
    /// Clears the combo box items and adds one localized entity name per licensed group. Product
    /// types and reservations need the product-type module, and the production module adds six
    /// kinds. Machine types are added only in development mode.
    /// </summary>
    private void LoadAvailableModelers()
    {
        var entities = new List<string>();
        var entityselectorsettings = (ComboBoxEditSettings)this.EntitySelector.EditSettings;
        entityselectorsettings.Items.Clear();

        if (ApplicationManager.HasModule("PRD_MANPRDTYPES"))
        {
            entities.Add(Languages.GetLocalizedString("productTypes", ""));
            entities.Add(Languages.GetLocalizedString("reservation", ""));
        }

        if (ApplicationManager.HasModule("GEN_MANPROPSET"))
        {
            entities.Add(Languages.GetLocalizedString("propertySets", ""));
        }

        if (ApplicationManager.HasModule("LOC_MANLOC"))
        {
            entities.Add(Languages.GetLocalizedString("locationTypes", ""));
        }

        if (ApplicationManager.HasModule("GEN_PRODUCTION"))
        {
            entities.Add(Languages.GetLocalizedString("salesOrders", ""));
            entities.Add(Languages.GetLocalizedString("productionOrders", ""));
            entities.Add(Languages.GetLocalizedString("layouts", ""));
            entities.Add(Languages.GetLocalizedString("assembly", ""));
            entities.Add(Languages.GetLocalizedString("componentTypes", ""));
            entities.Add(Languages.GetLocalizedString("operationTypes", ""));
            if (ApplicationManager.IsDevelopment)
            {
                entities.Add(Languages.GetLocalizedString("machineTypes", ""));
            }
        }

        // Sorting is done on the localized text, so the order of the list depends on the language.
        entities.Sort();
        entities.ForEach(a =>
        {
            entityselectorsettings.Items.Add(a);
        });
    }

    /// <summary>
    /// async void event reaction. It waits 100 ms before reading SelectedEntity. It then resets
    /// everything a previous modeler may have changed: operation tabs, the container button, the
    /// selector bar and panel, the labels and reports tabs, and the attribute area. Then it runs
    /// each loader whose localized name matches the selection.
    /// </summary>
    private async void RefreshModeler()
    {
        await Task.Delay(100);
        this.tabMachineOperations.Visibility = System.Windows.Visibility.Collapsed;
        this.tabComponentOperations.Visibility = System.Windows.Visibility.Collapsed;
        this.ButtonAddContainerType.IsVisible = false;
        this.SelectorBar.Visibility = System.Windows.Visibility.Collapsed;
        this.SelectorPanel.Children.Clear();
        this.tabLabels.Visibility = System.Windows.Visibility.Collapsed;
        this.tabReports.Visibility = System.Windows.Visibility.Collapsed;
        this.EntityAttributes.ClearAndAdd(null);

        // The checks are separate if statements, not an else chain. Only one loader runs as long
        // as the localized entity names differ from each other.
        if (this.IsCurrentEntityLocationTypes)
        {
            this.LoadLocationTypesModeler();
        }

        if (this.IsCurrentEntityProductTypes)
        {
            this.LoadProductTypesModeler();
        }

        if (this.IsCurrentEntityPropertySets)
        {
            this.LoadPropertySetsModeler();
        }

        if (this.IsCurrentEntityItemLocation)
        {
            this.LoadItemLocationModeler();
        }

        if (this.IsCurrentEntitySalesOrder)
        {
            this.LoadSalesOrdersModeler();
        }

        if (this.IsCurrentEntityReservation)
        {
            this.LoadReservationModeler();
        }

        if (this.IsCurrentEntityAssembly)
        {
            this.LoadAssemblyModeler();
        }

        if (this.IsCurrentEntityLayouts)
        {
            this.LoadLayoutsModeler();
        }

        if (this.IsCurrentEntityProductionOrder)
        {
            this.LoadProductionOrdersModeler();
        }

        if (this.IsCurrentEntityComponentType)
        {
            this.LoadComponentTypesModeler();
        }

        if (this.IsCurrentEntityOperationType)
        {
            this.LoadOperationTypesModeler();
        }

        if (this.IsCurrentEntityMachineType)
        {
            this.LoadMachineTypesModeler();
        }
    }

    /// <summary>
    /// Only affects the product-types entity. The add button stays visible while the module is
    /// licensed and the database holds fewer ProductForm sets than the licensed count. With a limit
    /// of 5 and 5 existing sets, the button is hidden. Any other entity kind leaves the button
    /// unchanged.
    /// </summary>
    private void ValidateAmountOfProductTypes()
    {
        if (this.IsCurrentEntityProductTypes)
        {
            if (ApplicationManager.HasModule("PRD_ADDPRDTYPE"))
            {
                // Counts from the database rather than the cache, so types added a moment ago are
                // included.
                if (Asms2DbContext.GetThreadContext().Set<PropertySetTable>().Where(x => x.Type == PropertySetType.ProductForm).Count() < ApplicationManager.NofModule("PRD_NOOFPRDTYPES"))
                {
                    this.ButtonSelectorAdd.IsVisible = true;
                    return;
                }
            }

            this.ButtonSelectorAdd.IsVisible = false;
        }
    }

    #endregion

    #region MODELER BUTTONS

    /// <summary>
    /// Creates a new location type through a dialog, and only with the container module. The dialog
    /// callback rejects a name already used by a cached Location set, then saves and records the
    /// new id. When the dialog reports success, the selector is refreshed and the new id is
    /// selected, which fires the selector handler and reloads the grid.
    /// </summary>
    private void ButtonAddContainerType_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        if (ApplicationManager.HasModule("LOC_ALLOWCONTAINER"))
        {
            var newType = Context.Create<CreateLocationType>();

            int newId = 0;
            if (Dialog.ShowDialog(Languages.GetLocalizedString("createTitleLocationType", ""), newType, x =>
            {
                // Name uniqueness is checked only among cached sets of type Location, using the Eq
                // helper on the names.
                if (CacheFactory.Get<PropertySetTable>().ToList().Where(y => y.Type == PropertySetType.Location).Any(y => y.Name.Eq(x.Name)))
                {
                    throw new ArgumentException($"A location type with name: {x.Name} already exists");
                }

                newId = ((BusinessEntity)x).Save();
                return $"{Languages.GetLocalizedString("createSuccessLocationType", "")}: {newType.Name}";
            }))
            {
                this.RefreshSelector(null, null);
                this.LocTypeSelector.EditValue = newId;
            }
        }
        else
        {
            ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorContainersNotAllowed", ""));
        }

    }

    /// <summary>
    /// Saves attribute changes for a property set. For Product and ProductForm types the user is
    /// first asked whether to update names, and the answer goes into forceSaveName. All other types
    /// pass false. The set is validated and saved, and the cached copy is invalidated only for
    /// Product sets. A null argument does nothing.
    /// </summary>
    private void SaveCurrentPropertySet(PropertySetEdit propertySetEdit)
    {
        if (propertySetEdit != null)
        {
            propertySetEdit.forceSaveName = (propertySetEdit.Type == PropertySetType.Product) || (propertySetEdit.Type == PropertySetType.ProductForm) ? Utils.PromptForConfirmation("Metadata", "Update names?") : false;
            Context.Validate(propertySetEdit);
            ((BusinessEntity)propertySetEdit).Save();
            if (propertySetEdit.Type == PropertySetType.Product)
            {
                PropertySets.InvalidateCachedPropertySet(propertySetEdit.Id);
            }
        }
    }

    /// <summary>
    /// Renames the currently loaded type. The entity kind decides the module that must be licensed,
    /// the dialog caption, and whether spaces are allowed (property sets only). Other kinds skip
    /// the module check and keep an empty caption and warning. An empty or whitespace answer does
    /// nothing. A name equal to the old one only shows a warning.
    /// </summary>
    private void ButtonSelectorRename_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        string caption = "";
        string warning = "";
        string currentname = "";
        bool allowspaces = false;

        if (this.IsCurrentEntityProductTypes)
        {
            if (ApplicationManager.HasModule("PRD_MANPRDTYPES"))
            {
                warning = Languages.GetLocalizedString("warningNoProductTypeSelected", "");
                caption = Languages.GetLocalizedString("renameTitleProductType", ""); //"Rename Product Type";
            }
            else
            {
                ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorCantManageProductTypes", ""));
                return;
            }
        }

        if (this.IsCurrentEntityLocationTypes)
        {
            if (ApplicationManager.HasModule("LOC_MANLOC"))
            {
                warning = Languages.GetLocalizedString("warningNoLocationTypeSelected", "");
                caption = Languages.GetLocalizedString("renameTitleLocationType", "");
            }
            else
            {
                ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorCantManageLocationTypes", ""));
                return;
            }
        }

        if (this.IsCurrentEntityPropertySets)
        {
            if (ApplicationManager.HasModule("GEN_MANPROPSET"))
            {
                warning = Languages.GetLocalizedString("warningNoPropertySetSelected", "");
                caption = Languages.GetLocalizedString("renameTitlePropertySet", "");
                allowspaces = true;
            }
            else
            {
                ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorCantManagePropertySets", ""));
                return;
            }
        }

        // The lookup by currenttypeid returns null when no type is loaded (id 0 or -1), which
        // shows the warning instead of the dialog.
        var propertySet = CacheFactory.Get<PropertySetTable>().FirstOrDefault(x => x.Id == this.currenttypeid);
        if (propertySet == null)
        {
            ApplicationManager.MainWindow.ShowWarning(warning);
            return;
        }

        currentname = propertySet.Name;

        string newname = Dialog.GetString(Languages.GetLocalizedString("renameText", ""), caption, currentname, allowspaces);
        if (!string.IsNullOrWhiteSpace(newname))
        {
            if (newname.Eq(currentname))
            {
                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("sameNameNoChange", ""));
                return;
            }

            try
            {
                // The rename changes the cached PropertySetTable instance and saves it. The
                // selector and the grid are then refreshed so the new name appears.
                propertySet.Name = newname;
                ((BusinessEntity)propertySet).Save();
                this.RefreshSelector(null, null);
                this.ReloadPropertiesGrid();
                ApplicationManager.MainWindow.ShowSuccess(string.Format($"{Languages.GetLocalizedString("successfulRename", "")} {{0}} {Languages.GetLocalizedString("to", "")} {{1}}", currentname, newname));
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }
    }

    /// <summary>
    /// Deletes the currently loaded type. The module is checked for product types, location types
    /// and property sets. The property set cache is invalidated first. A type that still owns
    /// properties is refused. After confirmation, the set is deleted, currenttypeid is reset to 0
    /// and the grid reloads empty.
    /// </summary>
    private void ButtonSelectorDelete_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        try
        {
            string caption = "";
            string warning = "";
            string success = "";

            if (this.IsCurrentEntityProductTypes)
            {
                if (ApplicationManager.HasModule("PRD_MANPRDTYPES"))
                {
                    warning = Languages.GetLocalizedString("warningNoProductTypeSelected", "");
                    caption = Languages.GetLocalizedString("productType", "");
                    success = Languages.GetLocalizedString("deleteSuccessProductType", "");
                }
                else
                {
                    ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorCantDeleteProductType", ""));
                    return;
                }
            }

            if (this.IsCurrentEntityLocationTypes)
            {
                if (ApplicationManager.HasModule("LOC_MANLOC"))
                {
                    warning = Languages.GetLocalizedString("warningNoLocationTypeSelected", "");
                    caption = Languages.GetLocalizedString("locationType", "");
                    success = Languages.GetLocalizedString("deleteSuccessLocationType", "");
                }
                else
                {
                    ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorCantDeleteLocationType", ""));
                    return;
                }
            }

            if (this.IsCurrentEntityPropertySets)
            {
                if (ApplicationManager.HasModule("GEN_MANPROPSET"))
                {
                    warning = Languages.GetLocalizedString("warningNoPropertySetSelected", "");
                    caption = Languages.GetLocalizedString("propertySet", "");
                    success = Languages.GetLocalizedString("deleteSuccessPropertySet", "");
                }
                else
                {
                    ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorCantDeletePropertySet", ""));
                    return;
                }
            }

            //Re-verificar cache.
            CacheFactory.Invalidate<PropertySetTable>();

            //Comprobar si tiene propiedades.
            if (CacheFactory.Get<Asms2Property>().Any(x => x.PropertySetId == this.currenttypeid))
            {
                ApplicationManager.MainWindow.ShowError("You must first delete the properties of this entity type!");
                return;
            }

            // Runs after the invalidation above, so the lookup reads fresh property set data.
            var propertySet = CacheFactory.Get<PropertySetTable>().FirstOrDefault(x => x.Id == this.currenttypeid);
            if (propertySet == null)
            {
                ApplicationManager.MainWindow.ShowWarning(warning);
                return;
            }

            string name = propertySet.Name;

            if (Utils.PromptForConfirmation(string.Format(caption), string.Format($"{Languages.GetLocalizedString("deleteText", "")} : {{0}}", name)))
            {
                PropertySets.DeletePropertySet(this.currenttypeid);
                // Resetting to 0 before the reload makes ReloadPropertiesGrid clear the grid
                // instead of loading the deleted set.
                this.currenttypeid = 0;
                this.RefreshSelector(null, null);
                this.ReloadPropertiesGrid();
                ApplicationManager.MainWindow.ShowSuccess(string.Format($"{success} : {{0}}", name));
            }

            // Runs whether or not the user confirmed, so the add button reflects the current
            // product type count.
            this.ValidateAmountOfProductTypes();
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }

    /// <summary>
    /// Also called with null arguments after any create, rename, delete or save. It resets the
    /// component, operation or machine type cache only when that kind is active. For any other
    /// entity kind the call changes nothing.
    /// </summary>
    private void RefreshSelector(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        if (this.IsCurrentEntityComponentType)
        {
            CacheFactory.GetCache<ComponentType>().Reset();
        }

        if (this.IsCurrentEntityOperationType)
        {
            CacheFactory.GetCache<OperationType>().Reset();
        }

        if (this.IsCurrentEntityMachineType)
        {
            CacheFactory.GetCache<MachineType>().Reset();
        }
    }

    private void RefreshPropertiesGrid(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        this.ReloadPropertiesGrid();
    }

    /// <summary>
    /// Adds a type of the active entity kind. Each branch opens a creation dialog whose callback
    /// saves and stores the new id. On success, the selector is refreshed and the new id is
    /// selected, which triggers the selector handler. Component, operation and machine types use
    /// dedicated PropertySetTable factory methods. Property sets and product types go through the
    /// validators below.
    /// </summary>
    private void AddNewType_ItemClick(object? sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        if (this.IsCurrentEntityComponentType)
        {
            var newType = Context.Create<CreatePropertySet>();

            int newId = 0;
            if (Dialog.ShowDialog(Languages.GetLocalizedString("createTitleComponentType", "New Component Type"), newType, x =>
            {
                newId = PropertySetTable.CreateComponentType(newType.Name).Id;
                return $"{Languages.GetLocalizedString("createSuccessComponentType", "")}: {newType.Name}";
            }))
            {
                this.RefreshSelector(null, null);
                this.CompTypeSelector.EditValue = newId;
            }
        }

        if (this.IsCurrentEntityOperationType)
        {
            var newType = Context.Create<CreatePropertySet>();

            int newId = 0;
            if (Dialog.ShowDialog(Languages.GetLocalizedString("createTitleOperationType", "New Operation Type"), newType, x =>
            {
                newId = PropertySetTable.CreateOperationType(newType.Name).Id;
                return $"{Languages.GetLocalizedString("createSuccessOperationType", "")}: {newType.Name}";
            }))
            {
                this.RefreshSelector(null, null);
                this.OperTypeSelector.EditValue = newId;
            }
        }

        if (this.IsCurrentEntityMachineType)
        {
            var newType = Context.Create<CreatePropertySet>();

            int newId = 0;
            if (Dialog.ShowDialog(Languages.GetLocalizedString("createTitleMachineType", "New Machine Type"), newType, x =>
            {
                newId = PropertySetTable.CreateMachineType(newType.Name).Id;
                return $"{Languages.GetLocalizedString("createSuccessMachineType", "")}: {newType.Name}";
            }))
            {
                this.RefreshSelector(null, null);
                this.MachineTypeSelector.EditValue = newId;
            }
        }

        if (this.IsCurrentEntityPropertySets)
        {
            var newType = Context.Create<CreatePropertySet>();

            int newId = 0;
            if (Dialog.ShowDialog(Languages.GetLocalizedString("createTitlePropertySet", ""), newType, x =>
            {
                newId = this.ValidateNewPropertySet(newType);
                return $"{Languages.GetLocalizedString("createSuccessPropertySet", "")}: {newType.Name}";
            }))
            {
                this.RefreshSelector(null, null);
                this.PropSetSelector.EditValue = newId;
            }
        }

        if (this.IsCurrentEntityProductTypes)
        {
            var newType = Context.Create<CreateProductType>();

            int newId = 0;
            // The product type callback catches its own exceptions, shows them and returns null
            // instead of a message.
            if (Dialog.ShowDialog(Languages.GetLocalizedString("createTitleProductType", ""), newType, x =>
            {
                try
                {
                    newId = this.ValidateNewProductType(newType);
                    return $"{Languages.GetLocalizedString("createSuccessProductType", "")}: {newType.Name}";
                }
                catch (Exception ex)
                {
                    ApplicationManager.ManageException(ex);
                }

                return null;
            }))
            {
                this.RefreshSelector(null, null);
                this.ProductTypeSelector.EditValue = newId;

                // Besides selecting the new id, the product type branch sets currenttypeid and
                // reloads the grid directly.
                this.currenttypeid = newId;
                this.ReloadPropertiesGrid();
            }
        }

        // Runs after every add attempt, so reaching the license limit hides the add button
        // straight away.
        this.ValidateAmountOfProductTypes();
    }

    /// <summary>
    /// Used inside the creation dialog's callback, so each exception it throws reaches the dialog.
    /// The name must not be blank and must not exactly equal the name of any cached property set,
    /// whatever its type. The module must be licensed. The type is then forced to Product before
    /// saving, and the new id is returned.
    /// </summary>
    private int ValidateNewPropertySet(CreatePropertySet createpropertyset)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(createpropertyset.Name))
            {
                throw new ArgumentException(Languages.GetLocalizedString("errorNoName", ""));
            }

            if (CacheFactory.Get<PropertySetTable>().Any(x => x.Name == createpropertyset.Name))
            {
                throw new ArgumentException($"{Languages.GetLocalizedString("errorPropertySetWithNameExists", "")}: {createpropertyset.Name}");
            }

            if (ApplicationManager.HasModule("GEN_MANPROPSET"))
            {
                createpropertyset.Type = PropertySetType.Product;
                // Save the data only if the name is OK!
                return ((BusinessEntity)createpropertyset).Save();
            }
            else
            {
                throw new Exception(Languages.GetLocalizedString("errorAddPropertySetNotAllowed", ""));
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Checks the product type before saving: the name is not blank, a parent ProductId is set, no
    /// cached property set has exactly that name, and the number of ProductForm sets in the
    /// database is still below the licensed maximum. It returns the id produced by Save. With a
    /// limit of 3 and 3 existing, it throws instead.
    /// </summary>
    private int ValidateNewProductType(CreateProductType createproducttype)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(createproducttype.Name))
            {
                throw new ArgumentException(Languages.GetLocalizedString("errorNoName", ""));
            }

            if (!createproducttype.ProductId.HasValue)
            {
                throw new ArgumentException(Languages.GetLocalizedString("errorNoParents", ""));
            }

            if (CacheFactory.Get<PropertySetTable>().Any(x => x.Name == createproducttype.Name))
            {
                throw new ArgumentException($"{Languages.GetLocalizedString("errorProductTypeWithNameExists", "")}: {createproducttype.Name}");
            }

            if (Asms2DbContext.GetThreadContext().Set<PropertySetTable>().Where(x => x.Type == PropertySetType.ProductForm).Count() < ApplicationManager.NofModule("PRD_NOOFPRDTYPES"))
            {
                return ((BusinessEntity)createproducttype).Save();
            }
            else
            {
                throw new Exception(Languages.GetLocalizedString("errorMaxAmountOfProductTypes", ""));
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    #endregion

    #region LOAD MODELER HELPERS

    /// <summary>
    /// Shows the property-set modeler. The selector is built once and lists PropertySetTable rows
    /// with Type = 0, with a tree of Id, Name and Translation columns. Each load re-adds it to the
    /// emptied panel, clears the selection, and configures the attribute editor and buttons. The
    /// add, rename and delete buttons depend on the add-property-set module.
    /// </summary>
    private void LoadPropertySetsModeler()
    {
        if (this.PropSetSelector == null)
        {
            PropSetSelector = new QueryEdit { Margin = new System.Windows.Thickness(10, 5, 10, 5) };
            // Invoked when the selected product is changed.
            // We get the id of the property set and pass it as an argument to the reloadpropertiesgrid method.
            this.PropSetSelector.EditValueChanged += async (o, e) =>
            {
                // After a 100 ms delay, the new value becomes currenttypeid; a non-int value gives
                // 0. The grid then reloads.
                await Task.Delay(100);
                this.currenttypeid = e.NewValue as int? ?? 0;
                this.ReloadPropertiesGrid();

                // Without the module for editing property set values, every attribute editor child
                // is disabled and its status bar is hidden. This runs after the reload has
                // started.
                if (!ApplicationManager.HasModule("GEN_MANPROPSETVALUES"))
                {
                    foreach (System.Windows.UIElement child in this.EntityAttributes.Children)
                    {
                        child.IsEnabled = false;
                        if (child.GetType() == typeof(ObjectEdit))
                        {
                            ((ObjectEdit)child).statusBar.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            };
            this.PropSetSelector.NullValueButtonPlacement = null;
            this.PropSetSelector.DisplayMember = "Translation";
            this.PropSetSelector.GridColumns = new List<string> { "Id", "Name", "Translation" };
            this.PropSetSelector.DataSource = QueryDataSource.Get(typeof(PropertySetTable).GetTableName(), "Type = 0");
        }

        // RefreshModeler cleared the panel, so the reused selector must be added again on every
        // load.
        this.SelectorPanel.Children.Add(this.PropSetSelector);
        this.PropSetSelector.EditValue = null;
        this.SelectorBar.Visibility = System.Windows.Visibility.Visible;

        this.PanelLeftGrid.RowDefinitions[0].Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto);
        this.EntityAttributes.ClearAndAdd(this.propSetAttrs);
        this.ButtonSelectorAdd.IsVisible = ApplicationManager.HasModule("GEN_ADDPROPSET");

        this.ButtonSelectorAdd.Content = Languages.GetLocalizedString("addNewPropertySet", "");
        this.ButtonSelectorAdd.ToolTip = Languages.GetLocalizedString("addNewPropertySet", "");
        this.ButtonSelectorRename.IsVisible = ApplicationManager.HasModule("GEN_ADDPROPSET");
        this.ButtonSelectorRename.Content = Languages.GetLocalizedString("renamePropertySet", "");
        this.ButtonSelectorRename.ToolTip = Languages.GetLocalizedString("renamePropertySet", "");
        this.ButtonSelectorRename.IsEnabled = false;
        this.ButtonSelectorDelete.IsVisible = ApplicationManager.HasModule("GEN_ADDPROPSET");
        this.ButtonSelectorDelete.IsEnabled = false;
        this.ButtonSelectorRefresh.IsEnabled = true;
        this.ButtonPropGridRefresh.IsEnabled = false;
        this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionPropSet", "");
        this.PanelModelDetails.Caption = $"{Languages.GetLocalizedString("propertySet", "")} - {Languages.GetLocalizedString("empty", "")}";
        // EditValue was just set to null, so currenttypeid becomes 0 and the grid stays empty
        // until a set is picked.
        this.currenttypeid = this.PropSetSelector.EditValue as int? ?? 0;
        this.ReloadPropertiesGrid();
    }

    /// <summary>
    /// Shows the location-type modeler. The selector is built once, shows PropertySetTable rows
    /// with Type = 2 as a tree through ParentId, and on change also passes the chosen set to the
    /// reports editor. The attribute row is hidden and adding is not offered here. New container
    /// types come only through ButtonAddContainerType.
    /// </summary>
    private void LoadLocationTypesModeler()
    {
        if (this.LocTypeSelector == null)
        {
            LocTypeSelector = new QueryEdit { Margin = new System.Windows.Thickness(10, 5, 10, 5) };
            // Invoked when the selected product is changed.
            // We get the id of the property set and pass it as an argument to the reloadpropertiesgrid method.
            this.LocTypeSelector.EditValueChanged += async (o, e) =>
            {
                await Task.Delay(100);
                this.currenttypeid = e.NewValue as int? ?? 0;
                this.ReloadPropertiesGrid();
                // Looks up the selected set in the cache. For an id of 0 this is null, which
                // clears the reports editor's selection.
                this.ReportsEdit.SelectedType = CacheFactory.Get<PropertySetTable>().FirstOrDefault(x => x.Id == this.currenttypeid);
            };
            this.LocTypeSelector.GridColumns = new List<string> { "Id", "Name", "Translation" };
            // Los "tipos/entidades" para las que aplica el formateador son los registros en la base de datos de PropertySetTable, por eso es la recarga de esta entidad
            // cada vez que se hace cualquier cambio en el metadata.
            this.LocTypeSelector.DisplayMember = "Translation";
            this.LocTypeSelector.TreeParentColumn = "ParentId";
            this.LocTypeSelector.NullValueButtonPlacement = null;
            this.LocTypeSelector.DataSource = QueryDataSource.Get(typeof(PropertySetTable).GetTableName(), "Type = 2");
        }

        this.LocTypeSelector.EditValue = null;

        // CONTAINERS
        this.tabReports.Visibility = System.Windows.Visibility.Visible;
        this.SelectorPanel.Children.Add(this.LocTypeSelector);
        this.SelectorBar.Visibility = System.Windows.Visibility.Visible;
        if (this.LocTypeSelector.EditValue != null)
        {
            this.ButtonAddContainerType.IsVisible = 6.Equals(this.LocTypeSelector.EditValue);
        }
        else
        {
            this.ButtonAddContainerType.IsVisible = false;
        }

        this.ButtonAddContainerType.Content = Languages.GetLocalizedString("addNewContainerType", "");
        this.ButtonAddContainerType.ToolTip = Languages.GetLocalizedString("addNewContainerType", "");
        // END

        this.tabLabels.Visibility = System.Windows.Visibility.Visible;
        // A height of zero pixels hides the attribute area, since location types have no attribute
        // editor.
        this.PanelLeftGrid.RowDefinitions[0].Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
        this.ButtonSelectorAdd.IsVisible = false;
        this.ButtonSelectorRename.Content = Languages.GetLocalizedString("renameLocationType", "");
        this.ButtonSelectorRename.ToolTip = Languages.GetLocalizedString("renameLocationType", "");
        this.ButtonSelectorRename.IsVisible = true;
        this.ButtonSelectorRename.IsEnabled = false;
        this.ButtonSelectorDelete.IsVisible = true;
        this.ButtonSelectorDelete.IsEnabled = false;
        this.ButtonSelectorRefresh.IsEnabled = true;
        this.ButtonPropGridRefresh.IsEnabled = false;
        this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionLocType", "");
        this.PanelModelDetails.Caption = $"{Languages.GetLocalizedString("locationType", "")} - {Languages.GetLocalizedString("empty", "")}";
        this.currenttypeid = this.LocTypeSelector.EditValue as int? ?? 0;
        this.ReloadPropertiesGrid();
    }

    /// <summary>
    /// Shows the product-type modeler. The selector is built once, forbids null input, and lists
    /// PropertySetTable rows with Type = 1 as a tree through ParentId. On change it reloads the
    /// grid, may lock the attribute editors, and loads that type's triggers. The product attribute
    /// editor, the labels tab and the reports tab are shown.
    /// </summary>
    private void LoadProductTypesModeler()
    {
        if (this.ProductTypeSelector == null)
        {
            ProductTypeSelector = new QueryEdit { Margin = new System.Windows.Thickness(10, 5, 10, 5) };
            // Invoked when the selected product is changed.
            // We get the id of the property set and pass it as an argument to the reloadpropertiesgrid method.
            this.ProductTypeSelector.EditValueChanged += async (o, e) =>
            {
                await Task.Delay(100);
                this.currenttypeid = e.NewValue as int? ?? 0;
                this.ReloadPropertiesGrid();

                // Without the product-value edit module, the attribute editors are disabled and
                // their status bars are hidden.
                if (!ApplicationManager.HasModule("PRD_EDTPRDVAL"))
                {
                    foreach (System.Windows.UIElement child in this.EntityAttributes.Children)
                    {
                        child.IsEnabled = false;
                        if (child.GetType() == typeof(ObjectEdit))
                        {
                            ((ObjectEdit)child).statusBar.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }

                this.LoadTriggers(this.currenttypeid);
            };
            this.ProductTypeSelector.NullValueButtonPlacement = null;
            this.ProductTypeSelector.AllowNullInput = false;
            this.ProductTypeSelector.GridColumns = new List<string> { "Id", "Name", "Translation" };
            // Los "tipos/entidades" para las que aplica el formateador son los registros en la base de datos de PropertySetTable, por eso es la recarga de esta entidad
            // cada vez que se hace cualquier cambio en el metadata.
            this.ProductTypeSelector.DisplayMember = "Translation";
            this.ProductTypeSelector.TreeParentColumn = "ParentId";
            this.ProductTypeSelector.DataSource = QueryDataSource.Get(typeof(PropertySetTable).GetTableName(), "Type = 1");
            // Runs only when the selector is first built. Later loads rely on the reload at the
            // end, which also calls it.
            this.ValidateAmountOfProductTypes();
        }

        this.ProductTypeSelector.EditValue = null;
        this.SelectorPanel.Children.Add(this.ProductTypeSelector);
        this.SelectorBar.Visibility = System.Windows.Visibility.Visible;
        this.tabLabels.Visibility = System.Windows.Visibility.Visible;
        this.tabReports.Visibility = System.Windows.Visibility.Visible;

        this.PanelLeftGrid.RowDefinitions[0].Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto);
        this.EntityAttributes.ClearAndAdd(this.prodAttrs);
        this.ButtonSelectorRefresh.IsEnabled = true;
        this.ButtonSelectorAdd.IsVisible = ApplicationManager.HasModule("PRD_ADDPRDTYPE");
        this.ButtonSelectorAdd.Content = Languages.GetLocalizedString("addNewProductType", "");
        this.ButtonSelectorAdd.ToolTip = Languages.GetLocalizedString("addNewProductType", "");
        this.ButtonSelectorRename.Content = Languages.GetLocalizedString("renameProductType", "");
        this.ButtonSelectorRename.ToolTip = Languages.GetLocalizedString("renameProductType", "");
        this.ButtonSelectorRename.IsVisible = true;
        this.ButtonSelectorRename.IsEnabled = false;
        this.ButtonSelectorDelete.IsVisible = true;
        this.ButtonSelectorDelete.IsEnabled = false;
        this.ButtonPropGridRefresh.IsEnabled = false;
        this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionProdType", "");
        this.PanelModelDetails.Caption = $"{Languages.GetLocalizedString("productType", "")} - {Languages.GetLocalizedString("empty", "")}";
        this.currenttypeid = this.ProductTypeSelector.EditValue as int? ?? 0;
        this.ReloadPropertiesGrid();
    }

    /// <summary>
    /// Shows the triggers for one property set. The first call creates a single MultiGridEditor
    /// over the Trigger set with apply and delete buttons. Every call then sets its filter, for
    /// example "PropertySetId=12". Single requires exactly one such editor in the container.
    /// </summary>
    private void LoadTriggers(int currenttypeid)
    {
        if (this.triggersContainer.Children.Count == 0)
        {
            var triggerEditor = new MultiGridEditor
            {
                Filter = "PropertySetId=" + currenttypeid,
                Factory = () => Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Triggers.Trigger>()
            };
            this.triggersContainer.Children.Add(triggerEditor);
            triggerEditor.AddApplyButton();
            triggerEditor.AddDeleteButton();
        }

        this.triggersContainer.Children.OfType<MultiGridEditor>().Single().Filter = "PropertySetId=" + currenttypeid;
    }

    /// <summary>
    /// Item locations have no selector. currenttypeid comes from the fixed root id, and the
    /// attribute row is hidden. The rename, delete, add and refresh buttons are hidden or disabled.
    /// </summary>
    private void LoadItemLocationModeler()
    {
        this.SelectorBar.Visibility = System.Windows.Visibility.Visible;
        this.PanelLeftGrid.RowDefinitions[0].Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);

        this.ButtonSelectorRename.IsVisible = false;
        this.ButtonSelectorRename.IsEnabled = false;
        this.ButtonSelectorDelete.IsVisible = false;
        this.ButtonSelectorDelete.IsEnabled = false;
        this.ButtonSelectorAdd.IsVisible = false;
        this.ButtonSelectorRefresh.IsEnabled = false;

        this.ButtonPropGridRefresh.IsEnabled = false;

        this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionItemLoc", "");
        this.PanelModelDetails.Caption = $"{Languages.GetLocalizedString("itemLocation", "")}";
        this.currenttypeid = PropertySetTable.ItemLocationRootId();
        this.ReloadPropertiesGrid();
    }

    /// <summary>
    /// Sales orders use one fixed custom property set, so the selector buttons are turned off. The
    /// set is looked up twice: for its id and for the reports editor. Triggers are loaded before
    /// the grid. Exceptions are shown rather than passed on.
    /// </summary>
    private void LoadSalesOrdersModeler()
    {
        try
        {
            this.ButtonSelectorRename.IsVisible = false;
            this.ButtonSelectorRename.IsEnabled = false;
            this.ButtonSelectorDelete.IsVisible = false;
            this.ButtonSelectorDelete.IsEnabled = false;
            this.ButtonSelectorAdd.IsVisible = false;
            this.ButtonSelectorRefresh.IsEnabled = false;

            this.ButtonPropGridRefresh.IsEnabled = false;

            this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionSalesOrders", "Sales Orders");
            this.PanelModelDetails.Caption = Languages.GetLocalizedString("salesOrders", "Sales Orders");
            this.currenttypeid = PropertySetTable.GetCustomPropertySet(PropertySetType.SalesOrder).Id;
            this.tabReports.Visibility = System.Windows.Visibility.Visible;
            this.ReportsEdit.SelectedType = PropertySetTable.GetCustomPropertySet(PropertySetType.SalesOrder);
            this.LoadTriggers(this.currenttypeid);
            this.ReloadPropertiesGrid();
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }

    /// <summary>
    /// Same pattern as sales orders, with the SalesReservation custom property set for the id, the
    /// reports tab and the triggers.
    /// </summary>
    private void LoadReservationModeler()
    {
        try
        {
            this.ButtonSelectorRename.IsVisible = false;
            this.ButtonSelectorRename.IsEnabled = false;
            this.ButtonSelectorDelete.IsVisible = false;
            this.ButtonSelectorDelete.IsEnabled = false;
            this.ButtonSelectorAdd.IsVisible = false;
            this.ButtonSelectorRefresh.IsEnabled = false;

            this.ButtonPropGridRefresh.IsEnabled = false;

            this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionReservations", "Reservation");
            this.PanelModelDetails.Caption = Languages.GetLocalizedString("salesResevations", "Reservation");
            this.currenttypeid = PropertySetTable.GetCustomPropertySet(PropertySetType.SalesReservation).Id;
            this.tabReports.Visibility = System.Windows.Visibility.Visible;
            this.ReportsEdit.SelectedType = PropertySetTable.GetCustomPropertySet(PropertySetType.SalesReservation);
            this.LoadTriggers(this.currenttypeid);
            this.ReloadPropertiesGrid();
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }

    /// <summary>
    /// Assembly uses its fixed custom property set, with no triggers. The reports tab keeps the
    /// collapsed state RefreshModeler gave it.
    /// </summary>
    private void LoadAssemblyModeler()
    {
        try
        {

            this.ButtonSelectorRename.IsVisible = false;
            this.ButtonSelectorRename.IsEnabled = false;
            this.ButtonSelectorDelete.IsVisible = false;
            this.ButtonSelectorDelete.IsEnabled = false;
            this.ButtonSelectorAdd.IsVisible = false;
            this.ButtonSelectorRefresh.IsEnabled = false;

            this.ButtonPropGridRefresh.IsEnabled = false;

            this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionAssembly", "Assembly");
            this.PanelModelDetails.Caption = Languages.GetLocalizedString("assembly", "Assembly");
            this.currenttypeid = PropertySetTable.GetCustomPropertySet(PropertySetType.Assembly).Id;
            this.ReloadPropertiesGrid();
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }
    private void LoadLayoutsModeler()
    {
        try
        {
            // Removes any attribute editor, since layouts have none.
            this.EntityAttributes.Children.Clear();

            this.ButtonSelectorRename.IsVisible = false;
            this.ButtonSelectorRename.IsEnabled = false;
            this.ButtonSelectorDelete.IsVisible = false;
            this.ButtonSelectorDelete.IsEnabled = false;
            this.ButtonSelectorAdd.IsVisible = false;
            this.ButtonSelectorRefresh.IsEnabled = false;

            this.ButtonPropGridRefresh.IsEnabled = false;

            this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionLayouts", "Layout");
            this.PanelModelDetails.Caption = Languages.GetLocalizedString("layout", "Layout");
            this.currenttypeid = PropertySetTable.GetCustomPropertySet(PropertySetType.Layout).Id;
            this.tabReports.Visibility = System.Windows.Visibility.Collapsed;
            this.LoadTriggers(this.currenttypeid);
            this.ReloadPropertiesGrid();

        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }
    /// <summary>
    /// Production orders use their fixed custom property set. Unlike the other fixed modelers, they
    /// show prodOrderAttrs with a PropertySetEdit for that set, so its Apply button saves through
    /// SaveCurrentPropertySet.
    /// </summary>
    private void LoadProductionOrdersModeler()
    {
        try
        {
            this.EntityAttributes.ClearAndAdd(this.prodOrderAttrs);
            this.ButtonSelectorRename.IsVisible = false;
            this.ButtonSelectorRename.IsEnabled = false;
            this.ButtonSelectorDelete.IsVisible = false;
            this.ButtonSelectorDelete.IsEnabled = false;
            this.ButtonSelectorAdd.IsVisible = false;
            this.ButtonSelectorRefresh.IsEnabled = false;

            this.ButtonPropGridRefresh.IsEnabled = false;

            this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionProductionOrder", "Production Order");
            this.PanelModelDetails.Caption = Languages.GetLocalizedString("productionOrder", "Production Order");
            this.currenttypeid = PropertySetTable.GetCustomPropertySet(PropertySetType.ProductionOrder).Id;
            this.prodOrderAttrs.EditValue = PropertySetEdit.Get(this.currenttypeid);
            this.tabReports.Visibility = System.Windows.Visibility.Visible;
            this.ReportsEdit.SelectedType = PropertySetTable.GetCustomPropertySet(PropertySetType.ProductionOrder);
            this.LoadTriggers(this.currenttypeid);
            this.ReloadPropertiesGrid();
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }

    /// <summary>
    /// Shows the component-type modeler. The operations tab gets a MultiGridEditor over
    /// OperationTypeXComponentType, created once, whose filter "False" shows no rows until a type
    /// is chosen. The selector is also built once. On change it either shows the component's
    /// attributes and reloads the grid, or clears everything; either way, triggers are loaded for
    /// the resulting id.
    /// </summary>
    private void LoadComponentTypesModeler()
    {
        try
        {
            this.tabComponentOperations.Visibility = System.Windows.Visibility.Visible;
            if (this.tabComponentOperations.Content == null)
            {
                MultiGridEditor gridEditor = new MultiGridEditor { Filter = "False" };
                gridEditor.AddRefreshButton();
                gridEditor.AddDeleteButton();
                gridEditor.AddApplyButton();
                gridEditor.AddRowCountLabel();
                gridEditor.Factory = () => Asms2DbContext.GetThreadContext().Set<OperationTypeXComponentType>();
                this.tabComponentOperations.Content = gridEditor;
            }

            if (this.CompTypeSelector == null)
            {
                CompTypeSelector = new QueryEdit();
                this.CompTypeSelector.NullValueButtonPlacement = null;
                this.CompTypeSelector.AllowNullInput = false;
                this.CompTypeSelector.DisplayMember = "Translation";
                this.CompTypeSelector.GridColumns = new List<string> { "Id", "Name", "Translation" };
                this.CompTypeSelector.DataSource = QueryDataSource.Get(typeof(PropertySetTable).GetTableName(), "Type = " + PropertySetType.ComponentType);
                this.CompTypeSelector.Margin = new System.Windows.Thickness(10, 5, 10, 5);
                this.CompTypeSelector.EditValueChanged += async (o, e) =>
                {
                    await Task.Delay(100);
                    // A non-int EditValue (cleared selection) takes the else branch. That branch
                    // sets currenttypeid to 0 and empties the attributes and the grid without
                    // going through ReloadPropertiesGrid.
                    if (this.CompTypeSelector.EditValue is int)
                    {
                        this.PanelLeftGrid.RowDefinitions[0].Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto);
                        this.EntityAttributes.ClearAndAdd(this.componentTypeAttrs);
                        this.currenttypeid = (CompTypeSelector.EditValue as int?) ?? 0;
                        // The attribute editor gets the ComponentType entity found by id in the
                        // thread context, and saves it through componentTypeAttrs' Apply button.
                        this.componentTypeAttrs.EditValue = Asms2DbContext.GetThreadContext().Find<ComponentType>(this.currenttypeid);
                        this.ReloadPropertiesGrid();
                    }
                    else
                    {
                        this.currenttypeid = 0;
                        this.EntityAttributes.Children.Clear();
                        this.componentTypeAttrs.EditValue = null;
                        this.PropsGrid.ItemsSource = null;
                    }

                    this.LoadTriggers(this.currenttypeid);
                };
            }

            this.SelectorPanel.Children.Add(this.CompTypeSelector);
            this.CompTypeSelector.EditValue = null;

            this.SelectorBar.Visibility = System.Windows.Visibility.Visible;
            this.tabLabels.Visibility = System.Windows.Visibility.Visible;

            this.ButtonSelectorRename.IsVisible = true;
            this.ButtonSelectorRename.IsEnabled = false;
            this.ButtonSelectorRename.Content = Languages.GetLocalizedString("renameComponentType", "Rename Component Type");
            this.ButtonSelectorRename.ToolTip = Languages.GetLocalizedString("renameComponentType", "");
            this.ButtonSelectorAdd.Content = Languages.GetLocalizedString("addNewComponentType", "Add Component Type");
            this.ButtonSelectorAdd.ToolTip = Languages.GetLocalizedString("addNewCompponentType", "");
            this.ButtonSelectorDelete.IsVisible = true;
            this.ButtonSelectorDelete.IsEnabled = false;
            this.ButtonSelectorAdd.IsVisible = true;
            this.ButtonSelectorRefresh.IsEnabled = true;
            this.ButtonPropGridRefresh.IsEnabled = true;

            this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionComponentType", "Component Type");
            this.PanelModelDetails.Caption = Languages.GetLocalizedString("componentType", "Component Type");
            // -1 means no type chosen yet. ReloadPropertiesGrid treats it like 0 and leaves the
            // grid empty.
            this.currenttypeid = -1;
            this.ReloadPropertiesGrid();
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }

    /// <summary>
    /// Shows the operation-type modeler, with a selector built once over PropertySetTable rows of
    /// the operation type. On change the chosen id is loaded into the grid. There is no attribute
    /// editor or operations tab. currenttypeid starts at -1, so the grid is empty until a type is
    /// chosen.
    /// </summary>
    private void LoadOperationTypesModeler()
    {
        try
        {
            if (this.OperTypeSelector == null)
            {
                OperTypeSelector = new QueryEdit { Margin = new System.Windows.Thickness(10, 5, 10, 5) };
                this.OperTypeSelector.NullValueButtonPlacement = null;
                this.OperTypeSelector.AllowNullInput = false;
                this.OperTypeSelector.GridColumns = new List<string> { "Id", "Name", "Translation" };
                this.OperTypeSelector.DisplayMember = "Translation";
                this.OperTypeSelector.DataSource = QueryDataSource.Get(typeof(PropertySetTable).GetTableName(), "Type = " + PropertySetType.OperationType);
                this.OperTypeSelector.EditValueChanged += async (o, e) =>
                {
                    await Task.Delay(100);
                    this.currenttypeid = e.NewValue as int? ?? 0;
                    this.ReloadPropertiesGrid();
                };
            }

            this.SelectorPanel.Children.Add(this.OperTypeSelector);
            this.OperTypeSelector.EditValue = null;
            this.SelectorBar.Visibility = System.Windows.Visibility.Visible;
            this.ButtonSelectorRename.IsVisible = true;
            this.ButtonSelectorRename.IsEnabled = false;
            this.ButtonSelectorRename.Content = Languages.GetLocalizedString("renameOperationType", "Rename Operation Type");
            this.ButtonSelectorRename.ToolTip = Languages.GetLocalizedString("renameOperationType", "");
            this.ButtonSelectorAdd.Content = Languages.GetLocalizedString("addNewOperationType", "Add Operation Type");
            this.ButtonSelectorAdd.ToolTip = Languages.GetLocalizedString("addNewOperationType", "");
            this.ButtonSelectorDelete.IsVisible = true;
            this.ButtonSelectorDelete.IsEnabled = false;
            this.ButtonSelectorAdd.IsVisible = true;
            this.ButtonSelectorRefresh.IsEnabled = true;
            this.ButtonPropGridRefresh.IsEnabled = true;

            this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionOperationType", "Operation Type");
            this.PanelModelDetails.Caption = Languages.GetLocalizedString("operationType", "Operation Type");
            this.currenttypeid = -1;
            this.ReloadPropertiesGrid();
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }

    /// <summary>
    /// Shows the machine-type modeler. This mirrors the component-type setup: an
    /// OperationTypeXMachineType grid in the machine operations tab, created once with filter
    /// "False", plus a selector built once. ReloadPropertiesGrid later sets the grid filter to the
    /// chosen MachineTypeId.
    /// </summary>
    private void LoadMachineTypesModeler()
    {
        try
        {
            this.tabMachineOperations.Visibility = System.Windows.Visibility.Visible;
            if (this.tabMachineOperations.Content == null)
            {
                MultiGridEditor gridEditor = new MultiGridEditor { Filter = "False" };
                gridEditor.AddRefreshButton();
                gridEditor.AddDeleteButton();
                gridEditor.AddApplyButton();
                gridEditor.AddRowCountLabel();
                gridEditor.Factory = () => Asms2DbContext.GetThreadContext().Set<OperationTypeXMachineType>();
                this.tabMachineOperations.Content = gridEditor;
            }

            if (this.MachineTypeSelector == null)
            {
                MachineTypeSelector = new QueryEdit { Margin = new System.Windows.Thickness(10, 5, 10, 5) };
                this.MachineTypeSelector.NullValueButtonPlacement = null;
                this.MachineTypeSelector.AllowNullInput = false;
                this.MachineTypeSelector.GridColumns = new List<string> { "Id", "Name", "Translation" };
                this.MachineTypeSelector.DisplayMember = "Translation";
                this.MachineTypeSelector.DataSource = QueryDataSource.Get(typeof(PropertySetTable).GetTableName(), "Type = " + PropertySetType.MachineType);
                this.MachineTypeSelector.EditValueChanged += async (o, e) =>
                {
                    await Task.Delay(100);
                    this.currenttypeid = e.NewValue as int? ?? 0;
                    this.ReloadPropertiesGrid();
                };
            }

            this.SelectorPanel.Children.Add(this.MachineTypeSelector);
            this.MachineTypeSelector.EditValue = null;
            this.SelectorBar.Visibility = System.Windows.Visibility.Visible;
            this.ButtonSelectorRename.IsVisible = true;
            this.ButtonSelectorRename.IsEnabled = false;
            this.ButtonSelectorRename.Content = Languages.GetLocalizedString("renameMachineType", "Rename Machine Type");
            this.ButtonSelectorRename.ToolTip = Languages.GetLocalizedString("renameMachineType", "");
            this.ButtonSelectorAdd.Content = Languages.GetLocalizedString("addNewMachineType", "Add Machine Type");
            this.ButtonSelectorAdd.ToolTip = Languages.GetLocalizedString("addNewMachineType", "");
            this.ButtonSelectorDelete.IsVisible = true;
            this.ButtonSelectorDelete.IsEnabled = false;
            this.ButtonSelectorAdd.IsVisible = true;
            this.ButtonSelectorRefresh.IsEnabled = true;
            this.ButtonPropGridRefresh.IsEnabled = true;

            this.TypePanel.Caption = Languages.GetLocalizedString("typePanelCaptionMachineType", "Machine Type");
            this.PanelModelDetails.Caption = Languages.GetLocalizedString("machineType", "Machine Type");
            this.currenttypeid = -1;
            this.ReloadPropertiesGrid();
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }
    #endregion

    /// <summary>
    /// Loads the focused grid row into the property editor. It reads the row's Id cell and builds a
    /// PropertyEdit for currentpropset, which the last reload must have set. The editor becomes
    /// read-only when the property cannot be edited, and the caption says View or Edit to match. A
    /// row without an Id clears the editor.
    /// </summary>
    private void PropsGrid_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
    {
        try
        {
            var focusedPropertyId = this.PropsGrid.GetFocusedRowCellValue("Id") as int?;
            if (focusedPropertyId.HasValue)
            {
                var propset = CacheFactory.Get<PropertySetTable>(this.currentpropset.Id);
                var currentPropEdit = PropertyEdit.Get(focusedPropertyId.Value, this.currentpropset.Id);
                this.editor.IsReadOnly = !currentPropEdit.CanEdit;
                this.PanelDetails.Caption = $"{(this.editor.IsReadOnly ? "View" : "Edit")} Property {currentPropEdit.Name} of {propset.Translation}";
                this.editor.EditValue = currentPropEdit;
            }
            else
            {
                this.editor.EditValue = null;
            }
        }
        catch (Exception ex)
        {
            ApplicationManager.MainWindow.ManageException(ex);
        }
    }

    /// <summary>
    /// Rebuilds the properties grid and type-dependent UI for currenttypeid, optionally selecting a
    /// property afterwards. With an id of zero or below, only the resets run and the grid is
    /// emptied. Otherwise it loads translations, the property list in the background, and
    /// currentpropset, then adjusts captions, labels, reports and buttons for the active entity
    /// kind. Any selection change can start it, so one run's awaits may overlap another's.
    /// </summary>
    private async void ReloadPropertiesGrid(int SelectedPropertyId = 0)
    {
        this.PanelDetails.Caption = "Property Editor - Empty";
        this.PanelLabels.Visibility = System.Windows.Visibility.Collapsed;
        this.ButtonPropGridRefresh.IsEnabled = false;
        this.ButtonPropGridGoToParent.IsEnabled = false;
        this.ButtonPropDelete.IsEnabled = false;

        try
        {
            this.PropsGrid.ShowLoadingPanel = true;
            // Yields to the dispatcher so the loading panel can appear before the rest of the work
            // runs.
            await Task.Yield();

            this.ButtonPropGridRefresh.IsEnabled = false;
            this.ButtonPropGridGoToParent.IsEnabled = true;

            List<PropertyView> props = null;

            this.translationsEdit.DataContext = null;
            if (this.currenttypeid > 0)
            {
                this.translationsEdit.DataContext = PropertySetTranslations.Get(this.currenttypeid);
                var propertySet = CacheFactory.Get<PropertySetTable>(this.currenttypeid);

                // The property list is read on a thread pool thread, and the method then continues
                // on the UI thread.
                props = await Task.Run(() => PropertyView.GetProperties(this.currenttypeid).ToList());

                this.currentpropset = PropertySets.Get(this.currenttypeid);
                this.ButtonPropGridRefresh.IsEnabled = true;
                this.ButtonPropDelete.IsEnabled = true;

                // The PropertySetTable cache is invalidated after propertySet was read, so the
                // lookups below read fresh data.
                CacheFactory.Invalidate<PropertySetTable>();
                if (this.IsCurrentEntityProductTypes)
                {
                    this.PanelLabels.Visibility = System.Windows.Visibility.Visible;
                    this.ButtonSelectorRename.IsEnabled = true;
                    this.ButtonSelectorDelete.IsEnabled = true;

                    // refresh propset attr when property set is changed
                    this.prodAttrs.EditValue = PropertySetEdit.Get(this.currentpropset.Id);

                    // Uses the set only when it is a ProductForm. Otherwise the label and reports
                    // editors get null.
                    var productType = await Task.Run(() => CacheFactory.Get<PropertySetTable>().Where(x => x.Id == this.currentpropset.Id && x.Type == Sydevan.Asms2.PropertySetType.ProductForm).FirstOrDefault());
                    //Update label settings
                    this.LabelSettingsEdit.SelectedType = productType;
                    this.ReportsEdit.SelectedType = productType;
                    this.PanelModelDetails.Caption = $"{Languages.GetLocalizedString("productType", "")} - {propertySet.Translation}";
                    this.ButtonPropGridGoToParent.IsEnabled = true;

                    if (ApplicationManager.NofModule("PRD_NOOFPRDLBL") == 0)
                    {
                        this.tabLabels.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                if (this.IsCurrentEntityLocationTypes)
                {
                    this.PanelLabels.Visibility = System.Windows.Visibility.Visible;
                    var locationType = await Task.Run(() => CacheFactory.Get<PropertySetTable>().Where(x => x.Id == this.currenttypeid && x.Type == Sydevan.Asms2.PropertySetType.Location).FirstOrDefault());
                    this.LabelSettingsEdit.SelectedType = locationType;
                    this.PanelModelDetails.Caption = locationType.Name;
                    //Rename Selector is not enabled for containers       
                    this.ButtonSelectorRename.IsEnabled = true;
                    this.ButtonSelectorDelete.IsEnabled = false;
                    // A location type named Container cannot be renamed but offers the
                    // add-container button.
                    if (locationType.Name.Eq("Container"))
                    {
                        this.ButtonSelectorRename.IsEnabled = false;
                        this.ButtonAddContainerType.IsVisible = true;
                    }

                    //Delete Selector button is enabled for container types
                    if (locationType.ParentId.GetValueOrDefault() == 6)
                    {
                        this.ButtonSelectorDelete.IsEnabled = true;
                    }

                    this.ButtonPropGridGoToParent.IsEnabled = true;
                    this.PanelLabels.Visibility = System.Windows.Visibility.Visible;
                }
            

                if (this.IsCurrentEntityPropertySets)
                {
                    this.ButtonSelectorRename.IsEnabled = true;
                    this.ButtonSelectorDelete.IsEnabled = true;

                    // refresh propset attr when property set is changed
                    this.propSetAttrs.EditValue = PropertySetEdit.Get(this.currentpropset.Id);

                    this.PanelModelDetails.Caption = $"{Languages.GetLocalizedString("propertySet", "")} - {propertySet.Translation}";

                }

                if (this.IsCurrentEntityItemLocation)
                {
                    var itemLocationPropSet = PropertySets.Get(this.currenttypeid);
                }



                if (this.IsCurrentEntityComponentType)
                {
                    this.PanelModelDetails.Caption = $"{Languages.GetLocalizedString("componentType", "Component Type")} - {propertySet.Translation}";
                    var componetTypePropSet = PropertySets.Get(this.currenttypeid);
                    var componentType = await Task.Run(() => CacheFactory.Get<PropertySetTable>().Where(x => x.Id == this.currenttypeid && x.Type == Sydevan.Asms2.PropertySetType.ComponentType).FirstOrDefault());
                    this.PanelLabels.Visibility = System.Windows.Visibility.Visible;
                    this.LabelSettingsEdit.SelectedType = componentType;
                    var gridEditor = this.tabComponentOperations.Content as MultiGridEditor;
                    // Operation links are filtered by component type, for example "IdComponentType
                    // = 12". A non-positive id shows no rows.
                    if (this.currenttypeid > 0)
                        gridEditor.Filter = "IdComponentType = " + this.currenttypeid;
                    else
                        gridEditor.Filter = "False";
                }

                if (this.IsCurrentEntityOperationType)
                {
                    this.PanelModelDetails.Caption = $"{Languages.GetLocalizedString("operationType", "Operation Type")} - {propertySet.Translation}";
                    var operationTypePropSet = PropertySets.Get(this.currenttypeid);
                }

                if (this.IsCurrentEntityMachineType)
                {
                    this.PanelModelDetails.Caption = $"{Languages.GetLocalizedString("machineType", "Machine Type")} - {propertySet.Translation}";
                    var machineTypePropSet = PropertySets.Get(this.currenttypeid);
                    var gridEditor = this.tabMachineOperations.Content as MultiGridEditor;
                    if (this.currenttypeid > 0)
                        gridEditor.Filter = "MachineTypeId = " + this.currenttypeid;
                    else
                        gridEditor.Filter = "False";
                }

                if (this.IsCurrentEntitySalesOrder || this.IsCurrentEntityAssembly || this.IsCurrentEntityProductionOrder)
                {
                    this.PanelModelDetails.Caption = propertySet.Translation;
                    var assemblyPropSet = PropertySets.Get(this.currenttypeid);
                }

                // These last two lines decide the rename and delete state for every entity kind.
                // They replace any value set above, enabling both buttons unless the set's name is
                // in LockedEntityNames.
                this.ButtonSelectorRename.IsEnabled = !PropertySetTable.LockedEntityNames.Contains(this.currentpropset.Name);
                this.ButtonSelectorDelete.IsEnabled = !PropertySetTable.LockedEntityNames.Contains(this.currentpropset.Name);
            }

            // props is still null when no type is loaded, which empties the grid.
            this.PropsGrid.ItemsSource = props;

            // pick target property and select it
            if (SelectedPropertyId > 0)
            {
                // Only positive ids are looked up. When the id is not in the new list, no row is
                // selected.
                var target = props.FirstOrDefault(p => p.Id == SelectedPropertyId);
                if (target != null)
                {
                    this.PropsGrid.CurrentItem = target;
                    this.PropsGrid.SelectedItem = target;
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
        finally
        {
            // The loading panel is hidden even after a failure, and the product-type check below
            // runs after both outcomes.
            this.PropsGrid.ShowLoadingPanel = false;
        }

        this.ValidateAmountOfProductTypes();
    }

    /// <summary>
    /// Saves the PropertyEdit from the editor into a Property on the current set. The whole control
    /// is disabled while the save runs. Validation comes first. An existing property (positive Id)
    /// is fetched from the service, and any other Id creates a new Property on currentpropset.
    /// Fields and validators are copied, and the update runs in the background. On success, the
    /// validations are saved, caches are invalidated, an audit entry is written and the grid
    /// reloads with the saved property selected.
    /// </summary>
    private async void SaveCurrentProperty(PropertyEdit x)
    {
        try
        {
            this.IsEnabled = false;
            Context.Validate(x);

            Property prop;
            if (x.Id > 0)
            {
                prop = ClientSVC.ClientServiceManager.GetPropertyById(x.Id);
            }
            else
            {
                prop = new Property(this.currentpropset);
            }

            //Load property set basic data.
            prop.Name = x.Name;
            prop.Type = x.Type;
            prop.Formula = x.Expression;
            // A missing sequence number is stored as 0.
            prop.SeqNb = x.SeqNb ?? 0;
            prop.DefaultValueExpression = x.DefaultValue;
            prop.HideCondition = x.HideExpression;
            prop.ReadOnlyCondition = x.ReadOnlyExpression;
            prop.DefaultFolder = x.DefaultFolder;
            prop.FileFilter = x.FileFilter;
            // The validator list is rebuilt from scratch, so a constraint cleared in the editor
            // disappears from the saved property.
            prop.Validators = new List<BaseValidator>();
            prop.UniqueGroups = x.UniqueGroups;

            // Precision is kept only for numeric types, and any other type is saved with 0
            // decimals.
            if (prop.IsNumeric)
            {
                prop.Decimals = x.Precision ?? 0;
            }
            else
            {
                prop.Decimals = 0;
            }

            if (x.ReferencedPropertySetId != null)
            {
                // The referenced set is loaded by id through PropertySets, and a null id clears
                // the reference.
                prop.ReferencedPropertySet = PropertySets.Get((int)x.ReferencedPropertySetId);
            }
            else
            {
                prop.ReferencedPropertySet = null;
            }

            prop.LookupTableId = x.LookupTableId;

            //Add validators.
            if (!string.IsNullOrWhiteSpace(x.ValidationExpression))
            {
                prop.Validators.Add(new ScriptValidator(prop) { Script = x.ValidationExpression });
            }

            //Add Range Validator.
            if (x.MinValue != null || x.MaxValue != null)
            {
                // A range validator is added when either bound is set, and an unset bound stays
                // unassigned. The invariant culture writes the decimal point as '.', so 1234.5
                // becomes "1234.5" whatever the UI culture.
                var val = new RangeValidator(prop);
                if (x.MinValue != null)
                    val.From = x.MinValue.Value.ToString(CultureInfo.InvariantCulture.NumberFormat);
                if (x.MaxValue != null)
                    val.To = ((decimal)x.MaxValue).ToString(CultureInfo.InvariantCulture.NumberFormat);
                prop.Validators.Add(val);    // Sólo relevante si numérica en origen
            }

            //Add Required Validator.
            if (x.Required)
            {
                prop.Validators.Add(new RequiredValidator(prop));
            }

            //Add Pattern Validator.
            if (!string.IsNullOrWhiteSpace(x.RegularExpression))
            {
                prop.Validators.Add(new PatternValidator(prop) { Pattern = x.RegularExpression });
            }

            //Add Length Validator.
            if (x.MinLength != null || x.MaxLength != null)
            {
                // A length validator is added when either length is set. Each set bound is copied
                // as an int.
                var val = new LengthValidator(prop);
                if (x.MinLength != null)
                    val.Min = (int)x.MinLength;
                if (x.MaxLength != null)
                    val.Max = (int)x.MaxLength;
                prop.Validators.Add(val);
            }

            //Add Translations.
            foreach (var trans in x.Translations)
            {
                // Each translation overwrites the label for its language. Languages not listed
                // keep their existing labels.
                prop.UILabels[trans.Language] = trans.Label;
            }

            this.PropsGrid.ShowLoadingPanel = true;
            bool ok = false;
            try
            {
                // The update and cache invalidation run off the UI thread. A false result throws,
                // so ok stays false and the exception is caught below.
                await Task.Run(() =>
                {
                    if (PropertySets.UpdatePropertyOfPropertySet(this.currenttypeid, prop))
                    {
                        ClientSVC.ClientServiceManager.SaveValidations(prop);
                        ClientSVC.ClientServiceManager.InvalidateCachedProperty(prop.Id);
                        PropertySets.InvalidateCachedPropertySet(this.currenttypeid);
                        ok = true;
                    }
                    else
                    {
                        throw new Exception(Languages.GetLocalizedString("errorPropertySaved", ""));
                    }

                    if (prop.IsFormula)
                    {
                        var set = prop.ParentPropertySet;
                    }
                    x.AddInvalidName(prop.Name);
                });
            }
            finally
            {
                this.PropsGrid.ShowLoadingPanel = false;
            }

            if (ok)
            {
                //Alta Auditoria
                if (prop.Id == 0)
                {
                    DAL.DAL_Audit.InsertAuditEntry(Environment.UserName, BO.EF.AuditEntryType.PropAdd, BO.EF.AuditEventSource.UI, prop);
                }
                else
                {
                    DAL.DAL_Audit.InsertAuditEntry(Environment.UserName, BO.EF.AuditEntryType.PropEdit, BO.EF.AuditEventSource.UI, prop);
                }

                // Reloading with the saved id selects that row, which fires the selection handler
                // and puts the saved property back into the editor.
                this.ReloadPropertiesGrid(prop.Id);
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("propertySaved", ""));
            }

        }
        catch (Exception ex)
        {
            ApplicationManager.MainWindow.ManageException(ex);
        }
        finally
        {
            // Runs after every outcome, so the control is re-enabled once the awaited save
            // finishes or fails.
            this.IsEnabled = true;
        }
    }
}
