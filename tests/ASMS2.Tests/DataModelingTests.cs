/*
 * Tests the property-set data model: the SQL that adds a property's column, and reading a set's
 * rows from its own table through the cache. It also checks that stored validation rules are read
 * back into PropertyEdit, and that renaming a set and a property keeps their data. The tests fill
 * the static CacheFactory directly and may replace ClientServiceManager.RunQuery. xUnit builds a
 * new instance for each test and disposes it afterwards, so the saved runner is restored after
 * every test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.BO.Validation;
using ASMS2.ClientSVC;
using Sydevan.Asms2;
using Sydevan.Asms2.DataModelling;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    public class DataModelingTests : IDisposable
    {
        /// <summary>
        /// The original query runner, captured on construction so Dispose can put it back after a
        /// test swaps it.
        /// </summary>
        private readonly Func<string, object, DataTable> mRunQuery = ClientServiceManager.RunQuery;

        public void Dispose()
        {
            ClientServiceManager.RunQuery = mRunQuery;
        }

        [Fact]
        public void ANewPropertysColumnIsNamedAfterItsIdAndAddedToTheTableItsSetsRowsAreReadFrom()
        {
            CacheFactory.Put(new[]
            {
                new PropertySetTable { Id = 1, Name = "Product", Type = PropertySetTable.propertySetType.Product },
                new PropertySetTable { Id = 2, Name = "Screw", Type = PropertySetTable.propertySetType.Product, ParentId = 1 },
                new PropertySetTable { Id = 3, Name = "Reservation", Type = PropertySetType.SalesReservation },
                new PropertySetTable { Id = 4, Name = "Project reservation", Type = PropertySetType.SalesReservation, ParentId = 3 },
                new PropertySetTable { Id = 5, Name = "Colors", Type = PropertySetTable.propertySetType.Entity }
            });
            var width = new Property { Id = 7, PropertySetId = 2, Name = "Width mm", TypeName = "System.Decimal" };
            var project = new Property { Id = 8, PropertySetId = 4, Name = "Site", TypeName = "System.String" };
            var code = new Property { Id = 9, PropertySetId = 5, Name = "Code", TypeName = "System.Int32" };

            // Property 7 belongs to set 2, whose parent is set 1, "Product". Its column therefore
            // goes into [Product] as "P7_" plus its name, with the space kept, and typed
            // DECIMAL(18, 6). Property 8 of set 4 goes into its parent's table, [Reservation]. Set
            // 5 has no parent and uses its own [Colors].
            Assert.Equal("ALTER TABLE [Product] ADD [P7_Width mm] DECIMAL(18, 6) NULL", PropertySets.AddColumnSql(CacheFactory.Get<PropertySetTable>(2), width));
            Assert.Equal("ALTER TABLE [Reservation] ADD [P8_Site] NVARCHAR(MAX) NULL", PropertySets.AddColumnSql(CacheFactory.Get<PropertySetTable>(4), project));
            Assert.Equal("ALTER TABLE [Colors] ADD [P9_Code] INT NULL", PropertySets.AddColumnSql(CacheFactory.Get<PropertySetTable>(5), code));
        }

        [Fact]
        public void TheRowsOfAPropertySetWithoutAnEntityClassAreReadFromItsOwnTable()
        {
            CacheFactory.Put(new[] { new PropertySetTable { Id = 5, Name = "Colors", Type = PropertySetTable.propertySetType.Entity } });
            var table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("P9_Code", typeof(int));
            table.Rows.Add(1, "Red", 10);
            table.Rows.Add(2, "Blue", 20);
            var queries = new List<string>();
            ClientServiceManager.RunQuery = (query, value) =>
            {
                queries.Add(query);
                return table;
            };
            CachedQuery colors = CacheFactory.GetCache("Colors");
            // Invalidating first makes the next read go through the replaced RunQuery instead of
            // any rows already cached.
            colors.Invalidate();

            Assert.Equal(new[] { "Red", "Blue" }, colors.EnsureAll().Cast<Asms2PropertySet>().Select(x => x.Name));
            // The extra column P9_Code comes through in the row's dictionary with its table value
            // of 20.
            Assert.Equal(20, CacheFactory.Get<Asms2PropertySet>("Colors", 2).ToDictionary()["P9_Code"]);
            // Loading everything and then getting row 2 by key must cost a single SELECT, so Get
            // uses the rows already loaded.
            Assert.Equal("SELECT * FROM [Colors]", Assert.Single(queries));

            CacheFactory.Invalidate("Colors");
            colors.EnsureAll();
            // Invalidating by name through CacheFactory clears the same cache, so the next
            // EnsureAll queries again.
            Assert.Equal(2, queries.Count);
        }

        [Fact]
        public void StoredValidationsAndTypeReadBackIntoThePropertyEditor()
        {
            CacheFactory.Put(new[] { new PropertySetTable { Id = 1, Name = "Product", Type = PropertySetTable.propertySetType.Product } });
            var width = new Property { Id = 3, PropertySetId = 1, Name = "Width", TypeName = "System.Decimal" };
            CacheFactory.Put(new[] { width, new Property { Id = 4, PropertySetId = 1, Name = "Height", TypeName = "System.Decimal" } });
            CacheFactory.Put(new Sydevan.Asms2.Translation[0]);
            width.Validators.AddRange(new BaseValidator[]
            {
                new RequiredValidator(width),
                new RangeValidator(width) { To = "10.5" },
                new LengthValidator(width) { Min = 2, Max = 3 },
                new PatternValidator(width) { Pattern = "A;B" },
                new ScriptValidator(width) { Script = "[Value] > 3" }
            });
            // Each validator is turned into a stored rule by RuleOf and given ids 1 to 5.
            // PropertyEdit.Get then has to rebuild the editor from these cached rules alone.
            CacheFactory.Put(width.Validators.Select((x, i) =>
            {
                ValidationRule rule = ClientServiceManager.RuleOf(width, x);
                rule.Id = i + 1;
                return rule;
            }));

            PropertyEdit edit = PropertyEdit.Get(3, 1);

            Assert.True(edit.Required);
            // A range with only To set gives no minimum and a decimal maximum of 10.5, parsed from
            // the string "10.5".
            Assert.Equal((null, 10.5m), (edit.MinValue, edit.MaxValue));
            Assert.Equal((2, 3), (edit.MinLength.Value, edit.MaxLength.Value));
            Assert.Equal("A;B", edit.RegularExpression);
            Assert.Equal("[Value] > 3", edit.ValidationExpression);
            Assert.Equal(("decimal", true), (edit.Type, width.IsNumeric));
            Assert.Null(edit.Error);
            // "height" differs from the sibling property Height only in case, and must still be
            // reported as a clash.
            edit.Name = "height";
            Assert.NotNull(edit.Error);

            // Id 0 gives a new property in set 1. Naming it "width" clashes with the existing
            // Width in the same way.
            PropertyEdit added = PropertyEdit.Get(0, 1);
            added.Name = "width";
            Assert.NotNull(added.Error);
        }

        [Fact]
        public void ARenamedSetAndARenamedPropertyKeepTheirTableAndColumnUnderTheNewNames()
        {
            var set = new PropertySetTable { Id = 5, Name = "Colors", Type = PropertySetTable.propertySetType.Entity };
            var code = new Property { Id = 9, PropertySetId = 5, Name = "Code", DBColumnName = "P9_Code", TypeName = "System.Int32" };
            CacheFactory.Put(new[] { set });
            // The rows added to the Store are the ones that Save and UpdatePropertyOfPropertySet
            // are expected to change.
            using (var store = new Store())
            {
                store.Add("PropertySet", new { set.Id, set.Name, set.Type, set.AllowUsersToDeleteValues, set.AllowCustomValues, set.AllowUsersToEditValues });
                store.Add("Property", new { code.Id, code.PropertySetId, code.Name, code.DBColumnName, code.TypeName, code.SeqNb });
                store.Add("Colors", new { Id = 1, Name = "Red", P9_Code = 10 });

                set.Name = "Colours";
                set.Save();
                code.Name = "Number";
                PropertySets.UpdatePropertyOfPropertySet(5, code);

                Assert.Equal("Colours", store.Rows("PropertySet").Single()["Name"]);
                // The property's column is renamed to its id prefix plus its new name, so
                // "P9_Code" becomes "P9_Number".
                Assert.Equal("P9_Number", store.Rows("Property").Single()["DBColumnName"]);
                Assert.Empty(store.Rows("Colors"));
                // The set's table is renamed along with the set. The row is found under [Colours],
                // not [Colors], and its renamed column keeps the value 10.
                Assert.Equal(10, store.Rows("Colours").Single()["P9_Number"]);
            }
        }
    }
}
