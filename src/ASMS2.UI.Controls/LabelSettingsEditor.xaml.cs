/*
 * Shows and edits the label settings of one selected product, location or component type. Setting
 * SelectedType calls LoadLabelSettings, which loads that type's LabelSettings rows that have a
 * Report, lists them by Position and writes a status text. Picking a grid row sends the data two
 * ways: a LabelEdit copy goes to the ObjectEdit, and the raw LabelSettings goes to PropVGrid. Each
 * toolbar handler reads one of these two, or the grid selection, and then calls LoadLabelSettings,
 * sometimes with an id to select again. The report designer is prepared on a BackgroundWorker and
 * then shown as a modal dialog.
 */
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.UI.Forms;
using ASMS2.UI.Reports;
using Sydevan;
using Sydevan.Asms2;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Reports;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;
using Sydevan.UI;
using Sydevan.UI.Modal;
using DevExpress.Xpf.Grid;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Windows.Controls;
namespace ASMS2.UI.Controls;

/// <summary>
/// Interaction logic for LabelSettingsEditor.xaml
/// </summary>
public partial class LabelSettingsEditor : UserControl
{
    /// <summary>
    /// Shown in the printer list and written into any report whose Printer is blank. DoApply turns
    /// it back into null before saving, so this text is never stored as a printer name.
    /// </summary>
    public const string EMPTY_PRINTER_SELECTION = "-- DEFAULT PRINTER --";
    /// <summary>
    /// Rows for the selected type, rebuilt by each LoadLabelSettings call. They give the first and
    /// last Position for the move buttons and the count checked against the label limit.
    /// </summary>
    List<LabelSettings> labelsettings;
    LabelSettings intiallabelsettings;
    /// <summary>
    /// Shows the LabelEdit of the selected row. The constructor binds its Visibility to its own
    /// DataContext.
    /// </summary>
    Sydevan.UI.ObjectEdit editor = new Sydevan.UI.ObjectEdit();

    /// <summary>
    /// Only the setter below assigns this field, and the setter reloads the grid on every
    /// assignment, even when the value has not changed.
    /// </summary>
    PropertySetTable selectedtype;
    public PropertySetTable SelectedType
    {
        get { return selectedtype; }
        set
        {
            selectedtype = value;
            LoadLabelSettings();
        }
    }
    /// <summary>
    /// These three flags read selectedtype.Type, so they need a type to be set. SelectedTypeId and
    /// SelectedTypeName instead return 0 or an empty string when no type is set.
    /// </summary>
    public bool ProductLabels
    {
        get { return selectedtype.Type == PropertySetTable.propertySetType.Product; }
    }
    public bool LocationLabels
    {
        get { return selectedtype.Type == PropertySetTable.propertySetType.Location; }
    }
    public bool ComponentLabels
    {
        get { return selectedtype.Type == PropertySetTable.propertySetType.Component; }
    }
    /// <summary>
    /// the id of this type which corresponds to the id of labelsettings.ProductTypeId
    /// </summary>
    public int SelectedTypeId
    {
        // With no type this returns 0, and LoadLabelSettings then asks for rows whose
        // ProductTypeId is 0.
        get
        {
            if (selectedtype==null)
            {
                return 0;
            }
            return selectedtype.Id;
        }
    }
    public string SelectedTypeName
    {
        get
        {
            if (selectedtype == null)
            {
                return string.Empty;
            }
            return selectedtype.Name;        
        }
    }
    /// <summary>
    /// check if this is the root product type or location. Used to determine if the label settings
    /// can be reset to inherit from the parent.
    /// </summary>
    public bool RootLevel
    {
        // Only location and product types can be root. Any other type, such as a component type,
        // counts as not root.
        get
        {
            if (selectedtype.Type == PropertySetTable.propertySetType.Location)
            {
                return SelectedTypeId == PropertySetTable.LocationTypeRootId();
            }
            if (selectedtype.Type == PropertySetTable.propertySetType.Product)
            {
                return SelectedTypeId == PropertySetTable.ProductTypeRootId();
            }
            return false;
        }
    }
    /// <summary>
    /// Rebuilt on each load from the configured printer list, with the placeholder inserted at
    /// index 0. Each LabelEdit and PrintersComboBox get this same list.
    /// </summary>
    List<string> availablePrinters;

    public LabelSettingsEditor()
    {
        // Add and Refresh stay disabled until the first LoadLabelSettings call enables them.
        try
        {
            InitializeComponent();
            this.waiter.Content = Languages.GetLocalizedString("loadingDesigner");
            LabelSettingsStat.Text = "";
            ButtonResetLabelsInheritance.ItemClick += DoInheritLabels;
            //----------------------general toolbar-----------------
            ButtonAddLabel.IsEnabled = false;
            ButtonAddLabel.ItemClick += DoAddNew;
            ButtonRefresh.IsEnabled = false;
            ButtonRefresh.ItemClick += DoRefresh;
            LabelsGrid.SelectedItemChanged += LabelsGrid_SelectedItemChanged;

            ButtonPropEditorDel.ItemClick += DoDelete;
            ButtonPropEditorDesign.ItemClick += DoDesign;
            ButtonPropEditorMoveUp.ItemClick += DoMoveUp;
            ButtonPropEditorMoveDown.ItemClick += DoMoveDown;
            ButtonPropEditorApply.ItemClick += DoApply;
            ButtonPropEditorCopy.ItemClick += DoCopy;
            ButtonPropMakeDefault.ItemClick += DoSetDefault;
            ConditionEditor.DefaultButtonClick += DoEditCondition;
            ButtonRefresh.Content = Languages.GetLocalizedString("refreshButton");
            ButtonAddLabel.Content = Languages.GetLocalizedString("addLabelButton");
            ButtonPropEditorApply.Content = Languages.GetLocalizedString("applyButton");
            ButtonPropEditorDel.Content = Languages.GetLocalizedString("deleteButton");
            ButtonPropEditorDesign.Content = Languages.GetLocalizedString("designButton");
            ButtonPropEditorMoveDown.Content = Languages.GetLocalizedString("movedownButton");
            ButtonPropEditorMoveUp.Content = Languages.GetLocalizedString("moveupButton");
            ButtonPropMakeDefault.Content = Languages.GetLocalizedString("setFallbackButton");
            ButtonResetLabelsInheritance.Content = Languages.GetLocalizedString("inheritButton");
            PropertyVGridGroup.Header = Languages.GetLocalizedString("labelAttributes");
            // The Design button is shown only when the license has the label editing module.
            ButtonPropEditorDesign.IsVisible = Licensing.ALX_Validator.HasModule("PRD_EDTPRDLBL");

            editor.EditValue = null;
            // Binds the editor's Visibility to its own DataContext through a not-null converter,
            // so the attribute editor is hidden while no label is loaded into it. FallbackValue is
            // used when the binding cannot produce a value.
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding("DataContext");
            binding.FallbackValue = false;
            binding.Source = editor;
            binding.Converter = Sydevan.UI.OneWayConverters.VisibleWhenNotNull;
            editor.SetBinding(UserControl.VisibilityProperty, binding);
        }
        catch (Exception ex)
        {
            ApplicationManager.MainWindow.ManageException(ex);
        }
    }
    /// <summary>
    /// Copies the report behind the label now in the editor. The Report and LabelSettings caches
    /// are invalidated before the reload so the new copy appears in the list.
    /// </summary>
    private void DoCopy(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        try
        {

            var labelEdit = editor.DataContext as LabelEdit;
            if (labelEdit != null)
            {
                // Single throws when no report has that id, and the catch below reports the error.
                Report r = Asms2DbContext.GetThreadContext().Set<Report>().Single(x => x.Id == labelEdit.ReportId);
                r.Copy();
                CacheFactory.Invalidate<Report>();
                CacheFactory.Invalidate<LabelSettings>();
                LoadLabelSettings();

                WpfHelpers.ProcessMessage(UserMessage.OK("Label Copied"));
            }
        }
        catch (Exception err)
        {
            WpfHelpers.ProcessException(err);
        }
    }


    #region ----------label settings section----------

    /// <summary>
    /// Builds a LabelEdit from the newly selected row, then sets the button states for that row. A
    /// row with no ProductTypeId makes .Value throw, and the catch shows the message.
    /// </summary>
    private void LabelsGrid_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
    {
        try
        {
            LabelSettings label = LabelsGrid.SelectedItem as LabelSettings;
            if (label != null)
            {
                LabelEdit labelEdit = Context.Create<LabelEdit>();
                labelEdit.TypeId = label.ProductTypeId.Value;
                labelEdit.Condition = label.Condition;
                labelEdit.AvailablePrinters = availablePrinters;
                labelEdit.Id = label.Id;
                labelEdit.ReportId = label.LabelId;
                labelEdit.Printer = label.Report.Printer;
                labelEdit.Name = label.Report.Name;
                labelEdit.IsFallbackLabel = label.IsDefaultAsBool;
                editor.EditValue = labelEdit;
                // Puts the editor into the EntityAttributes panel. When nothing is selected the
                // panel is emptied instead.
                EntityAttributes.ClearAndAdd(editor);
            }
            else
            {
                EntityAttributes.Children.Clear();
            }

            //labels grid in property grid
            PropVGrid.DataContext = null;
            if (label != null)
            {
                intiallabelsettings = label;//save initial settings object in order it doesnt change on save
                PropVGrid.DataContext = label;
                //ui
                ButtonPropEditorDel.IsEnabled = false;
                ButtonPropEditorMoveDown.IsEnabled = true;
                ButtonPropEditorMoveUp.IsEnabled = true;
                ButtonPropMakeDefault.IsEnabled = false;
                //move up move down
                if (label.Id == labelsettings.OrderBy(lab => lab.Position).First().Id)
                {
                    ButtonPropEditorMoveUp.IsEnabled = false;
                }
                if (label.Id == labelsettings.OrderBy(lab => lab.Position).Last().Id)
                {
                    ButtonPropEditorMoveDown.IsEnabled = false;
                }
                //the default label cant be set default again and cant be deleted
                if (!label.IsDefaultAsBool)
                {
                    ButtonPropMakeDefault.IsEnabled = true;
                    ButtonPropEditorDel.IsEnabled = true;
                }
                PrintersComboBox.ItemsSource = availablePrinters;
            }
        }
        catch (Exception err)
        {
            ApplicationManager.MainWindow.ShowError(err.Message);
        }
    }
    /// <summary>
    /// Reloads without an id, so no row is selected again on purpose.
    /// </summary>
    private void DoRefresh(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        try
        {
            LoadLabelSettings();
            ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("labelSettingReloaded"));
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }
    /// <summary>
    /// The limit is the count from the PRD_NOOFPRDLBL module. It is checked before the name dialog
    /// and again just before the insert. Example: with a limit of 5 and 4 labels the dialog opens,
    /// and with 5 labels an error shows instead.
    /// </summary>
    private void DoAddNew(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
        if (labelsettings == null && ApplicationManager.NofModule("PRD_NOOFPRDLBL") > 0 || (labelsettings.Count < ApplicationManager.NofModule("PRD_NOOFPRDLBL")))
        {
            try
            {
                string newname = Sydevan.UI.Modal.Dialog.GetString(Languages.GetLocalizedString("label") + ":", Languages.GetLocalizedString("createNewLabel"), string.Empty, false);
                // A cancelled or empty name ends the handler with no message.
                if (!string.IsNullOrEmpty(newname))
                {
                    // The name is trimmed before the duplicate check, so " Box " is compared as
                    // "Box".
                    newname = newname.Trim();
                    // A name is a duplicate when a cached report with the same PropSetId has
                    // exactly that name.
                    if (Sydevan.Data.Cache.CacheFactory.Get<Report>().Any(x => x.PropSetId == this.SelectedTypeId && x.Name == newname))
                    {
                        ApplicationManager.MainWindow.ShowError($"{Languages.GetLocalizedString("errorLabelOrReportExists")} {newname}");
                    }
                    else
                    {
                        if (labelsettings == null && ApplicationManager.NofModule("PRD_NOOFPRDLBL") > 0 || (labelsettings.Count < ApplicationManager.NofModule("PRD_NOOFPRDLBL")))
                        {
                            ReportsLogic.InsertNewLabel(this.SelectedTypeId, newname);
                            ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("labelCreated"));
                            LoadLabelSettings();
                        }
                        else
                        {
                            ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorMaxNumberOfLabels"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }
        else
        {
            ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorMaxNumberOfLabels"));
        }
    }
    /// <summary>
    /// Reloads the printer list and the rows for the selected type, sets the toolbar state and
    /// status text, and, when selectedid is given, selects that row again.
    /// </summary>
    private void LoadLabelSettings(int? selectedid = null)
    {
        availablePrinters = Sydevan.Asms2.Settings.ConfigurationSetting.AvailablePrintersList;
        // Puts the placeholder first so it is the top choice in the printer combo box.
        availablePrinters.Insert(0, EMPTY_PRINTER_SELECTION);
        // The type filter runs in the database. Rows without a Report are dropped in memory after
        // the first ToList, so later code can read label.Report without a null check.
        labelsettings = Asms2DbContext.GetThreadContext().Set<LabelSettings>().Where(x => x.ProductTypeId == this.SelectedTypeId).ToList().Where(x => x.Report != null).ToList();
        if (labelsettings != null)
            foreach (LabelSettings label in labelsettings)
                if (string.IsNullOrWhiteSpace(label.Report.Printer))
                    label.Report.Printer = EMPTY_PRINTER_SELECTION;

        LabelSettingsStat.Text = string.Empty;
        // The inheritance reset button is shown only for a location or product type that is not
        // the root and has its own labels.
        ButtonResetLabelsInheritance.IsVisible = false;
        ButtonAddLabel.IsEnabled = true;
        ButtonRefresh.IsEnabled = true;
        if (LocationLabels || ProductLabels)
        {
            if (labelsettings != null && labelsettings.Count > 0)
            {
                if (!RootLevel)
                {
                    ButtonResetLabelsInheritance.IsVisible = true;
                }
            }
        }
        //load available items in grid ----------------------
        int countlabels = 0;
        // The grid and properties panel are hidden first and shown again once a list has been
        // loaded.
        LabelsGrid.Visibility = Visibility.Collapsed;
        LabelPropertiesContainer.Visibility = Visibility.Collapsed;
        if (labelsettings != null)
        {
            var labls = labelsettings.OrderBy(ls => ls.Position);
            LabelsGrid.ItemsSource = labls;
            LabelsGrid.Visibility = Visibility.Visible;
            LabelPropertiesContainer.Visibility = Visibility.Visible;
            // With an id, that row is selected, or the first row by Position when the id is gone,
            // as after a delete. Without an id no row is set here.
            if (selectedid != null)
            {
                LabelSettings ls = labelsettings.Where(ls => ls.Id == selectedid.Value).FirstOrDefault();
                LabelsGrid.SelectedItem = ls == null ? labls.FirstOrDefault() : ls; //set default labelsettings object in grid 
            }

            countlabels = labelsettings.Count;
            LabelSettingsStat.Text = countlabels + " " + Languages.GetLocalizedString("labelsAvailable");
        }
        // A non-root location or product type with no labels of its own gets a hint that it
        // inherits from its parent.
        if (LocationLabels || ProductLabels)
        {
            if (!RootLevel)
            {
                if (labelsettings == null || labelsettings.Count == 0)
                {
                    LabelSettingsStat.Text += Environment.NewLine + SelectedTypeName + " " + Languages.GetLocalizedString("typeInherits") +
                       "\r\n" + Languages.GetLocalizedString("selectParent");
                }
            }
        }
        if (labelsettings != null && labelsettings.Count > 0)
        {
            LabelSettingsStat.Text += "\r\n \r\n" + Languages.GetLocalizedString("useConfigTab");
            string defaultprinter = ASMS2.BL.ConfigurationSettings.DefaultPrinter;
            if (!string.IsNullOrWhiteSpace(defaultprinter))
            {
                LabelSettingsStat.Text += "\r\n" + Languages.GetLocalizedString("defaultPrinter") + defaultprinter;
            }
            // Add is hidden when the count reaches the limit. Example: with a limit of 3, three
            // labels hide it and two show it. With no rows its visibility is left as it was.
            if (labelsettings.Count >= ApplicationManager.NofModule("PRD_NOOFPRDLBL"))
            {
                ButtonAddLabel.IsVisible = false;
            }
            else
            {
                ButtonAddLabel.IsVisible = true;
            }
        }
    }

    /// <summary>
    /// Shows the waiter, locks the action bar, and gives the worker the clicked button and a
    /// freshly read copy of the selected label. ReportDesignerLoaded, or the catch here, unlocks
    /// the UI again.
    /// </summary>
    private void DoDesign(object sender, RoutedEventArgs e)
    {
        try
        {
            waiter.DeferedVisibility = true;
            LabelSettingsActionsBar.IsEnabled = false;
            ReportManager.ReportDesignObjects arg = new ReportManager.ReportDesignObjects();
            arg.button = (DevExpress.Xpf.Bars.BarButtonItem)sender;
            LabelSettings ls = LabelsGrid.SelectedItem as LabelSettings;
            // With no selected row, ls is null and this line throws. The catch then undoes the
            // waiter and the locked bar.
            arg.labelsetting = ReportsLogic.GetLabelSettings(ls.ProductTypeId.Value, false).FirstOrDefault(x => x.Id == ls.Id);

            System.ComponentModel.BackgroundWorker wrk = new System.ComponentModel.BackgroundWorker();
            wrk.DoWork += LoadReportDesigner;
            wrk.RunWorkerCompleted += ReportDesignerLoaded;
            wrk.RunWorkerAsync(arg);
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
            waiter.DeferedVisibility = false;
            LabelSettingsActionsBar.IsEnabled = true;
        }
    }
    /// <summary>
    /// make the currently selected label setting the default for this type,
    /// clearing the default flag of any other label setting of this type
    /// </summary>
    private void DoSetDefault(object sender, RoutedEventArgs e)
    {
        int? labelselect = null;
        try
        {
            LabelSettings label = (LabelSettings)PropVGrid.DataContext;
            if (label == null)
            {
                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("noLabelSelected"));
            }
            else
            {
                // labelselect is set only once a label exists, so the reload after the try happens
                // only when a change was attempted.
                labelselect = label.Id;

                //clear production labels defaults (for any product id in this set)
                var qry = Asms2DbContext.GetThreadContext().SetNoInclude<LabelSettings>()
                                             .Where(x => x.ProductTypeId == label.ProductTypeId && x.IsDefault == 1);
                foreach (LabelSettings lab in qry)
                {
                    // SaveState is called before each change and Save after it, for every row that
                    // is modified.
                    lab.SaveState();
                    lab.IsDefaultAsBool = false;
                    lab.Save();
                }

                //set this non-default production label to default
                label.SaveState();
                label.IsDefaultAsBool = true;
                label.Save();

                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("label") + " " + label.Report.Name + " " + Languages.GetLocalizedString("setAsDefaultFor") + " " + SelectedTypeName);

            }
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
        // Runs outside the try, so the list is reloaded and the same row selected again even when
        // saving failed.
        if (labelselect != null)
        {
            LoadLabelSettings(labelselect);
        }
    }

    /// <summary>
    /// Saves the name, printer and condition from the LabelEdit through ReportsLogic. The success
    /// message appears only when UpdateLabelSetting returns true.
    /// </summary>
    private void DoApply(object sender, RoutedEventArgs e)
    {
        int? labelselect = null;
        try
        {
            var ls = editor.DataContext as LabelEdit;

            // When no LabelEdit is loaded, ls is null and this throws before labelselect is set,
            // so no reload follows.
            labelselect = ls.Id;
            string printerValue = ls.Printer;
            if (printerValue == EMPTY_PRINTER_SELECTION)
            {
                printerValue = null;
            }
            if (ReportsLogic.UpdateLabelSetting(ls.Id, ls.Name, printerValue, ls.Condition))
            {
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("updatedSettings"));
            }
        }
        catch (Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
        if (labelselect != null)
        {
            LoadLabelSettings(labelselect);
        }
    }
    /// <summary>
    /// Runs on the worker thread. The arg it returns as the result is read by ReportDesignerLoaded
    /// on the UI thread.
    /// </summary>
    private void LoadReportDesigner(object sender, DoWorkEventArgs e)
    {
        try
        {
            ReportManager.ReportDesignObjects arg = (ReportManager.ReportDesignObjects)e.Argument;
            ReportManager rm = new ReportManager(arg);

            int typeid = 0;
            (Application.Current).Dispatcher.Invoke(() =>
            {
                typeid = this.SelectedTypeId;
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            rm.DesignLabelProduct(typeid);
            e.Result = arg;
        }
        catch (Exception err)
        {
            Common.Logger.Error(err);
            // Rethrown after logging so the exception reaches ReportDesignerLoaded as e.Error.
            throw;
        }
    }

    /// <summary>
    /// Because RunWorkerAsync was called on the UI thread, this runs on the UI thread. It shows the
    /// prepared form modally, then restores the waiter, panels and action bar whether or not an
    /// error occurred.
    /// </summary>
    private void ReportDesignerLoaded(object sender, RunWorkerCompletedEventArgs e)
    {
        if (e.Error != null)
        {
            ApplicationManager.ManageException(e.Error);
        }
        else
        {
            try
            {
                ReportManager.ReportDesignObjects result = e.Result as ReportManager.ReportDesignObjects;
                if (result != null)
                {
                    result.form.ShowDialog();
                }
            }
            catch (Exception err)
            {
                ApplicationManager.ManageException(err);
            }
        }
        this.waiter.DeferedVisibility = false;
        LabelsGrid.Visibility = Visibility.Visible;
        LabelPropertiesContainer.Visibility = Visibility.Visible;
        LabelSettingsActionsBar.IsEnabled = true;
    }
    /// <summary>
    /// Disables the clicked button first so the same row cannot be deleted twice. labelselect stays
    /// null, so the reload does not select any row.
    /// </summary>
    private void DoDelete(object sender, RoutedEventArgs e)
    {
        int? labelselect = null;
        try
        {
            ((DevExpress.Xpf.Bars.BarButtonItem)sender).IsEnabled = false;
            LabelSettings ls = LabelsGrid.SelectedItem as LabelSettings;
            if (ls != null)
            {
                ls.Delete();
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("labelDeleted"));
            }
        }
        catch (Exception ex)
        {
            ApplicationManager.MainWindow.ManageException(ex);
        }
        LoadLabelSettings(labelselect);
    }
    /// <summary>
    /// Opens the expression editor for the condition of the selected row. The result is written to
    /// both the LabelSettings and the LabelEdit but is not saved; Apply saves it from the
    /// LabelEdit.
    /// </summary>
    private void DoEditCondition(object sender, RoutedEventArgs e)
    {
        try
        {
            LabelSettings ls = PropVGrid.DataContext as LabelSettings;
            List<Property> pars = ASMS2.ClientSVC.ClientServiceManager.GetProductTypeProperties(SelectedType.Id);
            PropertyListColumnInfo columnsinfo = new PropertyListColumnInfo(SelectedType.Name);
            Property addp = null;
            foreach (Property prop in pars)
            {
                // Fixed columns such as Id and the type or product names are left out of the
                // columns offered to the condition.
                if ("Id".Eq(prop.Name)
                 || "TypeId".Eq(prop.Name)
                 || "ParentId".Eq(prop.Name)
                 || "IsTemplate".Eq(prop.Name)
                 || "ProductTypeName".Eq(prop.Name)
                 || "ProductName".Eq(prop.Name))
                    continue;
                if (!prop.IsPropertySet)
                {
                    columnsinfo.AddColumn(prop);
                }
                else
                {
                    // A property that is a property set is expanded into its inner properties.
                    // Each copy keeps the owning property in InnerProperty.
                    foreach (Property propinner in prop.ReferencedPropertySet.Properties)
                    {
                        addp = new Property();
                        addp.Id = propinner.Id;
                        addp.Type = propinner.Type;
                        addp.InnerProperty = prop;
                        addp.Name = propinner.Name;
                        columnsinfo.AddColumn(addp);
                    }
                }
            }
            // Name and TypeName are always offered as string columns, and are added here when the
            // type does not already have them.
            if (columnsinfo.Columns.FirstOrDefault(c => c.Name.Eq("Name")) == null)
            {
                addp = new Property();
                addp.Name = "Name";
                addp.DBColumnName = "Name";
                addp.Type = "string";
                columnsinfo.AddColumn(addp);
            }
            if (columnsinfo.Columns.FirstOrDefault(c => c.Name.Eq("TypeName")) == null)
            {
                addp = new Property();
                addp.Name = "TypeName";
                addp.DBColumnName = "TypeName";
                addp.Type = "string";
                columnsinfo.AddColumn(addp);
            }
            // This local ButtonEdit hides the editor field inside the method, so the field is
            // reached as this.editor below. The column info travels to the expression editor in
            // its Tag.
            DevExpress.Xpf.Editors.ButtonEdit editor = new DevExpress.Xpf.Editors.ButtonEdit();
            editor.EditValue = ls.Condition;
            columnsinfo.UnboundExpression = ls.Condition;
            editor.Tag = columnsinfo;
            if (AdvancedExpressionEditor.Edit(editor, false, true))
            {
                ls.Condition = editor.EditValue as string;
                ((LabelEdit)this.editor.DataContext).Condition = ls.Condition;
            }
        }
        catch (Exception ex)
        {
            ApplicationManager.MainWindow.ManageException(ex);
        }
    }
    /// <summary>
    /// ReportsLogic changes the Position. The reload then selects the same id, so the button states
    /// follow its new place; for example, a label moved to the top gets Move Up disabled.
    /// </summary>
    private void DoMoveUp(object sender, RoutedEventArgs e)
    {
        try
        {
            LabelSettings ls = PropVGrid.DataContext as LabelSettings;
            if (ReportsLogic.MoveLabelSettingsUp(ls.Id))
            {
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("labelMovedUp"));
                LoadLabelSettings(ls.Id);
            }
        }
        catch (Exception ex) { ApplicationManager.MainWindow.ManageException(ex); }
    }
    private void DoMoveDown(object sender, RoutedEventArgs e)
    {
        try
        {
            LabelSettings ls = PropVGrid.DataContext as LabelSettings;
            if (ReportsLogic.MoveLabelSettingsDown(ls.Id))
            {
                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("labelMovedDown"));
                LoadLabelSettings(ls.Id);
            }
        }
        catch (Exception ex) { ApplicationManager.MainWindow.ManageException(ex); }
    }
    /// <summary>
    /// Reset Label Settings so that this type inherits the labels of its parent
    /// </summary>
    private void DoInheritLabels(object sender, RoutedEventArgs e)
    {
        try
        {
            if (Sydevan.UI.Modal.Dialog.GetConfirmation(Languages.GetLocalizedString("inheritButton"), $"{Languages.GetLocalizedString("confirmInheritance")}\r\n{Languages.GetLocalizedString("warningInheritance")}"))
            {
                if (ReportsLogic.ResetLabelSettingsInheritance(this.SelectedTypeId))
                {
                    ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("inheritanceSaved"));
                    LoadLabelSettings();
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationManager.MainWindow.ManageException(ex);
        }
    }
    #endregion
}
