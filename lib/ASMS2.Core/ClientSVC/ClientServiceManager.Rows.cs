using System;
using System.Collections.Generic;
using System.Linq;
using ASMS2.BO;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        /// <summary>Saves the item's values (a new item when their Id is 0); the item row gets the Id.</summary>
        public static void UpdateItem(BindingRow row, BindingRow values)
        {
            row["Id"] = SaveRow("Item", values);
        }

        /// <summary>Deletes the row of that id from the root table and from the tables of the sets that extend it; gives the count of root rows deleted.</summary>
        public static int DeleteRow(string table, int id)
        {
            PropertySetTable root = CacheFactory.Get<PropertySetTable>().First(x => x.Name.Eq(table) && !x.ParentId.HasValue);
            IEnumerable<string> deletes = SetsBelow(PropertySets.GetTree(root.Id)).Where(x => x.Id != root.Id)
                .Select(x => $"DELETE FROM {DynamicDbContext.QuoteName(x.Name)} WHERE [Id] = @p0; ");
            string batch = "SET XACT_ABORT ON; BEGIN TRANSACTION; " + string.Concat(deletes)
                + $"DELETE FROM {DynamicDbContext.QuoteName(root.Name)} WHERE [Id] = @p0; SELECT @@ROWCOUNT; COMMIT TRANSACTION;";
            return Convert.ToInt32(RunCommand(batch, new object[] { id }));
        }

        /// <summary>
        /// Writes a row of a property-set type (its TypeId) in one transaction: the columns of each set of the type, up to the
        /// root set (whose table is rootTable), into that set's table; a row with Id 0 is first inserted into the root table.
        /// Sets the row's Id and gives it.
        /// </summary>
        internal static int SaveRow(string rootTable, BindingRow row)
        {
            var values = new List<object> { row.GetIntOrZero("Id") };
            var sql = new List<string> { "SET XACT_ABORT ON; BEGIN TRANSACTION; DECLARE @Id INT = @p0;" };
            var sets = new List<PropertySet>();
            for (PropertySet set = PropertySets.Get(row.GetIntOrZero("TypeId")); set != null; set = set.ParentPropertySet)
            {
                sets.Insert(0, set);
            }
            foreach (PropertySet set in sets)
            {
                List<string> columns = set.Properties.Select(x => x.DBColumnName).Where(x => row.ContainsKey(x) && !x.Eq("Id")).ToList();
                string table = DynamicDbContext.QuoteName(set.Name);
                bool isRoot = set.Name.Eq(rootTable);
                if (columns.Count == 0 && !isRoot)
                {
                    continue;
                }
                List<string> parameters = columns.Select(x => "@p" + (values.Count + columns.IndexOf(x))).ToList();
                values.AddRange(columns.Select(x => row[x] ?? DBNull.Value));
                string names = string.Join(", ", columns.Select(x => DynamicDbContext.QuoteName(x)));
                string update = columns.Count == 0 ? "" : $"UPDATE {table} SET {string.Join(", ", columns.Select((x, i) => $"{DynamicDbContext.QuoteName(x)} = {parameters[i]}"))} WHERE [Id] = @Id";
                sql.Add(isRoot
                    ? $"IF @Id = 0 BEGIN INSERT INTO {table} {(columns.Count == 0 ? "DEFAULT VALUES" : $"({names}) VALUES ({string.Join(", ", parameters)})")}; SET @Id = SCOPE_IDENTITY(); END"
                        + (update.Length > 0 ? $" ELSE {update};" : ";")
                    : $"IF EXISTS (SELECT 1 FROM {table} WHERE [Id] = @Id) {update} ELSE INSERT INTO {table} ([Id], {names}) VALUES (@Id, {string.Join(", ", parameters)});");
            }
            sql.Add("COMMIT TRANSACTION; SELECT @Id;");
            int id = Convert.ToInt32(RunCommand(string.Join(" ", sql), values.ToArray()));
            row["Id"] = id;
            return id;
        }

        private static IEnumerable<PropertySet> SetsBelow(TreeNode<PropertySet> node)
        {
            return new[] { node.Data }.Concat(node.Children.SelectMany(SetsBelow));
        }
    }
}
