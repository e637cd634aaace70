using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ASMS2.BO;
using ASMS2.ClientSVC;
using ASMS2.Common;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    public class ProductTests : IDisposable
    {
        private readonly Func<string, object[], object> mRunCommand = ClientServiceManager.RunCommand;
        private readonly Func<string, object, DataTable> mRunQuery = ClientServiceManager.RunQuery;
        private readonly List<(string Text, object[] Values)> mCommands = new List<(string, object[])>();

        public ProductTests()
        {
            CacheFactory.Put(new[]
            {
                new PropertySetTable { Id = 1, Name = "Product", Type = PropertySetTable.propertySetType.Product },
                new PropertySetTable { Id = 2, Name = "Screw", ParentId = 1, Type = PropertySetTable.propertySetType.Product }
            });
            CacheFactory.Put(new[]
            {
                new Property { Id = 3, PropertySetId = 1, Name = "Name", DBColumnName = "Name" },
                new Property { Id = 4, PropertySetId = 1, Name = "TypeId", DBColumnName = "TypeId", TypeName = "System.Int32" },
                new Property { Id = 5, PropertySetId = 2, Name = "Length", DBColumnName = "P5_Length", TypeName = "System.Int32" }
            });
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
        public void ANewProductIsInsertedWithTheValuesOfEachSetOfItsTypeInOneTransaction()
        {
            var row = new BindingRow(new Dictionary<string, object> { ["Id"] = 0, ["TypeId"] = 2, ["Name"] = "M4", ["P5_Length"] = 12, ["Shown"] = "x" });

            Assert.True(ClientServiceManager.UpdateProduct(row));

            Assert.Equal(42, row["Id"]);
            (string text, object[] values) = Assert.Single(mCommands);
            Assert.Equal(new object[] { 0, "M4", 2, 12 }, values);
            Assert.Contains("IF @Id = 0 BEGIN INSERT INTO [Product] ([Name], [TypeId]) VALUES (@p1, @p2); SET @Id = SCOPE_IDENTITY(); END ELSE UPDATE [Product] SET [Name] = @p1, [TypeId] = @p2 WHERE [Id] = @Id;", text);
            Assert.Contains("IF EXISTS (SELECT 1 FROM [Screw] WHERE [Id] = @Id) UPDATE [Screw] SET [P5_Length] = @p3 WHERE [Id] = @Id ELSE INSERT INTO [Screw] ([Id], [P5_Length]) VALUES (@Id, @p3);", text);
            Assert.StartsWith("SET XACT_ABORT ON; BEGIN TRANSACTION;", text);
            Assert.EndsWith("COMMIT TRANSACTION; SELECT @Id;", text);
        }

        [Fact]
        public void DeletingAProductDeletesItsTypeValuesBeforeTheProductRow()
        {
            Assert.Equal(42, ClientServiceManager.DeleteProduct(7));

            (string text, object[] values) = Assert.Single(mCommands);
            Assert.Equal(new object[] { 7 }, values);
            Assert.True(text.IndexOf("DELETE FROM [Screw] WHERE [Id] = @p0", StringComparison.Ordinal) < text.IndexOf("DELETE FROM [Product] WHERE [Id] = @p0", StringComparison.Ordinal));
        }

        [Fact]
        public void ProductsAreReadWithTheirTypeColumnsAndFilteredByTheGroupCondition()
        {
            Assert.Equal("SELECT * FROM (SELECT [P].*, [Screw].[P5_Length] FROM [Product] AS [P] LEFT JOIN [Screw] ON [Screw].[Id] = [P].[Id]) AS [Products] WHERE [P5_Length] > 10",
                ClientServiceManager.ProductsQuery("[P5_Length] > 10"));

            var table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(1, "Bolt M4");
            table.Rows.Add(2, "Nut M4");
            ClientServiceManager.RunQuery = (query, value) => table;

            Assert.Equal(new object[] { 1 }, ClientServiceManager.GetProductsByFilter("", "[Name] Like 'Bolt%'").Select(x => x["Id"]));
            Assert.Equal(2, ClientServiceManager.GetProductsByFilter("[Id] > 0", "[Name] Like 'Bolt%'").Count);
        }

        [Fact]
        public void ColumnNamesGiveTheirPropertyAndFormulasAreAppliedOnValidation()
        {
            Assert.True(Property.ExtractIdAndName("P5x7_Color", out int id, out string name, out int outer));
            Assert.Equal((7, "Color", 5), (id, name, outer));
            Assert.True(Property.ExtractIdAndName("P7_Color", out id, out name, out outer));
            Assert.Equal((7, "Color", 0), (id, name, outer));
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
            Assert.True(row.Validate());
            Assert.Equal(10m, Convert.ToDecimal(row["Total"]));
            Assert.True(SF.EqualValueOrBothEmpty(DBNull.Value, "") && !SF.EqualValueOrBothEmpty(null, 0));
        }
    }
}
