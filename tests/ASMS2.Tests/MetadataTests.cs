/*
 * Exercises the metadata layer: property sets merged along their parent chain, generated column
 * names, and BindingRow editing, validation and its two-way link with an ExtendedDataTable. The
 * Prop and Row helpers build each test's properties and rows in memory. The bound-table tests call
 * SetBoundRow before they read table.Rows or table.DataSet, and SetBoundRow(null) detaches the row
 * again. The last test derives a PropertySet from the values of a row that has no properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using ASMS2.BO;
using ASMS2.BO.Generic;
using ASMS2.ClientSVC;
using Sydevan.Asms2;
using Xunit;

namespace ASMS2.Tests
{
    public class MetadataTests
    {
        /// <summary>
        /// DBColumnName is set equal to Name so tests can find columns by the name they gave. The
        /// type defaults to string, and referencedSetId makes the property point at another set,
        /// which the bound-table tests see as a foreign-key column.
        /// </summary>
        private static Property Prop(int setId, string name, string type = "System.String", int? referencedSetId = null)
        {
            return new Property { PropertySetId = setId, Name = name, DBColumnName = name, TypeName = type, ReferencedPropertySetId = referencedSetId };
        }

        /// <summary>
        /// The key/value pairs become the dictionary that BindingRow is built from, so a repeated
        /// key makes ToDictionary throw.
        /// </summary>
        private static BindingRow Row(params (string Key, object Value)[] values)
        {
            return new BindingRow(values.ToDictionary(x => x.Key, x => x.Value));
        }

        [Fact]
        public void MergedWithBaseKeepsTheBaseOrderAndOwnPropertiesTakeTheirPlace()
        {
            var root = new PropertySet(new PropertySetTable { Id = 1 }, new[] { Prop(1, "Id"), Prop(1, "Name"), Prop(1, "Weight") }, null);
            var parent = new PropertySet(new PropertySetTable { Id = 2, ParentId = 1 }, new[] { Prop(2, "Color") }, root);
            // The lowercase "weight" on set 3 is expected to replace the root's "Weight" in the
            // root's slot, so names are matched without regard to case.
            Property weight = Prop(3, "weight", "System.Decimal");
            var type = new PropertySet(new PropertySetTable { Id = 3, ParentId = 2 }, new[] { weight, Prop(3, "Size") }, parent);

            IList<Property> merged = type.MergedWithBase.Properties;

            // Worked order: the root gives Id, Name, Weight; set 3's weight takes Weight's
            // position 2; parent's Color follows; set 3's new Size comes last.
            Assert.Equal(new[] { "Id", "Name", "weight", "Color", "Size" }, merged.Select(x => x.Name));
            Assert.Same(weight, merged[2]);
            // A set with no base returns itself as its merged form.
            Assert.Same(root, root.MergedWithBase);
        }

        [Fact]
        public void CheckDbColumnNamesNamesTheMissingColumnsAfterPropertyIdAndName()
        {
            Property unnamed = Prop(10, "Unit price");
            unnamed.Id = 12;
            // With Id 12 and no column name, the name is generated from the Id and the Name,
            // giving "P12_Unit price" with the space kept; "Name" already has a column name and
            // keeps it.
            unnamed.DBColumnName = null;
            var set = new PropertySet(new PropertySetTable { Id = 10 }, new[] { Prop(10, "Name"), unnamed }, null);

            set.CheckDbColumnNames();

            Assert.Equal(new[] { "Name", "P12_Unit price" }, set.Properties.Select(x => x.DBColumnName));
        }

        [Fact]
        public void CancelEditRestoresTheValuesAndReportsTheColumnsItChanged()
        {
            BindingRow row = Row(("Name", "Bolt"), ("Quantity", 3));
            row.BeginEdit();
            row["Name"] = "Nut";
            row["Extra"] = 1;
            // A second BeginEdit while already editing must not replace the first snapshot, since
            // CancelEdit still restores "Bolt".
            row.BeginEdit();
            var changed = new List<string>();
            // The handler is attached after the edits, so only the notifications raised by
            // CancelEdit are counted.
            row.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            row.CancelEdit();

            Assert.False(row.IsEditing);
            Assert.Equal("Bolt", row["Name"]);
            Assert.False(row.ContainsKey("Extra"));
            // Sorting makes the check independent of the order in which events are raised;
            // Quantity is missing because it never changed.
            Assert.Equal(new[] { "Name", "Extra" }, changed.OrderByDescending(x => x));
        }

        [Fact]
        public void ValidateAddsMissingPropertiesAndBringsValuesToTheirType()
        {
            BindingRow row = Row(("Quantity", "12"), ("Code", 5L));
            // Quantity holds the string "12" for an Int32 property, Code holds 5L for a string
            // property, and Note has no value yet.
            row.Properties = new List<Property> { Prop(1, "Quantity", "System.Int32"), Prop(1, "Code"), Prop(1, "Note") };

            // Validate(true) turns "12" into int 12 and 5L into "5", and adds the missing Note
            // key.
            Assert.True(row.Validate(true));
            Assert.Equal(12, row["Quantity"]);
            Assert.Equal("5", row["Code"]);
            Assert.True(row.ContainsKey("Note"));

            row["Quantity"] = "twelve";
            // "twelve" cannot become an Int32, so validation fails and GetIntOrZero falls back to
            // 0.
            Assert.False(row.Validate(false));
            Assert.Equal(0, row.GetIntOrZero("Quantity"));
        }

        [Fact]
        public void BoundTableAndRowCarryChangesBothWays()
        {
            BindingRow row = Row(("Id", 0), ("Supplier", 4), ("Name", "Bolt"));
            // Only Supplier refers to another set (7), so it is the one foreign-key column; Name
            // has no property but still reaches the table.
            row.Properties = new List<Property> { Prop(1, "Id", "System.Int32"), Prop(1, "Supplier", referencedSetId: 7) };
            var table = new ExtendedDataTable();
            table.SetBoundRow(row);
            var bound = (ExtendedDataRow)table.Rows[0];

            ForeignKeyColumn fk = table.GetForeignKeyColumns().Single();
            // A write to the table row's foreign-key column flows back into row["Supplier"], and a
            // write to the BindingRow's Name flows into the table row.
            bound[fk.Column] = 0;
            row["Name"] = "Nut";

            Assert.Equal(0, bound.Id);
            Assert.Equal(0, row["Supplier"]);
            Assert.Equal("Nut", bound["Name"]);
            Assert.True(table.IsBoundRow(row));

            // Passing null detaches the row: the table empties, and later edits to the row no
            // longer reach it.
            table.SetBoundRow(null);
            row["Name"] = "Screw";
            Assert.False(table.IsBoundRow(row));
            Assert.Equal(0, table.Rows.Count);
        }

        [Fact]
        public void ReferencedNameColumnIsASiblingAndItsChangesReachTheRow()
        {
            BindingRow row = Row(("Id", 5), ("Supplier", 4), ("SupplierName", ""), ("Owner", 2));
            // Supplier has a SupplierName value in the row and Owner has none, so after
            // RefreshReferences only Supplier has a name-column sibling.
            row.Properties = new List<Property> { Prop(1, "Supplier", referencedSetId: 7), Prop(1, "Owner", referencedSetId: 8) };
            var table = new ExtendedDataTable();
            table.SetBoundRow(row);

            table.DataSet.RefreshReferences(null);
            List<ForeignKeyColumn> named = table.GetForeignKeyColumns()
                .Where(x => x.ReferenceSiblings.Any(n => n.ReferencedColumn.IsNameColumn))
                .ToList();
            ForeignKeyColumn supplier = Assert.Single(named);
            // The referenced row is looked up by Supplier's value 4; changing its Name must update
            // SupplierName in the bound row.
            DataRow referenced = supplier.ReferencedTable.GetRow(supplier.Get<int?>(table.Rows[0]).Value);
            referenced["Name"] = "(initial)";

            Assert.Equal("Supplier", supplier.Name);
            Assert.Equal("(initial)", row["SupplierName"]);
        }

        [Fact]
        public void RefreshReferencesNamesTheBoundRowByTheFormula()
        {
            BindingRow row = Row(("Id", 5), ("Code", "B-1"), ("Name", ""));
            var table = new ExtendedDataTable();
            table.SetBoundRow(row);

            // The formula is evaluated over the bound row's columns: with Code "B-1", "'Bolt ' +
            // Code" gives "Bolt B-1", which is written into Name.
            table.DataSet.RefreshReferences("'Bolt ' + Code");

            Assert.Equal("Bolt B-1", row["Name"]);
        }

        [Fact]
        public void MetadataOfAnUntypedRowHasOnePropertyPerValue()
        {
            BindingRow row = Row(("Quantity", 3), ("Code", "AB"), ("Note", null));

            PropertySet metadata = ClientServiceManager.GetMetaDataFromData(row, 0);

            // NetType follows each value's runtime type: 3 gives int, "AB" gives string, and null
            // gives object.
            Assert.Equal(new[] { typeof(int), typeof(string), typeof(object) },
                new[] { "Quantity", "Code", "Note" }.Select(x => metadata.Properties.Single(p => p.DBColumnName == x).NetType));
        }
    }
}
