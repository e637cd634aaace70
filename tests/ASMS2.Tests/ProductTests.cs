/*
 * Tests how products are written to and read from the Product table, how property column names are
 * parsed, and how formulas are applied. The constructor caches a Product set (1) and a Screw
 * subtype (2), and calls AddColumnSql for Length, which gives it the column "P5_Length" seen in
 * the SQL. It then swaps RunCommand for a recorder that returns 42 for every command. Dispose puts
 * both service delegates back. xUnit creates a new instance for each test, so every test starts
 * with an empty command list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.ClientSVC;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    public class ProductTests : IDisposable
    {
        /// <summary>
        /// The original delegates are captured so Dispose can restore them after a test replaces
        /// them.
        /// </summary>
        private readonly Func<string, object[], object> mRunCommand = ClientServiceManager.RunCommand;
        private readonly Func<string, object, DataTable> mRunQuery = ClientServiceManager.RunQuery;
        /// <summary>
        /// Holds each command's text and parameter values in the order they ran.
        /// </summary>
        private readonly List<(string Text, object[] Values)> mCommands = new List<(string, object[])>();
        private readonly Property mLength = new Property { Id = 5, PropertySetId = 2, Name = "Length", TypeName = "System.Int32" };

        public ProductTests()
        {
            CacheFactory.Put(new[]
            {
                new PropertySetTable { Id = 1, Name = "Product", Type = PropertySetTable.propertySetType.Product },
                new PropertySetTable { Id = 2, Name = "Screw", ParentId = 1, Type = PropertySetTable.propertySetType.Product }
            });
            PropertySets.AddColumnSql(CacheFactory.Get<PropertySetTable>(2), mLength);
            CacheFactory.Put(new[] { mLength });
            // Every command returns 42, which the tests read back both as the new Id and as the
            // delete count.
            ClientServiceManager.RunCommand = (text, values) =>
            {
                mCommands.Add((text, values));
                return 42;
            };
        }

        public void Dispose()
        {
            ClientServiceManager.RunCommand = mRunCommand;
            ClientServiceManager.RunQuery = mRunQuery;
        }

        [Fact]
        public void ANewProductIsInsertedIntoTheProductTableWithItsNameTypeAndTypeColumns()
        {
            BindingRow row = ClientServiceManager.GetProductTypeDefaults(2);
            row["Name"] = "M4";
            row[mLength.DBColumnName] = 12;
            // "Shown" is not a property column, so it is left out of the INSERT; only TypeId, Name
            // and P5_Length appear, with parameters in that order.
            row["Shown"] = "x";

            Assert.True(ClientServiceManager.UpdateProduct(row));

            // The 42 returned by the OUTPUT INSERTED.[Id] command is written back into the row's
            // Id.
            Assert.Equal(42, row["Id"]);
            (string text, object[] values) = Assert.Single(mCommands);
            Assert.Equal("INSERT INTO [Product] ([TypeId], [Name], [P5_Length]) OUTPUT INSERTED.[Id] VALUES (@p0, @p1, @p2)", text);
            Assert.Equal(new object[] { 2, "M4", 12 }, values);
        }

        [Fact]
        public void AStoredProductIsUpdatedAndDeletedInTheProductTable()
        {
            // A nonzero Id of 7 makes UpdateProduct issue an UPDATE instead of an INSERT, with the
            // Id bound last as @p3.
            var row = new BindingRow(new Dictionary<string, object> { ["Id"] = 7, ["TypeId"] = 2, ["Name"] = "M5", [mLength.DBColumnName] = 20 });

            Assert.True(ClientServiceManager.UpdateProduct(row));
            // DeleteProduct returns what the command gives back, which is the row count selected
            // through @@ROWCOUNT.
            Assert.Equal(42, ClientServiceManager.DeleteProduct(7));

            Assert.Equal(new[]
            {
                "UPDATE [Product] SET [TypeId] = @p0, [Name] = @p1, [P5_Length] = @p2 WHERE [Id] = @p3 | 2,M5,20,7",
                "DELETE FROM [Product] WHERE [Id] = @p0; SELECT @@ROWCOUNT; | 7"
            }, mCommands.Select(x => x.Text + " | " + string.Join(",", x.Values)));
        }

        [Fact]
        public void ProductsAreReadFromTheProductTableAndFilteredByTheGroupCondition()
        {
            var queries = new List<string>();
            var table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(1, "Bolt M4");
            table.Rows.Add(2, "Nut M4");
            ClientServiceManager.RunQuery = (query, value) =>
            {
                queries.Add(query);
                return table;
            };

            // With an empty SQL filter the query is a plain SELECT, and the group condition is
            // applied to the returned table, keeping only "Bolt M4".
            Assert.Equal(new object[] { 1 }, ClientServiceManager.GetProductsByFilter("", "[Name] Like 'Bolt%'").Select(x => x["Id"]));
            Assert.Equal(2, ClientServiceManager.GetProductsByFilter("[P5_Length] > 10", "[Name] Like 'Bolt%'").Count);
            // A non-empty SQL filter is passed through as the query's WHERE clause.
            Assert.Equal(new[] { "SELECT * FROM [Product]", "SELECT * FROM [Product] WHERE [P5_Length] > 10" }, queries);
        }

        [Fact]
        public void TheColumnDataModellingMakesGivesItsPropertyAndFormulasAreAppliedOnValidation()
        {
            // "P5_Length" gives id 5, name Length and outer 0; "P5x7_Color" gives id 7, name Color
            // and outer 5; a plain "Name" is not a property column.
            Assert.True(Property.ExtractIdAndName(mLength.DBColumnName, out int id, out string name, out int outer));
            Assert.Equal((5, "Length", 0), (id, name, outer));
            Assert.True(Property.ExtractIdAndName("P5x7_Color", out id, out name, out outer));
            Assert.Equal((7, "Color", 5), (id, name, outer));
            Assert.False(Property.ExtractIdAndName("Name", out _, out _, out _));

            var row = new BindingRow(new Dictionary<string, object> { ["Price"] = "2.5", ["Qty"] = 4, ["Total"] = null })
            {
                Properties = new List<Property>
                {
                    new Property { DBColumnName = "Price", TypeName = "System.Decimal" },
                    new Property { DBColumnName = "Qty", TypeName = "System.Int32" },
                    new Property { DBColumnName = "Total", TypeName = "System.Decimal", Formula = "Price * Qty" }
                }
            };
            // Price "2.5" is converted to decimal, and Total's formula gives 2.5 × 4 = 10.
            Assert.True(row.Validate());
            Assert.Equal(10m, Convert.ToDecimal(row["Total"]));
        }
    }
}
