using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Transactions;
using ASMS2.BL;
using ASMS2.BO;
using Sydevan.Asms2;
using Sydevan.Asms2.Export;
using Sydevan.Asms2.ImportExport;
using Sydevan.Asms2.Optimizer;
using Sydevan.Asms2.Production;
using Sydevan.Asms2.Reports;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    /// <summary>
    /// What one data context stores, the screens' thread context reads back. The store is a set of tables in
    /// memory that answers the SQL of the data layer's contexts in place of SQL Server.
    /// </summary>
    public class StoredValuesTests
    {
        [Fact]
        public async Task AnOptimisedProductionOrderReadsBackAsOptimisedAfterARefresh()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var store = new Store())
            {
                store.Add("ProductionOrder", new { Id = 42, StatusId = 0, Name = "PO 42" });
                store.Add("ConfigurationSetting", new { Id = 1, SettingType = "AppParam", SettingName = "CowinPort", Settings = ((IPEndPoint)listener.LocalEndpoint).Port.ToString() });
                store.Add("ConfigurationSetting", new { Id = 2, SettingType = "AppParam", SettingName = "CowinOptimizePOScript", Settings = "OPTIMIZE PO {IdPO}" });
                CacheFactory.Invalidate<Sydevan.Asms2.Settings.ConfigurationSetting>();
                try
                {
                    ProductionOrder order = Asms2DbContext.GetThreadContext().Set<ProductionOrder>().ToList().Single();
                    Task cowin = Task.Run(() => Answer(listener));

                    store.Save(() => Cowin.OptimizeProductionOrder(42));
                    await cowin;

                    Assert.Equal((int)ProductionOrder.Status.COWIN_OPTIMIZED, store.Rows("ProductionOrder").Single()["StatusId"]);
                    Assert.Same(order, Asms2DbContext.GetThreadContext().Set<ProductionOrder>().ToList().Single());
                    Assert.False(order.IsInitialState);
                }
                finally
                {
                    listener.Stop();
                    CacheFactory.Invalidate<Sydevan.Asms2.Settings.ConfigurationSetting>();
                }
            }
        }

        [Fact]
        public void ALabelMovedUpAndAnAppliedConditionAreReadBackByTheEditor()
        {
            using (var store = new Store())
            {
                store.Add("Report", new { Id = 21, Name = "Small", PropSetId = 9, IsLabel = true });
                store.Add("Report", new { Id = 22, Name = "Large", PropSetId = 9, IsLabel = true });
                store.Add("LabelSetting", new { Id = 31, ProductTypeId = 9, Position = 1, LabelId = 21, IsDefault = 1 });
                store.Add("LabelSetting", new { Id = 32, ProductTypeId = 9, Position = 2, LabelId = 22, IsDefault = 0 });
                Func<List<LabelSetting>> editorRead = () => Asms2DbContext.GetThreadContext().Set<LabelSetting>().Where(x => x.ProductTypeId == 9).ToList().Where(x => x.Report != null).ToList();
                Assert.Equal(new[] { "Small", "Large" }, editorRead().OrderBy(x => x.Position).Select(x => x.Name));

                store.Save(() => ReportsLogic.MoveLabelSettingsUp(32));
                store.Save(() => ReportsLogic.UpdateLabelSetting(31, "Small 2", "Zebra", "Weight > 2"));

                List<LabelSetting> labels = editorRead().OrderBy(x => x.Position).ToList();
                Assert.Equal(new[] { "Large", "Small 2" }, labels.Select(x => x.Name));
                Assert.Equal(new[] { null, "Weight > 2" }, labels.Select(x => x.Condition));
                Assert.Equal("Zebra", labels[1].Printer);
            }
        }

        [Fact]
        public void ACopiedReportIsStoredWithItsLayoutAndALabelOnlyWithinTheLicence()
        {
            using (var store = new Store())
            {
                store.Add("Report", new { Id = 11, Name = "Stock", Printer = "Office", PropSetId = 3, IsLabel = false });
                store.Add("Report", new { Id = 12, Name = "Small", PropSetId = 7, IsLabel = true });
                store.Add("ReportLayout", new { Id = 1, UniqueLayoutId = "11", Layout = "[{\"Controls\":[]}]" });
                store.Add("LabelSetting", new { Id = 5, ProductTypeId = 7, Position = 1, LabelId = 12, IsDefault = 1 });
                Report report = Asms2DbContext.GetThreadContext().Set<Report>().Single(x => x.Id == 11);

                store.Save(() => report.Copy());

                var copy = store.Rows("Report").Last();
                Assert.Equal(new object[] { "Stock (copy)", "Office", 3, false }, new[] { copy["Name"], copy["Printer"], copy["PropSetId"], copy["IsLabel"] });
                var layout = store.Rows("ReportLayout").Last();
                Assert.Equal(copy["Id"].ToString(), layout["UniqueLayoutId"]);
                Assert.Equal("[{\"Controls\":[]}]", layout["Layout"]);

                Report label = Asms2DbContext.GetThreadContext().Set<Report>().Single(x => x.Id == 12);
                Assert.Throws<BusinessException>(() => store.Save(() => label.Copy()));
                Assert.Equal(3, store.Rows("Report").Count);
                Assert.Single(store.Rows("LabelSetting"));
            }
        }

        [Fact]
        public void AnEditedDataProfileIsWhatSaveAsWrites()
        {
            using (var store = new Store())
            {
                store.Add("ImportExportProfile", new { Id = 51, Name = "Stock out", Type = "E", EntityType = "Sydevan.Asms2.Reports.Report", Format = 0, PrintLabels = false, IsDisabled = false, CreateServiceEndpoint = false });
                store.Add("ImportExportMapping", new { Id = 61, ProfileId = 51, Property = "Name", Expression = "Name" });
                Func<string> saveAs = () => Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Single(x => x.Id == 51).ToJson();
                Assert.Contains("\"Expression\": \"Name\"", saveAs());
                var header = new ExportHeader { ProfileId = 51 };
                header.Name = "Stock out 2";
                header.Mappings.Values["Name"] = "Upper(Name)";

                store.Save(header.Save);

                string json = saveAs();
                Assert.Contains("Stock out 2", json);
                Assert.Contains("\"Expression\": \"Upper(Name)\"", json);
                Assert.DoesNotContain("\"Expression\": \"Name\"", json);
            }
        }

        /// <summary>Plays Cowin once: reads the script to its end, then answers OK.</summary>
        private static void Answer(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                new StreamReader(stream, Encoding.UTF8, false, 1024, true).ReadToEnd();
                byte[] ok = Encoding.UTF8.GetBytes("OK");
                stream.Write(ok, 0, ok.Length);
            }
        }

        /// <summary>
        /// Tables in memory that answer the contexts' commands while it lives: a SELECT gives the rows of its table
        /// whose columns equal the values the WHERE compares them with; INSERT, UPDATE and DELETE change the rows.
        /// </summary>
        private sealed class Store : DbCommandInterceptor, IDbConnectionInterceptor, IDisposable
        {
            private readonly Dictionary<string, List<Dictionary<string, object>>> mTables = new Dictionary<string, List<Dictionary<string, object>>>();

            private readonly string mReportsConnectionString = Sydevan.Reports.DataAccess.ASMS2.ConnectionString;

            /// <summary>Answers in place of the database; the reports' layouts are on the program's own, as the main window sets.</summary>
            public Store()
            {
                Sydevan.Reports.DataAccess.ASMS2.ConnectionString = Common.ConfigManager.ConnectionStringASMS2;
                DbInterception.Add(this);
            }

            public void Add(string table, object row)
            {
                Rows(table).Add(row.GetType().GetProperties().ToDictionary(x => x.Name, x => x.GetValue(row)));
            }

            public List<Dictionary<string, object>> Rows(string table)
            {
                return mTables.TryGetValue(table, out var rows) ? rows : mTables[table] = new List<Dictionary<string, object>>();
            }

            /// <summary>Runs a job that saves: the connection, which does not open here, takes no transaction of its own.</summary>
            public void Save(Action job)
            {
                using (var scope = new TransactionScope())
                {
                    job();
                }
            }

            public void Dispose()
            {
                DbInterception.Remove(this);
                Sydevan.Reports.DataAccess.ASMS2.ConnectionString = mReportsConnectionString;
            }

            public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
            {
                string sql = command.CommandText;
                var table = new DataTable();
                Match insert = Regex.Match(sql, @"^INSERT \[dbo\]\.\[(\w+)\]\(([^)]*)\)\s*VALUES \(([^)]*)\)");
                if (insert.Success)
                {
                    List<Dictionary<string, object>> rows = Rows(insert.Groups[1].Value);
                    var row = new Dictionary<string, object> { ["Id"] = rows.Select(x => (int)x["Id"]).DefaultIfEmpty().Max() + 1 };
                    string[] columns = Regex.Matches(insert.Groups[2].Value, @"\[(\w+)\]").Select(x => x.Groups[1].Value).ToArray();
                    string[] values = insert.Groups[3].Value.Split(", ");
                    for (int i = 0; i < columns.Length; i++)
                    {
                        row[columns[i]] = values[i] == "NULL" ? null : Value(command, values[i]);
                    }
                    rows.Add(row);
                    table.Columns.Add("Id", typeof(int));
                    table.Rows.Add(row["Id"]);
                }
                else
                {
                    var columns = Regex.Matches(sql.Substring(0, sql.IndexOf("FROM", StringComparison.Ordinal)), @"\[\w+\]\.\[(\w+)\] AS \[(\w+)\]")
                        .Select(x => (Name: x.Groups[2].Value, Source: x.Groups[1].Value)).ToList();
                    columns.ForEach(x => table.Columns.Add(x.Name, typeof(object)));
                    Match join = Regex.Match(sql, @"JOIN \[dbo\]\.\[(\w+)\] AS \[Extent2\] ON \[\w+\]\.\[(\w+)\] = \[Extent2\]\.\[(\w+)\]");
                    foreach (var row in Rows(Regex.Match(sql, @"FROM \[dbo\]\.\[(\w+)\] AS \[Extent1\]").Groups[1].Value).Where(x => Meets(command, x)))
                    {
                        var joined = join.Success
                            ? Rows(join.Groups[1].Value).Where(x => Equals(x[join.Groups[3].Value], row[join.Groups[2].Value])).DefaultIfEmpty()
                            : new Dictionary<string, object>[] { null };
                        foreach (var other in joined)
                        {
                            table.Rows.Add(columns.Select(x => Column(sql, x.Source, row, other)).ToArray());
                        }
                    }
                }
                interceptionContext.Result = table.CreateDataReader();
            }

            public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
            {
                string sql = command.CommandText;
                List<Dictionary<string, object>> rows = Rows(Regex.Match(sql, @"^(UPDATE|DELETE) \[dbo\]\.\[(\w+)\]").Groups[2].Value);
                object id = Value(command, Regex.Match(sql, @"WHERE \(\[Id\] = (@\d+)\)").Groups[1].Value);
                Dictionary<string, object> row = rows.Single(x => x["Id"].Equals(id));
                if (sql.StartsWith("DELETE", StringComparison.Ordinal))
                {
                    rows.Remove(row);
                }
                foreach (Match set in Regex.Matches(sql.Substring(0, sql.IndexOf("WHERE", StringComparison.Ordinal)), @"\[(\w+)\] = (@\d+)"))
                {
                    row[set.Groups[1].Value] = Value(command, set.Groups[2].Value);
                }
                interceptionContext.Result = 1;
            }

            public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
            {
                interceptionContext.Result = 1;
            }

            public void Opening(DbConnection connection, DbConnectionInterceptionContext interceptionContext)
            {
                interceptionContext.SuppressExecution();
            }

            public void StateGetting(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> interceptionContext)
            {
                interceptionContext.Result = ConnectionState.Open;
            }

            public void ServerVersionGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext)
            {
                interceptionContext.Result = "11.00.2100";
            }

            public void EnlistingTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext)
            {
                interceptionContext.SuppressExecution();
            }

            public void BeganTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
            public void BeginningTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
            public void Closed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void Closing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void ConnectionStringGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void ConnectionStringGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void ConnectionStringSet(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
            public void ConnectionStringSetting(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
            public void ConnectionTimeoutGetting(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
            public void ConnectionTimeoutGot(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
            public void DatabaseGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void DatabaseGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void DataSourceGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void DataSourceGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void Disposed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void Disposing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void EnlistedTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }
            public void Opened(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void ServerVersionGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void StateGot(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> interceptionContext) { }

            /// <summary>A selected value: a column of the first table or, where the SQL takes it from there, of the joined row; C1 tells whether there is one.</summary>
            private static object Column(string sql, string name, Dictionary<string, object> row, Dictionary<string, object> other)
            {
                if (name == "C1")
                {
                    return other != null || !sql.Contains("JOIN") ? 1 : (object)DBNull.Value;
                }
                Match source = Regex.Match(sql, @"\[(Extent\d)\]\.\[(\w+)\] AS \[" + name + @"\]");
                Dictionary<string, object> from = source.Groups[1].Value == "Extent2" ? other : row;
                string column = source.Success ? source.Groups[2].Value : name;
                return from != null && from.TryGetValue(column, out object value) && value != null ? value : DBNull.Value;
            }

            private static object Value(DbCommand command, string name)
            {
                object value = command.Parameters[command.Parameters.Contains(name) ? name : name.TrimStart('@')].Value;
                return value == DBNull.Value ? null : value;
            }

            /// <summary>Whether the row's columns equal what the command's WHERE compares them with.</summary>
            private static bool Meets(DbCommand command, Dictionary<string, object> row)
            {
                int where = command.CommandText.IndexOf("WHERE", StringComparison.Ordinal);
                if (where < 0)
                {
                    return true;
                }
                string condition = command.CommandText.Substring(where);
                var tests = Regex.Matches(condition, @"\[Extent1\]\.\[(\w+)\] = (@\w+|N'[^']*'|\d+)").Select(x => (Column: x.Groups[1].Value, Value: x.Groups[2].Value))
                    .Concat(Regex.Matches(condition, @"(@\w+|\d+) = \[Extent1\]\.\[(\w+)\]").Select(x => (Column: x.Groups[2].Value, Value: x.Groups[1].Value)));
                return tests.All(x => Equals(Convert.ToString(row.TryGetValue(x.Column, out object value) ? value : null),
                    x.Value.StartsWith("@", StringComparison.Ordinal) ? Convert.ToString(Value(command, x.Value)) : x.Value.StartsWith("N'", StringComparison.Ordinal) ? x.Value.Substring(2, x.Value.Length - 3) : x.Value));
            }
        }
    }
}
