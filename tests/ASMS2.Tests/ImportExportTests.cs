/*
 * Tests import previews and exports of ReceptionEntity and Product through ImportExportProfile.
 * Profile builds an import profile for a format with property-to-column mappings, and Import
 * previews the temp file through an ImportExecution, giving each mapped row with its error if any.
 * The cases cover quoted CSV fields, tab-separated text with a bad value, an export read back by
 * an import in each format, an export filter, a reception built from parameters alone, and a
 * profile bound to one product type.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ASMS2.BO;
using Sydevan.Asms2;
using Sydevan.Asms2.Export;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.ImportExport;
using Sydevan.Asms2.Reception;
using Xunit;
using Product = Sydevan.Asms2.Product;

namespace ASMS2.Tests
{
    public class ImportExportTests : IDisposable
    {
        private readonly string mFile = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(mFile);
        }

        /// <summary>
        /// Each mapping becomes an ImportExportMapping whose Expression is the source column name.
        /// The round-trip test calls this with no mappings, and all four fields still come back.
        /// </summary>
        private static ImportExportProfile Profile(FileFormat format, params (string Property, string Column)[] mappings)
        {
            var profile = new ImportExportProfile { Type = "I", EntityType = typeof(ReceptionEntity).FullName, Format = format };
            foreach (var (property, column) in mappings)
            {
                profile.Mappings.Add(new ImportExportMapping { Property = property, Expression = column });
            }
            return profile;
        }

        /// <summary>
        /// Only SourceFile is set on the parameters, so the preview reads the shared temp file.
        /// </summary>
        private ImportResults Import(ImportExportProfile profile)
        {
            var execution = new ImportExecution { Profile = profile };
            execution.Parameters.SourceFile = mFile;
            return execution.Preview();
        }

        [Fact]
        public void CsvRowsArePreviewedThroughTheMapping()
        {
            // The first Order field is quoted because it holds a comma and doubled quotes. The
            // second field is empty, and the test expects it to come back as null.
            File.WriteAllText(mFile, "Article,Qty,Order\r\n12,5,\"PO 1, \"\"urgent\"\"\"\r\n13,7,\n");

            var rows = Import(Profile(FileFormat.Csv, ("ProductId", "Article"), ("Quantity", "Qty"), ("PurchaseOrder", "Order"))).Rows;

            var received = rows.Select(r => (ReceptionEntity)r.Entity).ToList();
            Assert.All(rows, r => Assert.Null(r.ErrorMessage));
            Assert.Equal(new[] { 12, 13 }, received.Select(x => x.ProductId));
            Assert.Equal(new[] { 5, 7 }, received.Select(x => x.Quantity));
            Assert.Equal(new[] { "PO 1, \"urgent\"", null }, received.Select(x => x.PurchaseOrder));
        }

        [Fact]
        public void ARowThatDoesNotConvertKeepsItsErrorAndTheOthersStayValid()
        {
            // This Txt file is tab-separated, and the Qty value five cannot become an integer.
            File.WriteAllText(mFile, "Article\tQty\n12\tfive\n13\t7\n");

            var rows = Import(Profile(FileFormat.Txt, ("ProductId", "Article"), ("Quantity", "Qty"))).Rows;

            // The error starts with the column name Qty and a colon. It marks only its own row as
            // failed, and the other row stays valid.
            Assert.StartsWith("Qty: ", rows[0].ErrorMessage);
            Assert.Null(rows[1].ErrorMessage);
            Assert.False(rows[0].Success);
        }

        [Theory]
        [InlineData(FileFormat.Csv)]
        [InlineData(FileFormat.Txt)]
        [InlineData(FileFormat.Json)]
        [InlineData(FileFormat.Xml)]
        public void AnExportReadsBackThroughAnImportOfTheSameFormat(FileFormat format)
        {
            // The first PurchaseOrder holds a comma, a tab, quotes and a line break, which are
            // separators or quotes in these formats. The second is null. The read-back must keep
            // both exactly, null included.
            var written = new[]
            {
                new ReceptionEntity { ProductId = 4, LocationId = 9, Quantity = 2, PurchaseOrder = "a,\t\"b\"\nc" },
                new ReceptionEntity { ProductId = 5, LocationId = 9, Quantity = 3, PurchaseOrder = null }
            };

            // Save returns the number of entities written, which is 2 here.
            int count = new ExportResult(Profile(format), mFile, written).Save();
            var read = Import(Profile(format)).Rows.Select(r => (ReceptionEntity)r.Entity).ToList();

            Assert.Equal(2, count);
            Assert.Equal(written.Select(x => (x.ProductId, x.LocationId, x.Quantity, x.PurchaseOrder)),
                read.Select(x => (x.ProductId, x.LocationId, x.Quantity, x.PurchaseOrder)));
        }

        [Fact]
        public void AnExportWithAFilterThatRunsInMemoryReadsTheRowsItMatches()
        {
            using (var store = new Store())
            {
                // Four reports are added, with Ids 1 to 4 in the order of the names and PropSetId
                // 9 on each.
                new[] { "Small", "Stock", "Signal", "Scale" }.Select((x, i) => new { Id = i + 1, Name = x, PropSetId = 9, IsLabel = false }).ToList().ForEach(x => store.Add("Report", x));
                // Like 'S%a%l' needs an S first, an a somewhere after it and an l last. Small and
                // Signal match, Stock ends in k, and Scale ends in e.
                var profile = new ImportExportProfile { Type = "E", EntityType = typeof(Sydevan.Asms2.Reports.Report).FullName, Filter = "Name Like 'S%a%l'" };
                profile.Mappings.Add(new ImportExportMapping { Property = "Name", Expression = "Name" });

                DataTable rows = new ExportExecution { Profile = profile }.GetResult().Rows;

                Assert.Equal(new[] { "Small", "Signal" }, rows.Rows.Cast<DataRow>().Select(x => x["Name"]));
            }
        }

        [Fact]
        public void AReceptionWithoutSourceFileIsMadeOfTheParameters()
        {
            // Format None means there is no source file, so the single row is built from the
            // parameter values set below.
            var execution = new ImportExecution { Profile = Profile(FileFormat.None) };
            execution.Parameters.SetLocationId(3);
            execution.Parameters.SetProductId(8);
            execution.Parameters.SetQuantity(20);
            execution.Parameters.SetPurchaseOrder("PO-7");

            var row = Assert.Single(execution.Preview().Rows);

            var reception = Assert.IsType<ReceptionEntity>(row.Entity);
            Assert.False(execution.Parameters.HasSourceFile());
            Assert.Equal((3, 8, 20, "PO-7"), (reception.LocationId, reception.ProductId, reception.Quantity, reception.PurchaseOrder));
        }

        [Fact]
        public void AProductProfileImportsTheColumnsOfItsProductTypeIntoAProductOfThatType()
        {
            static Property Prop(int setId, string name, string type) => new Property { PropertySetId = setId, Name = name, DBColumnName = name, TypeName = type };
            // Bolt, set 5, has the root set 1 as its parent. It therefore has Name and Weight from
            // the root and adds PS5_Thread.
            var root = new PropertySet(new PropertySetTable { Id = 1, Name = "Product" }, new[] { Prop(1, "Name", "System.String"), Prop(1, "Weight", "System.Decimal") }, null);
            var bolt = new PropertySet(new PropertySetTable { Id = 5, ParentId = 1, Name = "Bolt" }, new[] { Prop(5, "PS5_Thread", "System.String") }, root);
            // The set id 5 in brackets after the type name binds the profile to the Bolt type.
            var profile = new ImportExportProfile { Type = "I", EntityType = typeof(Product).FullName + "[5]", Format = FileFormat.None };

            // ToTable puts TypeId first, then the parent set's columns, then the child's. Each
            // column is typed from its TypeName, so Weight is decimal.
            DataTable source = new ImportParameters(profile, bolt).ToTable();
            var product = (Product)profile.CreateEntity();
            product.Values["PS5_Thread"] = "M8";

            Assert.Equal(new[] { "TypeId", "Name", "Weight", "PS5_Thread" }, source.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(decimal), source.Columns["Weight"].DataType);
            // CreateEntity takes TypeId 5 from the brackets, and a value written into Values shows
            // up in ToDictionary.
            Assert.Equal(5, product.TypeId);
            Assert.Equal("M8", product.ToDictionary()["PS5_Thread"]);
        }
    }
}
