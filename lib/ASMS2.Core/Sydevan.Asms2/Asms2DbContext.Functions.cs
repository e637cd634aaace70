/*
 * Adds the lookup item and synchronisation sets, and a helper that runs one scalar T-SQL query on
 * the connection of the thread's context.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using Sydevan.Asms2.Sync;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<LookupTableItem> LookupTableItems { get; set; }
        public DbSet<SyncProfile> SyncProfiles { get; set; }
        public DbSet<SyncAlias> SyncAliases { get; set; }

        /// <summary>Runs T-SQL whose parameters are @p0, @p1, … on the current thread's context; gives the first column of the first row.</summary>
        public static object ExecuteScalar(string sql, params object[] parameters)
        {
            // The thread's context is used so that the query shares its connection and any
            // transaction it has open.
            Database database = GetThreadContext().Database;
            return database.Connection.WhileOpen(() =>
            {
                using (DbCommand command = database.Connection.CreateCommand())
                {
                    command.CommandText = sql;
                    // This enlists the command in the context's open transaction. On SQL Server, a
                    // command run on a connection with a pending local transaction fails unless it
                    // carries that transaction.
                    command.Transaction = database.CurrentTransaction?.UnderlyingTransaction;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        DbParameter parameter = command.CreateParameter();
                        // Names follow position: with ExecuteScalar("SELECT Name FROM X WHERE Id =
                        // @p0", 5), the value 5 binds to @p0.
                        parameter.ParameterName = "@p" + i;
                        // A null Value would count as a parameter not supplied, so null is sent as
                        // DBNull.
                        parameter.Value = parameters[i] ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    object value = command.ExecuteScalar();
                    // Both no row (null) and a NULL cell (DBNull) come back as null.
                    return value is DBNull ? null : value;
                }
            });
        }
    }
}
