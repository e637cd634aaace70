/*
 * Exercises the reporting path: turning a ReportDataSource into a DataTable, printing in-process
 * and through the HTTP print proxy, loading print data from a ReportManager, writing and reading
 * report layouts, and label conditions. NewDataSource returns a fixed two-row source whose second
 * row cannot be converted. Its printer name contains a fresh Guid, so no installed printer matches
 * it. The network tests use loopback ports: ClosedLoopbackPort returns a port with nothing
 * listening, and the HTTP test then opens its own HttpListener on such a port.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ASMS2.BO;
using ASMS2.UI.Reports;
using DevExpress.XtraReports.UI;
using Newtonsoft.Json;
using Sydevan.Asms2;
using Sydevan.Asms2.Reports;
using Sydevan.Data.Cache;
using Sydevan.Reports.DataSource;
using Sydevan.Reports.Forms;
using Sydevan.Reports.Printer;
using Sydevan.Reports.Serialization;
using Sydevan.Reports.Utils;
using Xunit;

namespace ASMS2.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Row items carry their values as strings; GenerateDataTable converts them to the field
        /// types.
        /// </summary>
        private static Row NewRow(params (string Name, string Value)[] items)
        {
            var row = new Row();
            row.RowItems.AddRange(items.Select(x => new RowItem { Name = x.Name, Value = x.Value }));
            return row;
        }

        private static ReportDataSource NewDataSource()
        {
            var ds = new ReportDataSource();
            ds.Parameters.UniqueLayoutId = "12";
            ds.Parameters.PrinterName = "No such printer " + Guid.NewGuid();
            ds.AddField("Id", typeof(int), "");
            ds.AddField("Name");
            // The third argument names the source column: "" for Id, which is still read from
            // "Id", none for Name, and "PS3_Weight" for Weight.
            ds.AddField("Weight", typeof(decimal?), "PS3_Weight");
            ds.Rows.Add(NewRow(("Id", "1"), ("Name", "Bolt"), ("PS3_Weight", "2.5")));
            // "two" cannot become an int, so this row, at index 1, is reported in RowsSkipped; it
            // also has no PS3_Weight.
            ds.Rows.Add(NewRow(("Id", "two"), ("Name", "Nut")));
            return ds;
        }

        private static int ClosedLoopbackPort()
        {
            // Port 0 lets the system choose a free port; stopping at once leaves it closed, though
            // something else could take it before it is used.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void GenerateDataTableReadsSourceColumnsAndSkipsRowsThatDoNotFit()
        {
            ReportDataSource ds = NewDataSource();
            // Adding Name again with another type and source changes nothing: the columns stay Id,
            // Name and Weight, and Name still reads "Bolt".
            ds.AddField("Name", typeof(int), "Other");

            DataTable table = ds.GenerateDataTable();

            Assert.Equal(new[] { "Id", "Name", "Weight" }, table.Columns.Cast<DataColumn>().Select(x => x.ColumnName));
            // The decimal? field becomes a decimal column, because DataTable columns cannot take
            // Nullable types.
            Assert.Equal(typeof(decimal), table.Columns["Weight"].DataType);
            DataRow row = Assert.Single(table.Rows.Cast<DataRow>());
            Assert.Equal(1, row["Id"]);
            Assert.Equal("Bolt", row["Name"]);
            Assert.Equal(2.5m, row["Weight"]);
            // The Nut row at zero-based index 1 is skipped; only Bolt is kept.
            Assert.Equal(new[] { 1 }, ds.RowsSkipped);
        }

        [Fact]
        public void InProcessPrintWritesTheResponseAndRaisesPrintingDone()
        {
            var done = new ConcurrentBag<Guid>();
            EventHandler<Guid> handler = (sender, id) => done.Add(id);
            PrinterUtils.PrintingDone += handler;
            try
            {
                var request = new PrintRequestData
                {
                    Client = ClientApp.ASMS2,
                    DataSource = UtilHelper.Encrypt(ReportDataSource.ToJSON(NewDataSource()))
                };

                // Enqueue returns at once with NOT_IMPLEMENTED and a RequestId; the printing runs
                // later and raises PrintingDone with that id.
                PrintResponse queued = PrinterUtils.Enqueue(request);

                Assert.Equal(PrintResult.NOT_IMPLEMENTED, queued.Result);
                // Waits up to 10 seconds for the event before reading the response file.
                Assert.True(SpinWait.SpinUntil(() => done.Contains(queued.RequestId), 10000));
                PrintResponse response = PrinterUtils.ReadPrintResponseFile(queued.RequestId);
                Assert.Equal(queued.RequestId, response.RequestId);
                // The printer name matches nothing, so the result is ERROR with a message, and the
                // skipped row 1 is still reported.
                Assert.Equal(PrintResult.ERROR, response.Result);
                Assert.False(string.IsNullOrEmpty(response.Message));
                Assert.Equal(new[] { 1 }, response.RowsSkipped);
            }
            finally
            {
                PrinterUtils.PrintingDone -= handler;
            }
        }

        [Fact]
        public void NoResponseFileMeansNoResponse()
        {
            // An unknown request id gives null rather than an exception.
            Assert.Null(PrinterUtils.ReadPrintResponseFile(Guid.NewGuid()));
        }

        [Fact]
        public void PrinterIsOfflineWhenItsPortIsClosed()
        {
            var proxy = new PrinterProxy("127.0.0.1", ClosedLoopbackPort());

            // With nothing listening, the proxy reports the printer offline and returns no
            // response.
            Assert.False(proxy.IsPrinterOnline());
            Assert.Null(proxy.GetResponse(Guid.NewGuid()));
        }

        [Fact]
        public async Task PrintASMS2PostsTheEncryptedDataSourceAndReturnsTheServiceRequestId()
        {
            int port = ClosedLoopbackPort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var proxy = new PrinterProxy("127.0.0.1", port);
                Guid serviceId = Guid.NewGuid();

                // PrintASMS2 runs on a worker thread because it waits for the HTTP reply that this
                // test sends below.
                Task<Guid> print = Task.Run(() => proxy.PrintASMS2(NewDataSource()));
                HttpListenerContext context = await listener.GetContextAsync();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var request = JsonConvert.DeserializeObject<PrintRequestData>(body);
                byte[] answer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new PrintResponse { RequestId = serviceId }));
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();

                Assert.Equal("POST", context.Request.HttpMethod);
                Assert.Equal("/print", context.Request.Url.AbsolutePath);
                // The data source travels encrypted inside the JSON body; decrypting it gives back
                // layout id "12".
                Assert.Equal("12", ReportDataSource.FromJSON(UtilHelper.Decrypt(request.DataSource)).Parameters.UniqueLayoutId);
                // PrintASMS2 returns the RequestId from the service's response, not one of its
                // own.
                Assert.Equal(serviceId, await print);
            }
        }

        [Fact]
        public void APrintLoadsTheRowOncePerCopyWithTheFieldsOfItsPropertySetForItsPrinter()
        {
            CacheFactory.Put(new[] { new PropertySetTable { Id = 80, Name = "Bolt", Type = PropertySetTable.propertySetType.Product } });
            // Set 80 has one Weight property in column P800_Weight, which the loader uses to
            // choose the fields.
            CacheFactory.Put(new[] { new Property { Id = 800, PropertySetId = 80, Name = "Weight", DBColumnName = "P800_Weight", TypeName = "System.Decimal" } });
            IDictionary<string, object> row = new Dictionary<string, object> { ["Id"] = 4, ["Name"] = "M8", ["P800_Weight"] = 2.5m };
            var manager = new ReportManager(new ReportManager.ReportDesignObjects { rep = new Report { Id = 12, Name = "Bolt label", Printer = "Zebra" } });
            try
            {
                // The private type, copy count and source row are set through reflection: type 80,
                // 2 copies, row Id 4.
                typeof(ReportManager).GetField("TypeId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, 80);
                typeof(ReportManager).GetField("Count", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, 2);
                typeof(ReportManager).GetProperty("DataSource", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, row);

                var loaded = (ReportDataSource)typeof(ReportManager).GetMethod("LoadReportDataSource", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(manager, new object[] { ReportAction.PRINTONLY });

                // The layout id comes from the report's Id 12 and the printer from the report's
                // Printer.
                Assert.Equal(("12", "Zebra", ReportAction.PRINTONLY), (loaded.Parameters.UniqueLayoutId, loaded.Parameters.PrinterName, loaded.Parameters.Action));
                // Count 2 yields two identical rows, with Weight read from P800_Weight.
                Assert.Equal(new[] { (4, "M8", 2.5m), (4, "M8", 2.5m) },
                    loaded.GenerateDataTable().Rows.Cast<DataRow>().Select(x => ((int)x["Id"], (string)x["Name"], (decimal)x["Weight"])));
            }
            finally
            {
                // Empties the cached sets and properties so set 80 and property 800 don't reach
                // other tests.
                CacheFactory.Put(new PropertySetTable[0]);
                CacheFactory.Put(new Property[0]);
            }
        }

        [Fact]
        public void SavedLayoutIsReadBackIntoANewReportAndAnEmptyOneListsEachField()
        {
            var report = new BaseSydevanReport(NewDataSource());
            report.Bands.Add(new Band { Controls = { new XRLabel { Text = "Article " }, new XRLabel { Text = "kg ", Field = "Weight" } } });

            var copy = new BaseSydevanReport(NewDataSource());
            // Writing the layout and reading it into a fresh report gives back the band and its
            // labels, each with its text and field.
            BaseReportSerializer.ReadLayout(copy, BaseReportSerializer.WriteLayout(report));
            var empty = new BaseSydevanReport(NewDataSource());
            // An empty layout produces one band with a label per field, each captioned "Field: ".
            BaseReportSerializer.ReadLayout(empty, "");

            XRLabel[] labels = Assert.Single(copy.Bands).Controls.ToArray();
            Assert.Equal(new[] { ("Article ", (string)null), ("kg ", "Weight") }, labels.Select(x => (x.Text, x.Field)));
            Assert.Equal(new[] { ("Id: ", "Id"), ("Name: ", "Name"), ("Weight: ", "Weight") },
                Assert.Single(empty.Bands).Controls.Select(x => (x.Text, x.Field)));
        }

        [Fact]
        public void LabelConditionIsAFilterOnTheProductRow()
        {
            var row = new BindingRow(new Dictionary<string, object> { ["Name"] = "Bolt", ["Quantity"] = 12, ["Colour"] = null });

            // No condition matches any row; with Colour null, the comparison with 'Red' does not
            // match.
            Assert.True(new LabelSetting().Matches(row));
            Assert.True(new LabelSetting { Condition = "Name = 'Bolt' And Quantity > 10" }.Matches(row));
            Assert.False(new LabelSetting { Condition = "Quantity > 20" }.Matches(row));
            Assert.False(new LabelSetting { Condition = "Colour = 'Red'" }.Matches(row));
        }
    }
}
