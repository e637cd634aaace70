using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using ASMS2.BO;
using Sydevan.Asms2;
using Sydevan.Data.Dynamic;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        /// <summary>Runs a query on the database, with the value as its @Value parameter when not null, and gives its rows.</summary>
        internal static Func<string, object, DataTable> RunQuery { get; set; } = QueryDatabase;

        /// <summary>The rows of a table, each a dictionary of its values (null for a database null).</summary>
        public static ObservableCollection<Dictionary<string, object>> GetDataList(string tableName)
        {
            DataTable table = RunQuery($"SELECT * FROM {DynamicDbContext.QuoteName(tableName)}", null);
            return new ObservableCollection<Dictionary<string, object>>(table.Rows.Cast<DataRow>().Select(ToDictionary));
        }

        /// <summary>The rows of a table or view, or of a SELECT query; at most maxRows when above 0.</summary>
        public static BindingList GetData(string source, int maxRows)
        {
            // A source starting with SELECT runs as given, so maxRows is then applied only by the
            // Take below. For a table or view, TOP limits the rows in the query itself.
            string query = source.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)
                ? source
                : $"SELECT {(maxRows > 0 ? $"TOP ({maxRows}) " : "")}* FROM {DynamicDbContext.QuoteName(source)}";
            var list = new BindingList();
            foreach (DataRow row in RunQuery(query, null).Rows.Cast<DataRow>().Take(maxRows > 0 ? maxRows : int.MaxValue))
            {
                list.Add(new BindingRow(ToDictionary(row)));
            }
            return list;
        }

        /// <summary>
        /// Whether a value passes a query rule: the rule's query, given the value as @Value, returns a row
        /// whose first value is neither null, false nor 0 (e.g. SELECT COUNT(*) FROM Location WHERE Name = @Value).
        /// </summary>
        public static bool ExecuteValidationRule(string rule, string value)
        {
            DataTable table = RunQuery(rule, value);
            // A query with no rows gives null, so the value fails.
            object first = table.Rows.Count == 0 ? null : table.Rows[0][0];
            // A boolean is taken as it is. Otherwise null and database null fail, and so does any
            // value whose invariant text is "0". For example, a COUNT of 3 passes and a COUNT of 0
            // fails.
            return first is bool passed ? passed : first != null && !(first is DBNull) && first.ToStringInvariant() != "0";
        }

        private static Dictionary<string, object> ToDictionary(DataRow row)
        {
            // A database null becomes null, so callers test only for null.
            return row.Table.Columns.Cast<DataColumn>().ToDictionary(x => x.ColumnName, x => row.IsNull(x) ? null : row[x]);
        }

        private static DataTable QueryDatabase(string query, object value)
        {
            DbConnection connection = Asms2DbContext.GetThreadContext().Database.Connection;
            return connection.WhileOpen(() =>
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    // With a null value no parameter is added, so the query must not use @Value
                    // then.
                    if (value != null)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@Value";
                        parameter.Value = value;
                        command.Parameters.Add(parameter);
                    }
                    return command.ReadTable();
                }
            });
        }
    }
}
