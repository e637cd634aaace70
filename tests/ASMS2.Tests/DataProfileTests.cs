/*
 * Tests for import, export and sync profiles: reading a source file and mapping its rows onto
 * entities, saving a profile to JSON and opening it again, importing a file dropped into a watch
 * folder, the licence refusing new profiles, and row filtering in an import preview. Tests that
 * need a source file write it to mFile, which Dispose deletes. xUnit builds a new instance for
 * each test, so each test gets its own temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Sydevan.Asms2;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.ImportExport;
using Sydevan.Asms2.Production;
using Sydevan.Asms2.Reception;
using Sydevan.Asms2.Sync;
using Sydevan.Data.Business;
using Xunit;

namespace ASMS2.Tests
{
    public class DataProfileTests : IDisposable
    {
        /// <summary>
        /// Path.GetTempFileName creates an empty file at once, so Dispose always has a file to
        /// delete, even when a test never writes to it.
        /// </summary>
        private readonly string mFile = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(mFile);
        }

        [Fact]
        public void SyncReadsTheRowsOfItsFileAndWritesThemThroughItsMappings()
        {
            // Row A-2 has the quantity x, which is not a number. The assertion below still expects
            // both rows, so a value that would not convert does not drop its row when the source
            // is read.
            File.WriteAllText(mFile, "Code,Article,Qty\nA-1,12,5\nA-2,13,x\n");
            // Mappings is a JSON object from entity property to source column: ProductId takes
            // Article, and Quantity takes Qty.
            var profile = new SyncProfile
            {
                EntityType = typeof(ReceptionEntity).FullName,
                KeyColumn = "Code",
                Format = FileFormat.Csv,
                Mappings = "{\"ProductId\":\"Article\",\"Quantity\":\"Qty\"}"
            };

            var rows = profile.ReadSource(mFile).Rows;
            // Only the first row is mapped, with null as the second argument. Its Entity is
            // expected to be a ReceptionEntity holding that row's values.
            var first = profile.Apply(rows[0], null);

            Assert.Equal(new[] { "A-1", "A-2" }, rows.Cast<System.Data.DataRow>().Select(x => x["Code"]));
            var reception = Assert.IsType<ReceptionEntity>(first.Entity);
            // Row A-1 has Article 12 and Qty 5, read as text. The mapping turns them into the
            // numbers ProductId 12 and Quantity 5.
            Assert.Equal((12, 5), (reception.ProductId, reception.Quantity));
        }

        [Fact]
        public void AProfileSavedToAFileOpensAgainAsANewProfile()
        {
            var profile = new ImportExportProfile
            {
                Id = 7,
                Name = "Receptions",
                Type = "I",
                EntityType = typeof(ReceptionEntity).FullName,
                Format = FileFormat.None,
                Parameters = new Dictionary<string, string> { ["LocationId"] = "4" }
            };
            profile.SetMappings(new Dictionary<string, string> { ["Quantity"] = "Qty" });
            var sync = new SyncProfile { Id = 3, Name = "ERP", KeyColumn = "Code", ViewName = "dbo.Articles" };

            // The profile goes to JSON and comes back through FromJson, and the sync profile's
            // JSON is read back as a SyncHeader.
            string saved = profile.ToJson();
            ImportExportProfile opened = ImportExportProfile.FromJson(saved);
            SyncHeader syncHeader = SyncHeader.FromJson(sync.ToJson());

            // The saved JSON keeps the profile's own Type, I, while a SyncProfile writes the fixed
            // Type sync.
            Assert.Equal("I", JObject.Parse(saved).Value<string>("Type"));
            Assert.Equal("sync", JObject.Parse(sync.ToJson()).Value<string>("Type"));
            // Id 7 comes back as 0, and later the SyncHeader's ProfileId is 0 too, while the
            // names, key column, view and mapping all survive. So a profile opened from a file has
            // no identity of its own.
            Assert.Equal((0, "Receptions", "Quantity", "Qty"), (opened.Id, opened.Name, opened.Mappings.Single().Property, opened.Mappings.Single().Expression));
            // LocationId, saved as the string 4, survives the round trip. It makes the header
            // report parameters and reaches the execution as the integer 4.
            Assert.True(new ImportHeader { Profile = opened }.HasParameters);
            Assert.Equal(4, new ImportExecution { Profile = opened }.Parameters.Values["LocationId"]);
            Assert.Equal((0, "ERP", "Code", "dbo.Articles"), (syncHeader.ProfileId, syncHeader.Name, syncHeader.KeyColumn, syncHeader.ViewName));
        }

        [Fact]
        public void AFileInTheWatchFolderIsImportedOnceItsWriterHasClosedIt()
        {
            // A new folder with a random name under the temp path, so the watcher sees only this
            // test's file.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            using (var store = new Store())
            {
                // The stored profile watches the folder and reads CSV. The mapping row with
                // ProfileId 8 puts the Who column into Operator.Name.
                store.Add("ImportExportProfile", new { Id = 8, Name = "Operators", Type = "I", EntityType = typeof(Operator).FullName, Format = (int)FileFormat.Csv, PrintLabels = false, IsDisabled = false, CreateServiceEndpoint = false, WatchFolder = folder });
                store.Add("ImportExportMapping", new { Id = 9, ProfileId = 8, Property = "Name", Expression = "Who" });
                // The test expects this list to grow as the import stores operators, which is why
                // the wait below polls its Count.
                List<Dictionary<string, object>> operators = store.Rows("Operator");
                // The data layer's model is built beforehand, so that the importer is at the file while it is still written.
                Asms2DbContext.GetThreadContext().Set<ImportExportMapping>().ToList();
                // Only the Id and the folder are set here. For the test to pass, the format and
                // the Who mapping must be found through Id 8 in the stored rows.
                var importer = new AutomaticImporter(new ImportExportProfile { Id = 8, WatchFolder = folder });
                try
                {
                    // FileShare.None keeps the file locked while it is written, and there is a
                    // one-second pause after Ann. An importer that read the file as soon as it
                    // appeared would see only Ann, so getting both names shows the import waited
                    // for the writer to close.
                    using (var writer = new StreamWriter(new FileStream(Path.Combine(folder, "operators.csv"), FileMode.CreateNew, FileAccess.Write, FileShare.None)))
                    {
                        writer.WriteLine("Who");
                        writer.WriteLine("Ann");
                        writer.Flush();
                        Thread.Sleep(1000);
                        writer.WriteLine("Bob");
                    }
                    // SpinUntil returns false after ten seconds instead of failing, which leaves
                    // the assertion below to report what did arrive.
                    SpinWait.SpinUntil(() => operators.Count == 2, TimeSpan.FromSeconds(10));

                    Assert.Equal(new[] { "Ann", "Bob" }, operators.Select(x => x["Name"]));
                }
                finally
                {
                    // The watcher is disposed in the finally block, before the folder is deleted,
                    // so a failing assertion does not leave it watching.
                    importer.Watcher.Dispose();
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void TheRefusingLicenceAllowsNoNewImportOrExportProfile()
        {
            // Under the licence these tests run with, saving a new import profile and copying an
            // export profile both throw BusinessException.
            Assert.Throws<BusinessException>(() => new ImportExportProfile { Type = "I" }.Save());
            Assert.Throws<BusinessException>(() => new ImportExportProfile { Type = "E", Name = "Stock" }.Copy());
        }

        [Fact]
        public void AnImportTakesOnlyTheSourceRowsThatMeetItsFilter()
        {
            // The third row's Order field is empty. The filter's Is Null branch keeps it, so an
            // empty CSV field counts as null.
            File.WriteAllText(mFile, "Article,Order\n12,PO-1\n13,PO-2\n14,\n");
            // [Order] = 'PO-2' keeps Article 13, and Is Null keeps Article 14. PO-1 matches
            // neither branch, so Article 12 is dropped.
            var profile = new ImportExportProfile { Type = "I", EntityType = typeof(ReceptionEntity).FullName, Format = FileFormat.Csv, Filter = "[Order] = 'PO-2' Or [Order] Is Null" };
            profile.SetMappings(new Dictionary<string, string> { ["ProductId"] = "Article", ["PurchaseOrder"] = "Order" });
            var execution = new ImportExecution { Profile = profile };
            execution.Parameters.SourceFile = mFile;

            var rows = execution.Preview().Rows;

            Assert.Equal(new[] { 13, 14 }, rows.Select(x => ((ReceptionEntity)x.Entity).ProductId));
        }
    }
}
