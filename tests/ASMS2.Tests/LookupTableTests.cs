/*
 * Tests saving ExtendedDataTable rows through ClientServiceManager.TrySaveAsync and creating
 * lookup items and tables. HandInCommands swaps the static RunCommand for a recorder that can fail
 * one command by its position, and Dispose restores the original. The shared collection stops
 * other classes that swap this delegate from running alongside. Table builds an ExtendedDataTable
 * with typed columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ASMS2.BO;
using ASMS2.BO.Generic;
using ASMS2.ClientSVC;
using Sydevan.Asms2;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    [Collection("Database commands")]
    public class LookupTableTests : IDisposable
    {
        private readonly Func<string, object[], object> mRunCommand = ClientServiceManager.RunCommand;
        /// <summary>
        /// Holds each command text with its values joined by commas, in the order run. Its count
        /// also numbers the commands for HandInCommands.
        /// </summary>
        private readonly List<string> mCommands = new List<string>();

        public void Dispose()
        {
            ClientServiceManager.RunCommand = mRunCommand;
        }

        private static ExtendedDataTable Table(string name, params (string Name, Type Type)[] columns)
        {
            var table = new ExtendedDataTable { TableName = name };
            foreach ((string Name, Type Type) column in columns)
            {
                table.Columns.Add(new ExtendedDataColumn(column.Name, column.Type));
            }
            return table;
        }

        /// <summary>Records each command; the one of that number fails, the others give 10 as new id.</summary>
        private void HandInCommands(int failing)
        {
            ClientServiceManager.RunCommand = (text, values) =>
            {
                mCommands.Add(text + " | " + string.Join(",", values));
                // The count is at least 1 after the Add, so passing 0 fails no command.
                return mCommands.Count == failing ? throw new InvalidOperationException("duplicate name") : 10;
            };
        }

        [Fact]
        public async Task SavingItemsRunsOneCommandPerChangedRowAndKeepsTheRowsThatFail()
        {
            ExtendedDataTable table = Table("LookupTableItem", ("Id", typeof(int)), ("LookupTableId", typeof(int)), ("Name", typeof(string)));
            // This default fills LookupTableId for the rows added later, which is why both inserts
            // carry 4.
            table.Columns["LookupTableId"].DefaultValue = 4;
            table.Rows.Add(1, 4, "red");
            table.Rows.Add(2, 4, "blue");
            table.Rows.Add(3, 4, "green");
            // AcceptChanges marks the three rows unchanged, so only the edits below count as
            // changes.
            table.AcceptChanges();
            table.Rows[0]["Name"] = "dark red";
            table.Rows[1].Delete();
            // Two new rows with the same name. The fourth command, which is the second insert, is
            // made to fail.
            foreach (string name in new[] { "white", "white" })
            {
                DataRow row = table.NewRow();
                row["Name"] = name;
                table.Rows.Add(row);
            }
            HandInCommands(4);

            // One failed row makes the save report false, but every other command still runs.
            Assert.False(await ClientServiceManager.TrySaveAsync(table));

            const string insert = "INSERT INTO [LookupTableItem] ([LookupTableId], [Name]) OUTPUT INSERTED.[Id] VALUES (@p0, @p1) | 4,white";
            // Commands run as the update, then the delete, then the inserts. The UPDATE writes
            // every column except Id, not only the changed Name.
            Assert.Equal(new[]
            {
                "UPDATE [LookupTableItem] SET [LookupTableId] = @p0, [Name] = @p1 WHERE [Id] = @p2 | 4,dark red,1",
                "DELETE FROM [LookupTableItem] WHERE [Id] = @p0 | 2",
                insert,
                insert
            }, mCommands);
            // Deleted row 2 is gone and the first insert took id 10. The failed row stays new,
            // with id 0.
            Assert.Equal(new[] { 1, 3, 10, 0 }, table.Rows.Cast<DataRow>().Select(x => x.GetId()));
            Assert.Equal(new[] { false, false, false, true }, table.Rows.Cast<DataRow>().Select(x => x.IsNew()));
            // The summary gives one count for each kind of change, then lists the failure by row
            // id with its exception message, on a line after \r\n.
            Assert.Equal("Inserted: 1, updated: 1, deleted: 1\r\nId 0: duplicate name", table.GetSummary());
        }

        [Fact]
        public async Task PropertySetRowsTakeTheirNameFromTheFormulaAndSaveItWithTheSetsColumns()
        {
            ExtendedDataTable table = Table("Color", ("Id", typeof(int)), ("Name", typeof(string)), ("Code", typeof(string)), ("HasCustomName", typeof(bool)));
            // Name is computed from Code for rows whose HasCustomName is false.
            table.DefaultNameExpression = "'C-' + Code";
            table.Rows.Add(1, "C-1", "1", false);
            table.Rows.Add(2, "mine", "2", true);
            table.AcceptChanges();
            // Row 1 follows the formula, so its Name becomes C-7. Row 2 has a custom name and
            // keeps mine.
            table.Rows[0]["Code"] = "7";
            table.Rows[1]["Code"] = "8";
            // The set names Code and Missing, but the UPDATEs write only Name and Code. So a set
            // column that is not in the table is left out, and HasCustomName is not written.
            var set = new PropertySet(new PropertySetTable { Id = 5, Name = "Color" },
                new[] { "Code", "Missing" }.Select(x => new Property { Name = x, DBColumnName = x }), null);
            HandInCommands(0);

            Assert.True(await ClientServiceManager.TrySaveAsync(table, set));

            Assert.Equal(new[]
            {
                "UPDATE [Color] SET [Name] = @p0, [Code] = @p1 WHERE [Id] = @p2 | C-7,7,1",
                "UPDATE [Color] SET [Name] = @p0, [Code] = @p1 WHERE [Id] = @p2 | mine,8,2"
            }, mCommands);
            // Every command succeeded, so the table has no pending changes left.
            Assert.Null(table.GetChanges());
        }

        [Fact]
        public void NewItemsGoOnlyIntoTablesThatTakeThemAndTablesNeedAName()
        {
            CacheFactory.Put(new[]
            {
                new LookupTable { Id = 1, Name = "Closed" },
                new LookupTable { Id = 2, Name = "Open", AllowNewValues = true },
                new LookupTable { Id = 3, Name = "Off", AllowNewValues = true, IsDisabled = true }
            });

            // Table 1 takes no new values, table 3 is disabled, 9 is not in the cache, and a blank
            // name is refused even on table 2. So each Create throws.
            Assert.All(new[] { (1, "x"), (3, "x"), (9, "x"), (2, " ") },
                x => Assert.Throws<BusinessException>(() => LookupTableItem.Create(x.Item1, x.Item2)));
            // A lookup table with a blank name is refused as well.
            Assert.Throws<BusinessException>(() => ClientServiceManager.UpdateLookupTable(new ASMS2.BO.EF.LookupTable { Id = 2, Name = " " }));
        }
    }
}
