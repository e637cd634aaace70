using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ASMS2.BO;
using ASMS2.BO.Generic;
using Sydevan.Asms2;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    public class GridTests
    {
        [Fact]
        public void CachedQueryReadsEachRowOnceUntilInvalidated()
        {
            var stored = Enumerable.Range(1, 4).ToDictionary(x => x, x => "v" + x);
            var reads = new List<string>();
            var query = new CachedQuery(ids =>
            {
                reads.Add(ids == null ? "all" : string.Join(",", ids));
                return stored.Where(x => ids == null || ids.Contains(x.Key))
                    .Select(x => new LookupTableItem { Id = x.Key, Label = x.Value }).ToList<BusinessEntity>();
            });

            query.EnsureIds(new[] { 2, 1, 2 });
            query.EnsureIds(new[] { 2, 3, 9 });
            stored[2] = "changed";
            Assert.Equal(new[] { "v1", "v2", "v3" }, query.CurrentItems.Cast<LookupTableItem>().Select(x => x.Label));
            Assert.Equal(4, query.EnsureAll().Count);
            query.EnsureAll();
            query.EnsureIds(new[] { 5 });
            Assert.Equal("changed", ((LookupTableItem)query.LoadItem(2)).Label);
            stored.Remove(4);
            Assert.Null(query.LoadItem(4));
            query.Invalidate();
            Assert.Empty(query.CurrentItems);

            Assert.Equal(new[] { "2,1", "3,9", "all", "2", "4" }, reads);
        }

        [Fact]
        public void ChangesCountOnlyRowsWithAnotherValueNewOrDeleted()
        {
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            foreach (string name in new[] { "kept", "edited", "same", "deleted" })
            {
                table.Rows.Add(name);
            }
            table.AcceptChanges();
            table.Rows[1]["Name"] = "other";
            table.Rows[2]["Name"] = "same";
            table.Rows[3].Delete();
            table.Rows.Add("new");

            Assert.Equal(DataRowState.Modified, table.Rows[2].RowState);
            Assert.Equal(new[] { false, true, false, false, false }, table.Rows.Cast<DataRow>().Select(DataUtils.IsDirty));
            Assert.Equal(new[] { false, false, false, false, true }, table.Rows.Cast<DataRow>().Select(DataUtils.IsNew));
            Assert.Equal(new[] { false, false, false, true, false }, table.Rows.Cast<DataRow>().Select(DataUtils.IsDeleted));
        }

        [Fact]
        public void GridColumnsOfATableFollowItsColumnsAndReferencedTables()
        {
            var table = new ExtendedDataTable();
            foreach (string name in new[] { "Id", "Name", "Product", "EditId" })
            {
                table.Columns.Add(new ExtendedDataColumn(name, typeof(object)));
            }
            table.Columns["Id"].ReadOnly = true;
            table.Columns["Name"].ColumnMapping = MappingType.Hidden;
            var products = new ExtendedDataTable("Product", table.DataSet);
            products.Columns.Add(new ExtendedDataColumn("Id", typeof(int)));
            products.Rows.Add(7);
            table.Rows.Add(1, "a", 7, 0);
            table.Rows.Add(2, "b", 7, 0);
            table.AcceptChanges();
            table.Rows[1].Delete();

            table.RemoveColumns("RowIdentity", "EditId");

            Assert.Equal(new[] { "Id", "Product" }, table.VisibleColumns.Select(x => x.Name));
            Assert.Null(table.GetColumn("EditId"));
            ExtendedDataColumn product = table.GetColumn("Product");
            Assert.True(product.IsForeignKey);
            Assert.False(table.GetColumn("Id").IsForeignKey);
            Assert.Equal(7, product.CreateReferencedView()[0]["Id"]);
            Assert.True(product.CanEdit((ExtendedDataRow)table.Rows[0]));
            Assert.False(product.CanEdit((ExtendedDataRow)table.Rows[1]));
            Assert.False(table.GetColumn("Id").CanEdit((ExtendedDataRow)table.Rows[0]));
        }

        [Fact]
        public void RowsReadIntFieldsAndMetadataDropsPropertiesByNameOrColumn()
        {
            var row = new BindingRow(new Dictionary<string, object>
            {
                ["TypeId"] = 3L, ["Text"] = "12", ["Bad"] = "x", ["Big"] = 1L << 40, ["Empty"] = null
            });

            Assert.Equal(new[] { true, true, false, false, false }, new[] { "TypeId", "Text", "Bad", "Big", "Empty" }.Select(row.CanGetInt));
            Assert.Equal(12, row.GetInt("Text"));
            Assert.Throws<InvalidCastException>(() => row.GetInt("Bad"));

            PropertySet metadata = new BindingRow(new Dictionary<string, object> { ["Name"] = "a", ["Code"] = 1 }).GetMetaDataFromData(0);
            metadata.Properties[1].DBColumnName = "P5_Code";
            metadata.RemovePropertyByName("name");
            metadata.RemovePropertyByName("p5_code");
            Assert.Empty(metadata.Properties);
        }
    }
}
