/*
 * Builds Sydevan report data sources from ASMS2 property sets and uses them to design, preview and
 * print reports and labels. Each instance wraps a ReportDesignObjects holding a label setting or a
 * report definition. Every public entry point first sets TypeId, Count and DataSource, which
 * LoadReportDataSource and LoadReport then read, so those fields must be assigned before either is
 * called. Printing goes either in process through PrinterUtils, whose completion arrives on a
 * static PrintingDone handler, or to a remote printer service, whose request ids are polled from a
 * static ActionBlock. Both paths end in HandlePrintResponse.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using System.Windows.Threading;
using Sydevan.Asms2.Reports;
using Sydevan.Data;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;
using Sydevan.Reports.DataSource;
using Sydevan.Reports.Forms;
using Sydevan.Reports.Printer;
using Sydevan.Reports.Serialization;
using Sydevan.Reports.Utils;
using DevExpress.Xpf.Bars;
using DevExpress.XtraReports.UI;
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.Common;
using ASMS2.ClientSVC;

using Languages = Sydevan.Asms2.Localization.Languages;

namespace ASMS2.UI.Reports
{
    public class ReportManager
    {
        /// <summary>
        /// LoadReport stores the loaded report in report and DesignLabel stores the designer in
        /// form. Wherever both labelsetting and rep are checked, labelsetting wins.
        /// </summary>
        public class ReportDesignObjects
        {
            public LabelSetting labelsetting;
            public Report rep;
            public BarButtonItem button;
            public SydevanXRDesignForm form;

            public BaseSydevanReport report;
        }

        private readonly ReportDesignObjects rdo;
        /// <summary>
        /// Its runtime type (DataTable, BindingRow, Dictionary&lt;string, object&gt; or a sequence
        /// of dictionaries) decides how LoadReportDataSource builds rows. TypeId is the property
        /// set id passed to GetProperties, and Count is only read for the single-dictionary case.
        /// </summary>
        private object DataSource { get; set; }
        private int TypeId;
        private int Count;

        /// <summary>
        /// An ActionBlock with default options handles one request id at a time, so follow-ups are
        /// polled one after another. Exceptions are caught here because an exception escaping the
        /// delegate would fault the block, and later Posts would be declined.
        /// </summary>
        private static readonly ActionBlock<Guid> sentRequestsQueue = new ActionBlock<Guid>(requestid =>
        {
            try
            {
                FollowOnPrintRequest(requestid);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        });
        /// <summary>
        /// Set once the static PrintingDone handler is attached, so repeated in-process prints do
        /// not stack handlers.
        /// </summary>
        private static bool registeredpiphandler = false;

        private static Sydevan.Reports.Printer.PrinterProxy _serviceproxy;

        /// <summary>
        /// Created lazily on first use and then reused. GetValueOrDefault turns an unset port into
        /// 0.
        /// </summary>
        private static Sydevan.Reports.Printer.PrinterProxy ServiceProxy
        {
            get
            {
                if (_serviceproxy == null)
                {
                    _serviceproxy = new PrinterProxy(
                        ConfigurationSettings.RemotePrinterAddress,
                        ConfigurationSettings.RemotePrinterPort.GetValueOrDefault());
                }
                return _serviceproxy;
            }
        }

        /// <summary>
        /// Accepts the object if either labelsetting or rep is set. The exception names
        /// labelsetting even when both are missing.
        /// </summary>
        public ReportManager(ReportDesignObjects rdo)
        {
            if (rdo == null) throw new ArgumentNullException("rdo");
            if (rdo.labelsetting == null && rdo.rep == null) throw new ArgumentNullException("rdo.labelsetting");

            this.rdo = rdo;
        }

        public static void Init()
        {
        }



        /// <summary>
        /// Leaves rep null. DesignReport and LaunchReportInPrintPreview dereference rdo.rep, so
        /// they need the other constructor.
        /// </summary>
        public ReportManager(LabelSetting ls)
        {
            if (ls == null) throw new ArgumentNullException("ls");

            rdo = new ReportDesignObjects { labelsetting = ls };
        }

        /// <summary>
        /// Turns every dictionary entry into a named RowItem. Null and DBNull entries keep an unset
        /// Value, and other values are formatted invariantly; e.g. {"Qty": 3, "Lot": null} yields
        /// Qty = "3" and a valueless Lot.
        /// </summary>
        private Sydevan.Reports.DataSource.Row GetReportDataSourceRow(Dictionary<string, object> dict)
        {
            var row = new Sydevan.Reports.DataSource.Row();

            foreach (var x in dict)
            {
                var rowItem = new RowItem { Name = x.Key };

                if (x.Value != null && x.Value != DBNull.Value)
                {
                    rowItem.Value = x.Value.ToStringInvariant();
                }

                row.RowItems.Add(rowItem);
            }

            return row;
        }

        /// <summary>
        /// Gives the designer a schema with no rows. By default it uses the entity type of the
        /// report's property set. When ReportSource names an IQueryable property, it uses that
        /// query's element type instead, read from a throwaway instance.
        /// </summary>
        public void DesignReport()
        {
            var propTable = CacheFactory.Get<Sydevan.Asms2.PropertySetTable>(rdo.rep.PropSetId.Value);
            Type reportDataSourceType = propTable.GetEntityType();
            if (!string.IsNullOrWhiteSpace(rdo.rep.ReportSource))
            {
                object tmpref = Activator.CreateInstance(reportDataSourceType);
                PropertyInfo extendedprop = tmpref.GetType().GetCachedProperty(rdo.rep.ReportSource);
                var type = ((IQueryable)extendedprop.GetValue(tmpref, null)).ElementType;

                reportDataSourceType = type;
            }
            DataTable dt = new DataTable();
            var propinfo = Sydevan.Data.Business.Context.GetRules(reportDataSourceType).GetDefinedProperties();
            foreach (var p in propinfo)
            {
                dt.Columns.Add(p.Name, p.PropertyType.GetValueType());
            }
            this.TypeId = rdo.rep.PropSetId.Value;
            this.DataSource = dt;

            DesignLabel();
        }

		/// <summary>
		/// Fills the merged property-set schema with up to 5 sample products that match the label's
		/// condition. When none are found it only logs, so the designer opens on an empty table.
		/// </summary>
		public void DesignLabelProduct(int ProductTypeId)
		{
			this.TypeId = ProductTypeId;
			var dt = PropertySets.Get(ProductTypeId).MergedWithBase.AsDataTable();

			var products = ClientServiceManager.GetFirstProducts(ProductTypeId, true, 5, rdo.labelsetting == null ? "" : rdo.labelsetting.Condition);
			if (products == null || products.Count == 0)
			{
				Logger.Info("Found no product with product type id " + ProductTypeId.ToString());
			}
			else
				foreach (var p in products) p.BindingRow.AddToTable(dt);

			DataSource = dt;

			DesignLabel();
		}


		/// <summary>
		/// Each entity contributes the rows of its ReportSource query. Columns are added only on
		/// the first pass and skip properties whose type is itself a BusinessEntity. Later entities
		/// are assumed to share the first element type, and null values are stored as DBNull.
		/// </summary>
		public void LaunchReportInPrintPreview(IList entities)
        {
            try
            {
                var dataSource = new DataTable();

                foreach (var entity in entities)
                {
                    this.TypeId = rdo.rep.PropSetId.Value;
                    var resultset = entity.GetType().GetCachedProperty(rdo.rep.ReportSource).GetValue(entity, null) as IQueryable;
                    var type = resultset.ElementType;
                    // On the first pass DataSource still holds an earlier value. After it is set
                    // to dataSource this test is false, so columns are not added twice.
                    if (DataSource != dataSource)
                    {
                        foreach (var p in Sydevan.Data.Business.Context.GetRules(type).GetDefinedProperties().Where(x => !typeof(Sydevan.Data.Business.BusinessEntity).IsAssignableFrom(x.PropertyType)))
                        {
                            dataSource.Columns.Add(p.Name, p.PropertyType.GetValueType());
                        }

                        this.TypeId = rdo.rep.PropSetId.Value;
                        this.DataSource = dataSource;
                    }

                    foreach (Sydevan.Data.Business.BusinessEntity x in resultset)
                    {
                        DataRow dtrow = dataSource.NewRow();

                        foreach (DataColumn column in dataSource.Columns)
                        {
                            dtrow[column] = x.GetValue<object>(column.ColumnName) ?? DBNull.Value;
                        }

                        dataSource.Rows.Add(dtrow);
                    }
                }

                // Because ReportSource is set here, LoadReportDataSource takes its DataTable
                // branch and copies these columns as fields.
                var rep = LoadReport(ReportAction.PREVIEW);

                rep.CreateDocument(true);
                rep.ShowPreviewDialog();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Every element of rows becomes one report row. Count is not read on this path.
        /// </summary>
        public void LaunchReportPrintPreview(int typeId, IEnumerable<IDictionary<string,object>> rows)
        {
            try
            {
                this.TypeId = typeId;
                this.DataSource = rows;

                var report = LoadReport(ReportAction.PREVIEW);
                report.CreateDocument(true);
                report.ShowPreviewDialog();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// LoadReportDataSource only emits rows for this case when row's runtime type is
        /// Dictionary&lt;string, object&gt;. It then adds count copies, e.g. count 3 prints three
        /// identical labels.
        /// </summary>
        public void LaunchLabelInPrintPreview(int PropertySetId, IDictionary<string, object> row, int count = 1)
        {
            try
            {
                if (row == null) throw new ArgumentNullException("dataSource");

                this.TypeId = PropertySetId;
                this.Count = count;
                this.DataSource = row;

                var report = LoadReport(ReportAction.PREVIEW);
                report.CreateDocument(true);
                report.ShowPreviewDialog();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a PRINTONLY data source without loading a layout locally. The layout is
        /// identified by the report id in UniqueLayoutId. The request is then sent either in
        /// process or to the remote printer service, depending on configuration.
        /// </summary>
        public void Print(int PropertySetId, IDictionary<string, object> row, int count = 1)
        {
            try
            {
                if (row == null) throw new ArgumentNullException("dataSource");

                this.TypeId = PropertySetId;
                this.Count = count;

                this.DataSource = row;

                var rds = LoadReportDataSource(Sydevan.Reports.DataSource.ReportAction.PRINTONLY);

                Guid requestId = Guid.Empty;

                if (ConfigurationSettings.PrintReportsInProcess)
                {
                    // Attaching the handler before Enqueue means it is already in place when this
                    // request's completion is raised.
                    RegisterPIPEventHandler();

					var req = new Sydevan.Reports.Printer.PrintRequestData { Client = ClientApp.ASMS2 };
					// The data source is serialized to JSON and encrypted before being placed on
					// the request.
					string serialized = ReportDataSource.ToJSON(rds);
					req.DataSource = UtilHelper.Encrypt(serialized);
					var resp = PrinterUtils.Enqueue(req);
					// A null response throws. The catch below logs the exception and rethrows it
					// to the caller.
					if (resp == null)
					{
						throw new Exception(Languages.GetLocalizedString("errorNULLReponse")); ;
					}
					Logger.Info(string.Format(
						"ID: {0},\n" +
						"\tResponse Generated At: {1},\n" +
						"\tFiles Count: {2},\n" +
						"\tMessage: {3},\n" +
						"\tResult: {4},\n" +
						"\tRows skipped: {5}",
						resp.RequestId,
						resp.ResponseGeneratedAt.HasValue ? resp.ResponseGeneratedAt.ToString() : "NULL",
						resp.FilesCount.ToString(),
						resp.Message,
						resp.Result.ToString(),
						UtilHelper.ToFriendlyString(resp.RowsSkipped)));
					// An immediate ERROR is shown right away. Any other result is reported later
					// through the PrintingDone handler.
					if (resp.Result == PrintResult.ERROR)
					{
						ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorCantPrintReport") + Environment.NewLine + resp.Message); ;
					}
					else
					{
						requestId = resp.RequestId;
					}
				}
				else if (ServiceProxy.IsPrinterOnline())
                {

                    requestId = ServiceProxy.PrintASMS2(rds);
					Logger.Info("RequestID: " + requestId.ToString());
					sentRequestsQueue.Post(requestId);
				}
                else
                {
                    // Neither path is available, so nothing is sent and only an error is shown.
                    ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorPingFailed"));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Subscribes one static handler for the life of the process. It reads the response file
        /// for the completed request id and forwards it to HandlePrintResponse, logging instead of
        /// throwing on failure.
        /// </summary>
        private static void RegisterPIPEventHandler()
        {
            if (!registeredpiphandler)
            {
                PrinterUtils.PrintingDone += (object o, Guid e) =>
                {
                    try
                    {
                        Logger.Info("Triggered printing done for print request " + e.ToString());
                        var resp = PrinterUtils.ReadPrintResponseFile(e);
                        if (resp == null)
                        {
                            Logger.Error("No response available for print request " + e.ToString());
                        }
                        else
                        {
                            HandlePrintResponse(resp);
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }

                };
				registeredpiphandler = true;
			}
		}

        /// <summary>
        /// Runs on the ActionBlock thread. It waits 100 ms and then polls. NOT_IMPLEMENTED counts
        /// as still pending and is re-polled every 100 ms with no limit, a null response ends the
        /// loop, and any other result is handled once. E.g. NOT_IMPLEMENTED, NOT_IMPLEMENTED,
        /// SUCCESS takes three GetResponse calls and about 300 ms. Queued requests wait until this
        /// loop ends.
        /// </summary>
        public static void FollowOnPrintRequest(Guid requestid)
        {
            Thread.Sleep(100);
            Logger.Info("Checking response for request with id " + requestid.ToString());
            PrintResponse resp = ServiceProxy.GetResponse(requestid);
            if (resp == null)
            {
                Logger.Error("Failed to get a response for request with id " + requestid.ToString());
                return;
            }
            bool loop = true;
            while (loop)
				{
					if (resp == null)
					{
						Logger.Error("Failed to get a response for request with id " + requestid.ToString());
						loop = false;
					}
					else
					{
                        Logger.Error("Response result " + resp.Result.ToString());
						if (resp.Result != PrintResult.NOT_IMPLEMENTED)
						{
							HandlePrintResponse(resp);
							loop = false;
						}
						else
						{
							Thread.Sleep(100);
							Logger.Info("Checking response for request with id " + requestid.ToString());
							resp = ServiceProxy.GetResponse(requestid);
						}
					}
            }
			}

        /// <summary>
        /// Null is ignored. SUCCESS with files shows a count (1 gives "document", 3 gives
        /// "documents"). SUCCESS with 0 files shows a warning, ERROR shows the service message, and
        /// any other result is only logged. Called from the ActionBlock thread or from the
        /// PrintingDone handler.
        /// </summary>
        private static void HandlePrintResponse(PrintResponse resp)
        {
            if (resp == null)
                return;
            if (resp.Result == PrintResult.SUCCESS)
            {
                if (resp.FilesCount > 0)
                {
                    ApplicationManager.MainWindow.ShowSuccess("Successfuly printed " + resp.FilesCount.ToString() + " document" + ((resp.FilesCount > 1) ? "s" : ""));
                }
                else
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningNoDocPrinted"));
                }
            }
            if (resp.Result == PrintResult.ERROR)
            {
                ApplicationManager.MainWindow.ShowError(Languages.GetLocalizedString("errorPrintFailed") + Environment.NewLine + resp.Message);
            }
            else
            if (resp.Result != PrintResult.SUCCESS && resp.Result != PrintResult.ERROR)
            {
                Logger.Error("Unexpected result (" + resp.Result.ToString() + ") for print request " + resp.RequestId.ToString());
            }
        }


	
        #region Private Methods

        /// <summary>
        /// Reads TypeId, DataSource and Count from the instance. Layout id, display name and
        /// printer come from the label setting when present, otherwise from the report definition.
        /// </summary>
        private ReportDataSource LoadReportDataSource(ReportAction Action)
        {
            List<Property> properties = GetProperties(TypeId);

            int reportId = 0;
            string reportName = "";
            string Printer = "";

            if (rdo.labelsetting != null)
            {
                reportId = rdo.labelsetting.ReportId;
                reportName = rdo.labelsetting.Name;
                Printer = rdo.labelsetting.Printer;
            }
            else
            {
                reportId = rdo.rep.Id;
                reportName = rdo.rep.Name;
                Printer = rdo.rep.Printer;
            }

            ReportDataSource ds = new ReportDataSource();

            ds.Parameters.UniqueLayoutId = reportId.ToString();
            ds.Parameters.Action = Action;

            // A blank printer or the "-- DEFAULT PRINTER --" entry falls back to the configured
            // default. If that is blank too, new PrinterSettings supplies the system default
            // printer.
            if (string.IsNullOrWhiteSpace(Printer))
                ds.Parameters.PrinterName = ConfigurationSettings.DefaultPrinter;
            else if (Printer.Eq("-- DEFAULT PRINTER --"))
                ds.Parameters.PrinterName = ConfigurationSettings.DefaultPrinter;
            else
                ds.Parameters.PrinterName = Printer;

            if (string.IsNullOrWhiteSpace(ds.Parameters.PrinterName))
            {
                var settings = new PrinterSettings();
                ds.Parameters.PrinterName = settings.PrinterName;
            }

            ds.Parameters.ApplicationName = "ASMS2";

            ds.Client = ClientApp.ASMS2;

            ds.Parameters.TableName = "ASMS2";

            ds.Parameters.ReportingPackageName = "";
            ds.Parameters.BarcodeModuleName = "";
            ds.Parameters.SqlConnectionString = "";

            ds.Parameters.DisplayName = reportName;

            ds.AlxInfo = new LicenseInfo
            {
                SydevanLicenseDocumentRef = ""
            };

            // Labels and reports without a ReportSource get fields from the property set.
            // Otherwise fields are copied from DataSource's columns, which requires DataSource to
            // be a DataTable there.
            if (rdo.rep == null || string.IsNullOrWhiteSpace(rdo.rep.ReportSource))
            {
                ds.AddField("Id", typeof(int), "");
                ds.AddField("Name");

                // First() requires the property list to be non-empty. Product types also expose
                // the three quantity fields.
                if (properties.First().ParentPropertySet.IsProductType)
                {
                    ds.AddField("ReservedQuantity", typeof(int), "ReservedQuantity");
                    ds.AddField("AvailableQuantity", typeof(int), "AvailableQuantity");
                    ds.AddField("Quantity", typeof(int), "Quantity");
                }

                foreach (Property prop in properties)
                {
                    if (!prop.IsPropertySet)
                    {
                        ds.AddField(prop.Name, prop.NetType, prop.DBColumnName);

                        // Each lookup property adds ":Code" and ":Label" fields mapped to "_Code"
                        // and "_Label" columns.
                        if (prop.IsLookup)
                        {
                            ds.AddField(prop.Name + ":Code", typeof(string), prop.DBColumnName + "_Code");
                            ds.AddField(prop.Name + ":Label", typeof(string), prop.DBColumnName + "_Label");
                        }
                    }
                    else
                    {
                        // A property that points to another property set expands into one field
                        // per child. E.g. property 12 "Dims" with child 7 "Width" gives field
                        // "Dims:Width" on column "P12X7_Width", plus "Dims:Width:Code" on
                        // "P12X7_Width_Code" when Width is a lookup.
                        foreach (Property structProp in prop.ReferencedPropertySet.Properties)
                        {
                            ds.AddField(prop.Name + ":" + structProp.Name, structProp.NetType,
                                string.Format("P{0}X{1}_{2}", prop.Id, structProp.Id, structProp.Name));

                            if (structProp.IsLookup)
                            {
                                ds.AddField(prop.Name + ":" + structProp.Name + ":Code", typeof(string),
                                    string.Format("P{0}X{1}_{2}_Code", prop.Id, structProp.Id, structProp.Name));

                                ds.AddField(prop.Name + ":" + structProp.Name + ":Label", typeof(string),
                                    string.Format("P{0}X{1}_{2}_Label", prop.Id, structProp.Id, structProp.Name));
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (DataColumn column in (this.DataSource as DataTable).Columns)
                {
                    ds.AddField(column.ColumnName, column.DataType, column.ColumnName);
                }
            }
            
            // These type tests are independent, and each DataSource kind matches only one of them.
            // A BindingRow gives one row and a DataTable gives one row per DataRow.
            if (this.DataSource is BindingRow)
            {
                var dict = (this.DataSource as BindingRow).ToDictionary();
                var row = GetReportDataSourceRow(dict);
                ds.Rows.Add(row);
            }
            
            if (this.DataSource is DataTable)
            {
                var data = (this.DataSource as DataTable);

                foreach (DataRow dr in (this.DataSource as DataTable).Rows)
                {
                    var dict = data.Columns.Cast<DataColumn>()
                                .ToDictionary(col => col.ColumnName, col => dr[col.ColumnName]);
                    var row = GetReportDataSourceRow(dict);
                    ds.Rows.Add(row);
                }
            }
            
            if (this.DataSource is Dictionary<string, object>)
            {
                // Adds Count copies of the same dictionary. A Count of 0 adds no rows.
                int copies = this.Count;
                while (copies-- > 0)
                {
                    var row = GetReportDataSourceRow(this.DataSource as Dictionary<string, object>);
                    ds.Rows.Add(row);
                }
            }
            
            if (this.DataSource is IEnumerable<IDictionary<string, object>>)
            {
                // Each element is cast with "as" to Dictionary<string, object>, so elements must
                // be of that concrete type to produce a row.
                foreach (var dict in (this.DataSource as IEnumerable<IDictionary<string, object>>))
                {
                    var row = GetReportDataSourceRow(dict as Dictionary<string, object>);
                    ds.Rows.Add(row);
                }
            }

            ds.GenerateDataTable();

            return ds;
        }

        /// <summary>
        /// Collects the merged base properties of typeId, plus the properties with Id &gt; 0 of
        /// every property set whose ParentId is typeId. An unknown typeId throws ArgumentException.
        /// </summary>
        private List<Property> GetProperties(int typeId)
        {
            PropertySet ps = PropertySets.Get(typeId);

            if (ps == null)
                throw new ArgumentException("TypeId");

            List<Property> properties = new List<Property>(ps.MergedWithBase.Properties);

            foreach (Sydevan.Asms2.PropertySetTable structPropSet in
                CacheFactory.Get<Sydevan.Asms2.PropertySetTable>().Where(x => x.ParentId == typeId))
            {
                foreach (Property prop in PropertySets.Get(structPropSet.Id)
                    .Properties
                    .Where(x => x.Id > 0))
                {
                    properties.Add(prop);
                }
            }

            return properties;
        }

        /// <summary>
        /// Requires DataSource to be set. The report id is the label's ReportId, or rep.Id when
        /// there is no label setting. A missing layout is created empty by default, so the first
        /// design of a new label opens blank. The loaded report is stored in rdo.report, which
        /// DesignLabel reads.
        /// </summary>
        private BaseSydevanReport LoadReport(ReportAction Action, bool CreateIfMissing = true)
        {
            if (DataSource == null) throw new ArgumentNullException("DataSource");

            ReportDataSource rds = LoadReportDataSource(Action);

            var reportId = rdo.labelsetting?.ReportId ?? rdo.rep.Id;

            BaseReportSerializer serializer = BaseReportSerializer.GetSerializer(ClientApp.ASMS2);

            serializer.SetConnectionString(ConfigManager.ConnectionStringASMS2);

            if (!serializer.Exists(reportId.ToString()))
            {
                if (CreateIfMissing)
                    serializer.CreateEmpty(reportId.ToString());
                else
                    throw new ArgumentException(Languages.GetLocalizedString("errorReportNotFound"));
            }

            BaseSydevanReport rep = serializer.Load(rds);
            rdo.report = rep;

            return rep;
        }

        /// <summary>
        /// Loads the report in DESIGN mode and builds the designer form on the WPF dispatcher at
        /// ContextIdle priority. Invoke blocks until the form exists, and the form is only stored
        /// in rdo.form, not shown here.
        /// </summary>
        private void DesignLabel()
        {
            if (rdo == null) return;

            string labelName = "";

            if (rdo.labelsetting != null)
            {
                labelName = rdo.labelsetting.Name;
            }
            else
            {
                labelName = rdo.rep.Name;
            }

            using (MonitoringScope scope = new MonitoringScope("Designing label " + labelName))
            {
                var report = LoadReport(ReportAction.DESIGN);

                report.SaveComponents += (o1, e1) =>
                {
                    Logger.Info("Save components");
                };

                scope.Debug("Loaded label report " + labelName);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    rdo.form = new SydevanXRDesignForm(rdo.report.SydevanDataSource);
                },
                    DispatcherPriority.ContextIdle);
            }
        }

        #endregion Private Methods
    }
}
