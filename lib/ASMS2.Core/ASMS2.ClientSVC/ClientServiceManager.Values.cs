using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using ASMS2.BO;
using ASMS2.BO.Generic;
using ASMS2.Common;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        /// <summary>Runs a command on the database with the values as its parameters @p0, @p1, …; gives the first value it returns.</summary>
        internal static Func<string, object[], object> RunCommand { get; set; } = Asms2DbContext.ExecuteScalar;

        /// <summary>The rows of a property set's table (at most maxRows when above 0), their columns read only when asked.</summary>
        public static ExtendedDataTable GetPropertySetValues(string propertySetName, bool readOnly, int maxRows)
        {
            // TOP limits the rows in the query; 0 or less reads them all.
            ExtendedDataTable table = ToExtendedTable(
                RunQuery($"SELECT {(maxRows > 0 ? $"TOP ({maxRows}) " : "")}* FROM {DynamicDbContext.QuoteName(propertySetName)}", null), propertySetName);
            // The flag applies to every column, Id included.
            foreach (DataColumn column in table.Columns)
            {
                column.ReadOnly = readOnly;
            }
            return table;
        }

        /// <summary>
        /// Drops the cached rows of the entity type of that table or set name (LookupTableItem, LookupTableItems);
        /// for any other name, a property set's, the cached metadata.
        /// </summary>
        public static void InvalidateCachedTable(string name)
        {
            // The name may be either the entity set's name or its element type's table name.
            Type type = Asms2DbContext.EntitySets
                .Where(x => x.Name.Eq(name) || x.PropertyType.GetGenericArguments()[0].GetTableName().Eq(name))
                .Select(x => x.PropertyType.GetGenericArguments()[0])
                .FirstOrDefault();
            if (type != null)
            {
                CacheFactory.Invalidate(type);
                return;
            }
            // Any other name is taken as a property set's, whose table and property metadata are
            // both cached.
            CacheFactory.Invalidate<PropertySetTable>();
            CacheFactory.Invalidate<Property>();
        }

        /// <summary>Saves the table's changed rows into the database table of its name, with every column but Id.</summary>
        public static Task<bool> TrySaveAsync(DataTable table)
        {
            // Id is never written: it is the key of the UPDATE and is given by the INSERT.
            return TrySaveAsync(table, table.TableName, table.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Where(x => !x.Eq("Id")));
        }

        /// <summary>Saves the table's changed rows into the property set's table, with the rows' Name and the columns of the set's properties.</summary>
        public static Task<bool> TrySaveAsync(DataTable table, PropertySet propertySet)
        {
            // Name comes first, and only columns the table has are written.
            return TrySaveAsync(table, propertySet.Name, propertySet.Properties.Select(x => x.DBColumnName).Prepend("Name")
                .Where(x => table.Columns.Contains(x) && !x.Eq("Id")));
        }

        /// <summary>
        /// Inserts, updates and deletes each changed row on its own: a saved row is accepted (a new one with its new Id),
        /// a row that fails keeps its changes and gets the error. The table keeps what was saved (GetSummary); false when a row failed.
        /// </summary>
        private static async Task<bool> TrySaveAsync(DataTable table, string tableName, IEnumerable<string> columnNames)
        {
            string target = DynamicDbContext.QuoteName(tableName);
            List<string> columns = columnNames.ToList();
            // Unchanged rows are skipped.
            List<DataRow> rows = table.Rows.Cast<DataRow>().Where(x => x.IsNew() || x.RowState == DataRowState.Modified || x.IsDeleted()).ToList();
            // Commands are built on the caller's thread, so the rows are read there; only the
            // database work runs on the pool thread.
            var commands = rows.Select(row => ToCommand(row, target, columns)).ToList();
            // Each command runs on its own, one after another. A failure does not stop the rest,
            // and rows already saved stay saved.
            var results = await Task.Run(() => commands.Select(command => RunSafely(command.Text, command.Values)).ToList());
            // Counts of rows saved: [0] inserted, [1] updated, [2] deleted.
            int[] saved = new int[3];
            for (int i = 0; i < rows.Count; i++)
            {
                DataRow row = rows[i];
                if (results[i].Error != null)
                {
                    // A failing row keeps its state, so the next save tries it again.
                    row.RowError = results[i].Error.Message;
                    continue;
                }
                saved[row.IsNew() ? 0 : row.IsDeleted() ? 2 : 1]++;
                if (row.IsNew())
                {
                    // The new Id is set before AcceptChanges, so it becomes part of the accepted
                    // values.
                    row["Id"] = Convert.ToInt32(results[i].Result);
                }
                row.ClearErrors();
                // An accepted deleted row leaves the table; any other row becomes unchanged, so
                // the next save skips it.
                row.AcceptChanges();
            }
            // Replaces the counts of any earlier save.
            table.ExtendedProperties[DataUtils.SavedRowsKey] = saved;
            return results.All(x => x.Error == null);
        }

        private static (string Text, object[] Values) ToCommand(DataRow row, string target, List<string> columns)
        {
            if (row.IsDeleted())
            {
                return ($"DELETE FROM {target} WHERE [Id] = @p0", new object[] { row.GetId() });
            }
            // A new row is inserted even when its Id column already holds a value.
            return WriteCommand(target, columns, columns.Select(x => row[x]).ToArray(), row.IsNew() ? 0 : row.GetId());
        }

        /// <summary>The INSERT of a new row (id 0), which gives its new Id, or the UPDATE of the row of that id, of the columns' values.</summary>
        private static (string Text, object[] Values) WriteCommand(string target, IList<string> columns, object[] values, int id)
        {
            if (id == 0)
            {
                // With no columns the row takes its defaults. For example, columns Name and Size
                // give INSERT INTO [T] ([Name], [Size]) OUTPUT INSERTED.[Id] VALUES (@p0, @p1).
                return (columns.Count == 0 ? $"INSERT INTO {target} OUTPUT INSERTED.[Id] DEFAULT VALUES"
                    : $"INSERT INTO {target} ({string.Join(", ", columns.Select(x => DynamicDbContext.QuoteName(x)))}) OUTPUT INSERTED.[Id] " +
                    $"VALUES ({string.Join(", ", columns.Select((x, i) => "@p" + i))})", values);
            }
            // The id comes last: with two columns it is @p2, in WHERE [Id] = @p2.
            return ($"UPDATE {target} SET {string.Join(", ", columns.Select((x, i) => $"{DynamicDbContext.QuoteName(x)} = @p{i}"))} " +
                $"WHERE [Id] = @p{columns.Count}", values.Append(id).ToArray());
        }

        /// <summary>
        /// The error is logged and returned instead of thrown, so one failing row does not stop the
        /// others.
        /// </summary>
        private static (object Result, Exception Error) RunSafely(string command, object[] values)
        {
            try
            {
                return (RunCommand(command, values), null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return (null, ex);
            }
        }

        private static ExtendedDataTable ToExtendedTable(DataTable rows, string tableName)
        {
            var table = new ExtendedDataTable { TableName = tableName };
            foreach (DataColumn column in rows.Columns)
            {
                // The columns become ExtendedDataColumns of the same names and types.
                table.Columns.Add(new ExtendedDataColumn(column.ColumnName, column.DataType));
            }
            foreach (DataRow row in rows.Rows)
            {
                table.Rows.Add(row.ItemArray);
            }
            // Loaded rows become unchanged, so TrySaveAsync sees only later edits.
            table.AcceptChanges();
            return table;
        }
    }
}
