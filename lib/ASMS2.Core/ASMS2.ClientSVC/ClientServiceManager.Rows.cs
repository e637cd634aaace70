using System;
using System.Collections.Generic;
using System.Linq;
using ASMS2.BL;
using ASMS2.BO;
using Sydevan.Asms2;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        /// <summary>Saves the item's values (a new item when their Id is 0); the item row gets the Id.</summary>
        public static void UpdateItem(BindingRow row, BindingRow values)
        {
            // SaveRow writes the values and returns their Id (the new one for an insert); the item
            // row takes it.
            row["Id"] = SaveRow(typeof(Sydevan.Asms2.ItemLocation.Item), values);
        }

        /// <summary>Deletes the row of that id from the table of the entity of that name (whatever its type); gives the count of rows deleted.</summary>
        public static int DeleteRow(string table, int id)
        {
            // @@ROWCOUNT makes the command return the count deleted: 0 when no row has that id.
            return Convert.ToInt32(RunCommand($"DELETE FROM {DynamicDbContext.QuoteName(table)} WHERE [Id] = @p0; SELECT @@ROWCOUNT;", new object[] { id }));
        }

        /// <summary>
        /// Writes a row into the one table of its entity: the entity's own columns and the columns of its type's properties
        /// (TypeId, with the sets it extends) that the row holds; a row with Id 0 is inserted. Sets the row's Id and gives it.
        /// </summary>
        internal static int SaveRow(Type entityType, BindingRow row)
        {
            // When no set is found for the row's TypeId, only the entity's own columns are
            // written.
            PropertySet type = PropertySets.Get(row.GetIntOrZero("TypeId"))?.MergedWithBase;
            IEnumerable<string> columns = Context.GetRules(entityType).GetDefinedProperties().Select(x => x.Name)
                .Concat(type?.Properties.Select(x => x.DBColumnName) ?? Enumerable.Empty<string>());
            // Only the columns the row holds are written. A property column with the same name as
            // an entity column, in any case, is written once.
            WriteRow(entityType.GetTableName(), row, columns.Where(x => row.ContainsKey(x)).Distinct(StringComparer.OrdinalIgnoreCase));
            return row.GetIntOrZero("Id");
        }

        /// <summary>Writes the columns of the row (but Id) into the table: inserted when its Id is 0, which then gets the new Id, else updated.</summary>
        private static void WriteRow(string tableName, BindingRow row, IEnumerable<string> columnNames)
        {
            int id = row.GetIntOrZero("Id");
            List<string> columns = columnNames.Where(x => !x.Eq("Id")).ToList();
            // An update with no columns has nothing to run. An insert still runs, with DEFAULT
            // VALUES, so that it gets an Id.
            if (id != 0 && columns.Count == 0)
            {
                return;
            }
            (string text, object[] values) = WriteCommand(DynamicDbContext.QuoteName(tableName), columns, columns.Select(x => row[x]).ToArray(), id);
            object result = RunCommand(text, values);
            if (id == 0)
            {
                // The INSERT outputs the new Id as the command's first value.
                row["Id"] = Convert.ToInt32(result);
            }
        }
    }
}
