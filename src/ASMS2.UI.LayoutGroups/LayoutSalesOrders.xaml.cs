/*
 * A WPF user control with three linked grids: sales orders, parts and operations. Selecting a
 * sales order filters the parts grid to that order, and selecting a part filters the operations
 * grid to that part. A Reports dropdown on the sales-order grid is built from cached reports of
 * the sales-order property set, and each entry opens a print preview for the rows the user picked.
 * A nested settings class keeps a ShowOperations flag as JSON in a ConfigurationSetting row, and
 * ApplySettings shows or hides the operations panel to match it.
 */
using Sydevan.Asms2;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.UI;
using Sydevan.UI.Modal;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ASMS2.UI.Reports;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Production;
using System.Linq.Expressions;
using Sydevan.Asms2.Reports;
using Sydevan.Asms2.Settings;
using static ASMS2.UI.Reports.ReportManager;

namespace ASMS2.UI.LayoutGroups
{
    /// <summary>
    /// Interaction logic for LayoutSalesOrders.xaml
    /// </summary>
    public partial class LayoutSalesOrders : UserControl
    {
        /// <summary>
        /// One sub-item is reused for the control's lifetime; CreateReportsButton clears and
        /// refills its items, so a rebuild does not duplicate entries.
        /// </summary>
        private readonly BarSubItem reportsButton = new BarSubItem();
        /// <summary>
        /// Static, so it is shared by every instance of the control. It is set inside the report
        /// loop, so it stays false when no report matched, and the Loaded handler then tries the
        /// build again.
        /// </summary>
        public static bool upToDate = false;

        /// <summary>
        /// Creates the reports dropdown list for sales orders layout, dynamically populating based on reports
        /// </summary>
        void CreateReportsButton()
        {
            reportsButton.Content = "Reports";
            reportsButton.Items.Clear();

            // get all property sets
            var propertySets = CacheFactory.Get<PropertySetTable>();

            // Single throws unless exactly one property set has the SalesOrder type.
            var salesOrderSet = propertySets.Single(x => x.Type == PropertySetType.SalesOrder);

            // for all reports of that property set, add to the dropdown menu
            var reports = CacheFactory.Get<Report>().Where(x => x.IsLabel == false && !string.IsNullOrWhiteSpace(x.ReportSource) && x.PropSetId == salesOrderSet.Id);
            foreach (var r in reports)
            {
                var reportButton = new BarButtonItem();
                reportButton.Content = r.Name;
                reportButton.ItemClick += async (s, e) =>
                {
                    Cursor = Cursors.Wait;
                    // Yields to the dispatcher so the wait cursor can show before the report work
                    // runs on the UI thread.
                    await Task.Delay(100);

                    try
                    {
                        // retrieve grids
                        var grid = salesOrdersGrid.GetCurrentGrid();

                        // get data
                        IList business_entities = null;
                        // Rows are chosen in priority order: the rows under a focused group row,
                        // then the selected rows, then the current row. With none of these, an
                        // exception is raised and handled in the catch below.
                        if (grid.IsGroupRowHandle(grid.View.FocusedRowHandle))
                        {
                            business_entities = new List<BusinessEntity>();
                            // Starts at the visible index just after the group row (a group at
                            // index 4 starts at 5) and stops at the first visible row that is not
                            // a BusinessEntity.
                            for (int i = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowHandle) + 1; grid.GetRow(grid.GetRowHandleByVisibleIndex(i)) is BusinessEntity; i++)
                            {
                                business_entities.Add((BusinessEntity)grid.GetRow(grid.GetRowHandleByVisibleIndex(i)));
                            }
                        }
                        else if (grid.SelectedItems?.Count > 0)
                        {
                            business_entities = grid.SelectedItems;
                        }
                        else if (grid.CurrentItem is not null)
                        {
                            business_entities = new List<BusinessEntity>() { (BusinessEntity)grid.CurrentItem };
                        }
                        else
                        {
                            throw new Exception("No selection");
                        }

                        // The report is read again by Id from the thread's database context
                        // instead of reusing the cached instance.
                        var rep = Asms2DbContext.GetThreadContext().Set<Report>().Single(x => x.Id == r.Id);

                        var reportDesignObjects = new ReportDesignObjects()
                        {
                            rep = rep
                        };

                        var reportManager = new ReportManager(reportDesignObjects);
                        reportManager.LaunchReportInPrintPreview(business_entities);
                    }
                    catch (Exception exc)
                    {
                        // Any failure, including the "No selection" case, is passed here; the
                        // finally block then restores the cursor.
                        WpfHelpers.ProcessException(exc);
                    }
                    finally
                    {
                        Cursor = Cursors.Arrow;
                    }
                };
                reportsButton.Items.Add(reportButton);
                upToDate = true;
            }
        }

        public LayoutSalesOrders()
        {
            InitializeComponent();

            // Set-up the first multi-grid
            salesOrdersGrid.AddButton(Languages.GetLocalizedString("import", ""), Import, "Copy");
            salesOrdersGrid.AddRefreshButton();
            salesOrdersGrid.AddDeleteButton();
            salesOrdersGrid.AddApplyButton();
            salesOrdersGrid.AddRowCountLabel();
            salesOrdersGrid.AddButton(Languages.GetLocalizedString("configuration", "Configuration"), x => { Configure(); return (UserMessage)null; }, "Settings");
            salesOrdersGrid.SingleGridCaption = SalesOrder.Metadata.SalesOrder;
            salesOrdersGrid.AllowGridViewsCustomization = true;
            salesOrdersGrid.GridViewLayoutsKey = "GridViews_SalesOrders";

            // Set-up the second multi-grid
            componentsGrid.SingleTypeId = CacheFactory.Get<PropertySetTable>().Where(x => x.Type == PropertySetType.ComponentType && x.Name.Equals("Part", StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Id).FirstOrDefault();
            // The parts grid shows no rows until a sales order is selected.
            componentsGrid.Filter = "False";
            componentsGrid.AddRefreshButton();
            componentsGrid.AddDeleteButton();
            componentsGrid.AddApplyButton();
            componentsGrid.AddRowCountLabel();
            componentsGrid.SingleGridCaption = Languages.GetLocalizedString("parts", "");
            componentsGrid.AllowGridViewsCustomization = true;
            componentsGrid.GridViewLayoutsKey = "GridViews_Componenets";

            // Set accessor methods for multi-grid(s)
            salesOrdersGrid.Factory = () => { return Asms2DbContext.GetThreadContext().Set<SalesOrder>(); };
            componentsGrid.Factory = () => { return Asms2DbContext.GetThreadContext().Set<Component>(); };

            // Register events
            salesOrdersGrid.SelectionChanged += (object s, BusinessEntity e) =>
            {
                var id = salesOrdersGrid.SelectedId;

                // Only a positive id filters the parts; for example, SelectedId 42 gives
                // "IdProject = 42". A null, zero or negative id sets the filter back to "False".
                if (id is not null and > 0)
                {
                    componentsGrid.Filter = "IdProject = " + id;
                }
                else
                {
                    componentsGrid.Filter = "False";
                }
            };

            componentsGrid.AfterSave += (s, e) =>
            {
                // Operations are refreshed after a parts save only when the operations panel is
                // shown.
                if (LayoutSalesOrdersSettings.Instance.ShowOperations)
                {
                    operationsGrid.RefreshData();
                }
            };

            // Set-up the operations multi-grid
            operationsGrid.Filter = "False";
            operationsGrid.AddRefreshButton();
            operationsGrid.AddDeleteButton();
            operationsGrid.AddApplyButton();
            operationsGrid.AddRowCountLabel();
            operationsGrid.SingleGridCaption = Languages.GetLocalizedString("Operations", "");
            operationsGrid.AllowGridViewsCustomization = true;
            operationsGrid.GridViewLayoutsKey = "GridViews_Operations";
            operationsGrid.Factory = () => { return Asms2DbContext.GetThreadContext().Set<Operation>(); };

            // Register events
            componentsGrid.SelectionChanged += (sender, e) =>
            {
                var id = componentsGrid.SelectedId;

                // Unlike the sales-order handler, any non-null id is used as the filter here, with
                // no range check.
                if (id is not null)
                {
                    operationsGrid.Filter = "ComponentId = " + id;
                }
                else
                {
                    operationsGrid.Filter = "False";
                }
            };

            // The reports menu is filled before it is attached to the sales-order grid;
            // ApplySettings then sets whether the operations panel is shown.
            CreateReportsButton();
            salesOrdersGrid.AddBarSubItem(reportsButton);
            ApplySettings();

            this.Loaded += LayoutSalesOrders_Loaded;
        }

        private void LayoutSalesOrders_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebuilds the menu on load when the constructor's build added no report.
            if (!upToDate)
            {
                CreateReportsButton();
            }
        }

        private UserMessage Import(object arg)
        {
            // Show the import dialog - open only the part class
            if (LayoutImportExportExec.StartImportWizard(null, null, typeof(Component).FullName + "[", false))
            {
                // The sales-order grid is refreshed only when the wizard returns true.
                salesOrdersGrid.RefreshData();
            };

            return "";
        }

        public void Configure()
        {
            // Instance deserializes a new object on each read, so the dialog edits this copy
            // alone.
            var settings = LayoutSalesOrdersSettings.Instance;

            // Changes are saved only when the dialog returns true; ApplySettings runs either way
            // and reads the settings again, so a cancelled edit does not change the layout.
            if (Dialog.ShowDialog("Configuration", settings, x => null, false))
            {
                settings.Save();
            }

            ApplySettings();
        }

        private void ApplySettings()
        {
            if (LayoutSalesOrdersSettings.Instance.ShowOperations)
            {
                // The Parent check keeps the panel from being added twice, and the check below
                // keeps it from being removed when it is already detached.
                if (operationsPanel.Parent == null)
                {
                    componentsAndOperations.Items.Add(operationsPanel);
                }
            }
            else
            {
                if (operationsPanel.Parent != null)
                {
                    componentsAndOperations.Items.Remove(operationsPanel);
                }
            }
        }

        /// <summary>
        /// Settings of the layout sales orders user control.
        /// </summary>
        public abstract class LayoutSalesOrdersSettings : BusinessEntity
        {
            /// <summary>
            /// The same setting name is used by Save and by Instance to find the JSON row.
            /// </summary>
            public static string Key => "LayoutSalesOrdersSettings";

            public override int Save()
            {
                // The cache is used only to learn whether a row exists and what its Id is.
                var setting = CacheFactory.Get<ConfigurationSetting>().Where(x => x.SettingName == Key).FirstOrDefault();

                using (var dx = Sydevan.Asms2.Asms2DbContext.CreateContext())
                {
                    if (setting != null)
                    {
                        // The row is loaded again through the new context so that this context
                        // tracks the change.
                        setting = dx.Set<ConfigurationSetting>().FirstOrDefault(x => x.Id == setting.Id);
                        dx.Entry(setting).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        // When no row exists, a new one is created with fixed format and type
                        // values.
                        setting = dx.AddNew<Sydevan.Asms2.Settings.ConfigurationSetting>();
                        setting.SettingName = Key;
                        setting.SettingFormat = "JSON";
                        setting.SettingType = "UI";
                    }

                    // The whole settings object, including ShowOperations, is written as the row's
                    // JSON.
                    setting.Settings = JsonConvert.SerializeObject(this);

                    dx.SaveChanges();

                    // Invalidating the cache entry lets the next read of Instance see the saved
                    // JSON.
                    CacheFactory.Invalidate(setting);

                    return 1;
                }
            }

            public static LayoutSalesOrdersSettings Instance
            {
                get
                {
                    var json = CacheFactory.Get<ConfigurationSetting>().Where(x => x.SettingName == Key).Select(x => x.Settings).FirstOrDefault();

                    if (!System.String.IsNullOrWhiteSpace(json))
                    {
                        // The class is abstract, so the JSON is read into the proxy type that
                        // Context registers for it.
                        return (LayoutSalesOrdersSettings)JsonConvert.DeserializeObject(json, Sydevan.Data.Business.Context.GetRules<LayoutSalesOrdersSettings>().ProxyType);
                    }

                    // With no row, or only blank JSON, a new instance with default values is
                    // returned.
                    return Context.Create<LayoutSalesOrdersSettings>();
                }
            }

            public LayoutSalesOrdersSettings()
            {
                // The operations panel is hidden by default.
                ShowOperations = false;
            }

            [Display(Name = "Show Opertions")]
            public virtual bool ShowOperations { get; set; }
        }
    }
}
