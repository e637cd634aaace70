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
        /// <summary>The rows of a table, each as its column values by name.</summary>
        public static ObservableCollection<Dictionary<string, object>> GetDataList(string tableName)
        {
            return new ObservableCollection<Dictionary<string, object>>(
                Query("SELECT * FROM " + DynamicDbContext.QuoteName(tableName), null).Select(x => x.ToDictionary()));
        }

        /// <summary>The rows a query returns, the first maxRows of them when it is above 0.</summary>
        public static BindingList GetData(string query, int maxRows)
        {
            var list = new BindingList();
            foreach (BindingRow row in Query(query, null).Take(maxRows > 0 ? maxRows : int.MaxValue))
            {
                list.Add(row);
            }
            return list;
        }

        /// <summary>Whether the rule, a query given the value as @Value, returns a row.</summary>
        public static bool ExecuteValidationRule(string rule, string value)
        {
            return Query(rule, value).Any();
        }

        private static List<BindingRow> Query(string sql, string value)
        {
            DbConnection connection = Asms2DbContext.GetThreadContext().Database.Connection;
            bool wasOpen = connection.State == ConnectionState.Open;
            if (!wasOpen)
            {
                connection.Open();
            }
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    if (value != null)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@Value";
                        parameter.Value = value;
                        command.Parameters.Add(parameter);
                    }
                    var table = new DataTable();
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        table.Load(reader);
                    }
                    return table.Rows.Cast<DataRow>()
                        .Select(row => new BindingRow(table.Columns.Cast<DataColumn>()
                            .ToDictionary(x => x.ColumnName, x => row.IsNull(x) ? null : row[x])))
                        .ToList();
                }
            }
            finally
            {
                if (!wasOpen)
                {
                    connection.Close();
                }
            }
        }
    }
}
