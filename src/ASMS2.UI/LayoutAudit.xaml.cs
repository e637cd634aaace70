/*
 * Shows audit entries in a grid that is set up and localized at construction and bound to an
 * instant-feedback source whenever the control loads. A handler shows the current cell's text,
 * JSON-formatted, in a read-only dialog. Setup exceptions go to the application's exception
 * manager.
 */
using Sydevan.Asms2;
using Sydevan.Asms2.Audit;
using Sydevan.Asms2.Localization;
using Sydevan.Data.Dynamic;
using Sydevan.UI;
using DevExpress.Data.Linq;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ASMS2.UI
{
  /// <summary>
  /// Interaction logic for LayoutAudit.xaml
  /// </summary>
  public partial class LayoutAudit : UserControl
  {
    public LayoutAudit()
    {
      try
      {
        InitializeComponent();
        (auditGrid.View as TableView).ShowAutoFilterRow = false;
        UIConfigurationOptions.IntializeGridOptions(auditGrid);
        Loading.Visibility = Visibility.Collapsed;
        Loaded += LayoutAudit_Loaded;
        (auditGrid.View as TableView).WaitIndicatorType = WaitIndicatorType.Default;
        Loading.Text = Languages.GetLocalizedString("loadingEntries");
        PanelEntries.Caption = Languages.GetLocalizedString("auditEntries");
        UIConfigurationOptions.InitializeLayoutManager(DockManagerLayoutGroupAudit);
        UIConfigurationOptions.ApplyGridLayout(auditGrid);
        foreach (var column in auditGrid.Columns)
        {
          // Each column's field name serves as its localization key.
          column.Header = Languages.GetLocalizedString(column.FieldName);
        }
      }
      catch (Exception ex)
      {
        ApplicationManager.ManageException(ex);
      }
    }

    /// <summary>
    /// Loaded can fire again on reattachment, so any earlier disposable source is disposed before a
    /// new one is bound.
    /// </summary>
    void LayoutAudit_Loaded(object sender, RoutedEventArgs e)
    {
      (auditGrid.ItemsSource as IDisposable)?.Dispose();
      auditGrid.ItemsSource = new EntityInstantFeedbackSource(x =>
      {
        // Rows are keyed by Id and queried from the AuditItem set of the current thread's context.
        x.KeyExpression = "Id";
        x.QueryableSource = ((DynamicDbContext)Asms2DbContext.GetThreadContext()).Set<AuditItem>();
      });
    }


    private void Grid_ShowPayload(object sender, RoutedEventArgs e)
    {

      var dlg = new DXDialog { Title = "Payload data", Width = 600, Height = 400, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow };
      // Non-string cell values become null before formatting.
      var json = BO.DataUtils.FormatJson(auditGrid.CurrentCellValue as string);
      dlg.Content = new TextEdit
      {
        HorizontalContentAlignment = HorizontalAlignment.Left,
        VerticalContentAlignment = VerticalAlignment.Top,
        AcceptsReturn = true,
        AcceptsTab = true,
        IsReadOnly = true,
        EditValue = json
      };
      dlg.ShowDialog(MessageBoxButton.OK);
    }


  }
}
