/*
 * Runs the program's business logic against an in-memory Store and reads the results back through
 * the thread's data context. The tests check that what one call writes is what later reads see: an
 * optimised order's status, label settings reordered and edited, a copied report with its layout,
 * and an edited data profile. Each test fills only the tables it needs with anonymous rows, and
 * disposing the Store at the end removes it from the data layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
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
            // The optimise call connects to this listener on a free port, whose number goes into
            // the CowinPort setting below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var store = new Store())
            {
                store.Add("ProductionOrder", new { Id = 42, StatusId = 0, Name = "PO 42" });
                store.Add("ConfigurationSetting", new { Id = 1, SettingType = "AppParam", SettingName = "CowinPort", Settings = ((IPEndPoint)listener.LocalEndpoint).Port.ToString() });
                store.Add("ConfigurationSetting", new { Id = 2, SettingType = "AppParam", SettingName = "CowinOptimizePOScript", Settings = "OPTIMIZE PO {IdPO}" });
                // Clears the settings cache so the rows just added are read instead of cached
                // ones; the finally block clears it again so later tests do not see this port.
                CacheFactory.Invalidate<Sydevan.Asms2.Settings.ConfigurationSetting>();
                try
                {
                    // The order is loaded before the call so the later read can show that the same
                    // tracked instance was refreshed and not replaced.
                    ProductionOrder order = Asms2DbContext.GetThreadContext().Set<ProductionOrder>().ToList().Single();
                    // The answer runs on another thread while the synchronous optimise call
                    // connects and sends its script; awaiting it afterwards rethrows any failure
                    // on the answering side.
                    Task cowin = Task.Run(() => Answer(listener));

                    Cowin.OptimizeProductionOrder(42);
                    await cowin;

                    // The stored row holds the new status, and the same tracked object, read
                    // again, is no longer in its initial state.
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
                // Reads as the editor does: label settings of product type 9, keeping only those
                // whose Report is found.
                Func<List<LabelSetting>> editorRead = () => Asms2DbContext.GetThreadContext().Set<LabelSetting>().Where(x => x.ProductTypeId == 9).ToList().Where(x => x.Report != null).ToList();
                // Before the calls, Position 1 is Small and Position 2 is Large.
                Assert.Equal(new[] { "Small", "Large" }, editorRead().OrderBy(x => x.Position).Select(x => x.Name));

                // Moving 32 up puts Large first. The update renames 31, sets its printer and
                // applies a condition, while 32 keeps a null condition.
                ReportsLogic.MoveLabelSettingsUp(32);
                ReportsLogic.UpdateLabelSetting(31, "Small 2", "Zebra", "Weight > 2");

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
                // Report 11 has a layout row keyed by its Id as text, which the copy must
                // duplicate under the new report's Id.
                Report report = Asms2DbContext.GetThreadContext().Set<Report>().Single(x => x.Id == 11);

                report.Copy();

                var copy = store.Rows("Report").Last();
                // The copy's name gets ' (copy)' added, and printer, property set and label flag
                // are kept. Its Id is 13 by the store's max-plus-one rule over 11 and 12.
                Assert.Equal(new object[] { "Stock (copy)", "Office", 3, false }, new[] { copy["Name"], copy["Printer"], copy["PropSetId"], copy["IsLabel"] });
                var layout = store.Rows("ReportLayout").Last();
                Assert.Equal(copy["Id"].ToString(), layout["UniqueLayoutId"]);
                Assert.Equal("[{\"Controls\":[]}]", layout["Layout"]);

                Report label = Asms2DbContext.GetThreadContext().Set<Report>().Single(x => x.Id == 12);
                // Copying a label throws BusinessException and writes nothing: Report still holds
                // the two original rows plus the earlier copy, and LabelSetting keeps its one row.
                Assert.Throws<BusinessException>(() => label.Copy());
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
                // Reads profile 51 afresh through the thread context each time and serialises it
                // with ToJson.
                Func<string> saveAs = () => Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Single(x => x.Id == 51).ToJson();
                Assert.Contains("\"Expression\": \"Name\"", saveAs());
                // The header is opened on profile 51 and edited. Save must write the new name and
                // replace the Name mapping's expression rather than add a second mapping.
                var header = new ExportHeader { ProfileId = 51 };
                header.Name = "Stock out 2";
                header.Mappings.Values["Name"] = "Upper(Name)";

                header.Save();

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
                // ReadToEnd returns only when the client shuts down its sending side, so the
                // caller must finish its script before it can read the reply. leaveOpen keeps the
                // stream usable for writing 'OK'.
                new StreamReader(stream, Encoding.UTF8, false, 1024, true).ReadToEnd();
                byte[] ok = Encoding.UTF8.GetBytes("OK");
                stream.Write(ok, 0, ok.Length);
            }
        }
    }
}
