/*
 * Lists, edits, copies, deletes and designs the reports that belong to one selected entity type.
 * Nothing loads until SelectedType is set, which enables the add button and calls LoadReports to
 * fill the grid from the report cache. Selecting a grid row builds a ReportEdit that is shown in
 * the shared editor. Apply, Delete and Add save through Report objects, invalidate the "Reports"
 * cache, clear the upToDate flags on the production and sales order layouts, and reload. Copy
 * invalidates the Report cache and reloads. Design runs the report designer on a BackgroundWorker
 * and shows its form when the worker completes.
 */
using System;
using System.Collections.Generic;
using ASMS2.Common;
using ASMS2.UI.Reports;
using Sydevan.Asms2;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Reports;
using Sydevan.Asms2.Settings;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;
using Sydevan.UI;
using Sydevan.UI.Modal;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Sydevan.Reports;
using System.Windows.Threading;
using ASMS2.UI.LayoutGroups;

namespace ASMS2.UI.Controls
{
  /// <summary>
  /// Interaction logic for ReportsEditor.xaml
  /// </summary>
  public partial class ReportsEditor : UserControl
  {
    /// <summary>
    /// Placeholder shown as the first printer choice; DoApply turns it back into null before
    /// saving.
    /// </summary>
    public const string EMPTY_PRINTER_SELECTION = "-- DEFAULT PRINTER --";

    /// <summary>
    /// Grid contents, replaced on each LoadReports; DoApply finds the report to update here by id.
    /// </summary>
    private List<Report> reports;
    /// <summary>
    /// One editor is reused for every selection; Apply and Copy read its DataContext as a
    /// ReportEdit, and LoadReports clears it.
    /// </summary>
    private ObjectEdit editor = new ObjectEdit();
    PropertySetTable selectedtype;
    /// <summary>
    /// Rebuilt on each load with the placeholder at index 0, then shared by every new ReportEdit
    /// and by the printers combo.
    /// </summary>
    List<string> availablePrinters;

    public ReportsEditor()
    {
      try
      {
        InitializeComponent();
        ReportsStat.Text = "";
        ButtonAddReport.IsEnabled = false;//enabled after selecting the entity type
        ButtonAddReport.ItemClick += ButtonAddReport_ItemClick;
        ReportsGrid.SelectedItemChanged += ReportsGrid_SelectedItemChanged;
        ButtonRefresh.ItemClick += DoRefresh;
        ButtonPropEditorApply.ItemClick += DoApply;
        ButtonPropEditorCopy.ItemClick += DoCopy;
        ButtonPropEditorDel.ItemClick += DoDelete;
        ButtonPropEditorDesign.ItemClick += DoDesign;
      }
      catch (Exception ex)
      {
        ApplicationManager.MainWindow.ManageException(ex);
      }
    }

    /// <summary>
    /// Fetches the report from the thread's DbContext by the editor's id. Single throws when no
    /// report or more than one matches, and the catch below reports it. The reload passes no id, so
    /// no row is reselected.
    /// </summary>
    private void DoCopy(object sender, ItemClickEventArgs e)
    {
      try
      {
        ReportEdit re = this.editor.DataContext as ReportEdit;
        if (re != null)
        {
          var report = Asms2DbContext.GetThreadContext().Set<Report>().Single(x => x.Id == re.Id);
          report.Copy();

          CacheFactory.Invalidate<Report>();
          this.LoadReports();
          WpfHelpers.ProcessMessage(UserMessage.OK("Report Copied"));
        }
      }
      catch (Exception ex)
      {
        WpfHelpers.ProcessException(ex);
      }
    }

    /// <summary>
    /// selectedid is captured first, so the reload after the catch reselects the same report even
    /// when saving fails. If the editor holds no ReportEdit, re.Id throws before selectedid is set,
    /// and no reload happens.
    /// </summary>
    private void DoApply(object sender, RoutedEventArgs e)
    {
      int? selectedid = null;
      try
      {
        ReportEdit re = this.editor.DataContext as ReportEdit;
        selectedid = re.Id;
        string printer = re.Printer;
        //Empty Selection Corresponds to passing a NULL value to the Printing API
        if (printer == EMPTY_PRINTER_SELECTION) printer = null;

        // The report is looked up in the loaded list, not the database. If it is no longer listed,
        // nothing is saved and no message appears, but the grid still reloads.
        Report r = this.reports.FirstOrDefault(x => x.Id == re.Id);
        if (r != null)
        {
          r.Name = re.Name;
          r.Printer = printer;
          r.ReportSource = re.ReportSource;
          r.Save();

          ApplicationManager.MainWindow.ShowSuccess("Report Saved succesfully");
          CacheFactory.Invalidate("Reports");
          LayoutProductionOrders.upToDate = false;
          LayoutSalesOrders.upToDate = false;
        }
      }
      catch (Exception ex)
      {
        ApplicationManager.ManageException(ex);
      }
      // Sits outside the try so the grid refreshes after a failed save too.
      if (selectedid.HasValue) LoadReports(selectedid);
    }

    /// <summary>
    /// The clicked button is disabled here and enabled again on the next selection. selectedid
    /// stays null, so the reload restores no selection.
    /// </summary>
    private void DoDelete(object sender, RoutedEventArgs e)
    {
      int? selectedid = null;
      try
      {
        (sender as BarButtonItem).IsEnabled = false;

        Report r = this.ReportsGrid.SelectedItem as Report;
        if (r != null)
        {
          r.Delete();
          ApplicationManager.MainWindow.ShowSuccess("Report Deleted succesfully");
          CacheFactory.Invalidate("Reports");
          LayoutProductionOrders.upToDate = false;
          LayoutSalesOrders.upToDate = false;
        }
      }
      catch (Exception ex)
      {
        ApplicationManager.MainWindow.ManageException(ex);
      }
      // Runs even after an exception, so the grid always reflects the current cache.
      LoadReports(selectedid);
    }

    /// <summary>
    /// Packs the clicked button and the selected report into ReportDesignObjects for the worker.
    /// LoadReportDesigner runs off the UI thread, and ReportDesignerLoaded runs when it completes.
    /// </summary>
    private void DoDesign(object sender, RoutedEventArgs e)
    {
      try
      {
        this.waiter.DeferedVisibility = true;

        ReportManager.ReportDesignObjects rdo = new ReportManager.ReportDesignObjects();
        rdo.button = (BarButtonItem)sender;
        rdo.rep = this.ReportsGrid.SelectedItem as Report;

        var bw = new BackgroundWorker();
        bw.DoWork += LoadReportDesigner;
        bw.RunWorkerCompleted += ReportDesignerLoaded;
        bw.RunWorkerAsync(rdo);
      }
      catch (Exception ex)
      {
        ApplicationManager.ManageException(ex);
      }
    }

    /// <summary>
    /// An exception thrown in DoWork arrives here as e.Error; otherwise the designer form is shown
    /// modally. The waiter is hidden and the grid and properties are made visible in both cases.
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
          ReportManager.ReportDesignObjects rdo = (ReportManager.ReportDesignObjects)e.Result;
          if (rdo != null)
          {
            rdo.form.ShowDialog();
          }
        }
        catch (Exception ex)
        {
          ApplicationManager.ManageException(ex);
        }
      }
      this.waiter.DeferedVisibility = false;
      this.ReportsGrid.Visibility = Visibility.Visible;
      this.ReportPropertiesContainer.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Runs on the worker thread. Invoke blocks the worker until the dispatcher runs the lambda at
    /// ContextIdle priority.
    /// </summary>
    private void LoadReportDesigner(object sender, DoWorkEventArgs e)
    {
      try
      {
        ReportManager.ReportDesignObjects rdo = (ReportManager.ReportDesignObjects)e.Argument;
        ReportManager rm = new ReportManager(rdo);
        int typeid = 0;

        Application.Current.Dispatcher.Invoke(() =>
        {
          typeid = this.SelectedTypeId;
        }, DispatcherPriority.ContextIdle);
        rm.DesignReport();
        e.Result = rdo;
      }catch(Exception ex)
      {
        ASMS2.Common.Logger.Error(ex);
        // Rethrowing after logging lets the BackgroundWorker pass the exception to
        // ReportDesignerLoaded as e.Error.
        throw;
      }
    }

    private void DoRefresh(object sender, ItemClickEventArgs e)
    {
      try
      {
        LoadReports();
        ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("labelSettingReloaded", ""));
      }
      catch (Exception ex)
      {
        ApplicationManager.ManageException(ex);
      }
    }

    /// <summary>
    /// Builds a fresh ReportEdit from the selected report on each change. If PropSetId is null,
    /// .Value throws InvalidOperationException, which is shown as an error message.
    /// </summary>
    private void ReportsGrid_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
    {
      try
      {
        Report r = this.ReportsGrid.SelectedItem as Report;
        if (r != null)
        {
          ReportEdit reportEdit = Context.Create<ReportEdit>();
          reportEdit.PropertySetId = r.PropSetId.Value;
          reportEdit.AvailablePrinters = availablePrinters;
          reportEdit.Id = r.Id;
          reportEdit.Printer = r.Printer;
          reportEdit.Name = r.Name;
          reportEdit.ReportSource = r.ReportSource;
          this.editor.EditValue = reportEdit;
          this.EntityAttributes.ClearAndAdd(editor);
          this.PropVGrid.DataContext = null;
          if (r != null)
          {
            this.PropVGrid.DataContext = r;
			ButtonPropEditorDel.IsEnabled = true;
            this.PrintersComboBox.ItemsSource = this.availablePrinters;
          }
        }
      }
      catch (Exception ex)
      {
        ApplicationManager.MainWindow.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// The dialog callback sets TypeId from the current selection before saving, so the new report
    /// belongs to the displayed type. It returns a success message, or null after the exception has
    /// been handled.
    /// </summary>
    private void ButtonAddReport_ItemClick(object sender, ItemClickEventArgs e)
    {
      AddReport addReport = Context.Create<AddReport>();

      if (Dialog.ShowDialog<AddReport>("Create new Report", addReport, (x) =>
      {
        try
        {
          addReport.TypeId = this.SelectedTypeId;
          addReport.Save();
          return String.Format("Succesfully created a report with name : {0}", addReport.Name);
        }
        catch (Exception ex)
        {
          ApplicationManager.ManageException(ex);
        }
        return null;
      }, false))
      {
        // Runs only when ShowDialog returns true; the caches are then refreshed and the grid is
        // reloaded without a selection.
        CacheFactory.Invalidate("Reports");
        LayoutProductionOrders.upToDate = false;
        LayoutSalesOrders.upToDate = false;
        LoadReports();
      }
    }

    /// <summary>
    /// Entry point of the control: the setter rejects null, enables Add and loads that type's
    /// reports.
    /// </summary>
    public PropertySetTable SelectedType
    {
      get { return this.selectedtype; }
      set
      {
        if (value == null) throw new ArgumentNullException("value");
        this.selectedtype = value;
        this.ButtonAddReport.IsEnabled = true;
        LoadReports();
      }
    }

    /// <summary>
    /// -1 when no type is set; otherwise the type's Id, which LoadReports matches against
    /// PropSetId.
    /// </summary>
    public int SelectedTypeId
    {
      get
      {
        if (SelectedType == null) return -1;
        return SelectedType.Id;
      }
    }

    public bool RootLevel
    {
      get
      {
        // Requires a selected type; true only for type 2 with id 1 or type 1 with id 10.
        if (this.selectedtype == null) throw new ArgumentNullException("SelectedType");
        if (this.selectedtype.Type == 2/*Header*/) return SelectedTypeId == 1; /*Sales Document*/
        else if (this.selectedtype.Type == 1/*Rows*/) return SelectedTypeId == 10; /*Document Row*/
        else return false;
      }
    }

    private void LoadReports(int? selectedid = null)
    {
      //de facto refresh
      availablePrinters = ConfigurationSetting.AvailablePrintersList;
      // Puts the placeholder at index 0 so that it is listed first.
      availablePrinters.Insert(0, EMPTY_PRINTER_SELECTION);

      // Keeps reports of the current type; an IsLabel value of null counts as not a label.
      reports = CacheFactory.Get<Report>()
                            .Where(x => x.PropSetId == this.SelectedTypeId && !x.IsLabel.GetValueOrDefault())
                            .ToList();

      // Both are cleared first, so the grid stays empty and the editor unbound when no reports
      // match.
      this.ReportsGrid.ItemsSource = null;
      this.editor.DataContext = null;
      string typename = this.SelectedType == null ? string.Empty : this.SelectedType.Name;

      if (reports != null && reports.Count > 0)
      {
        this.ReportsGrid.ItemsSource = reports;
        // A selection is restored only when an id is passed. For example, applying report 7
        // reselects 7; if 7 has gone, the first report is selected instead.
        if (selectedid != null)
        {
          var report = reports.Where(r => r.Id == selectedid.Value)
                              .FirstOrDefault();
          this.ReportsGrid.SelectedItem = report == null ? reports.FirstOrDefault() : report;
        }
      }
    }
  }
}
