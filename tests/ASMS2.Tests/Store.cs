/*
 * Keeps tables in memory as lists of column-name dictionaries and registers itself with Entity
 * Framework's DbInterception, so that while it lives the data contexts' commands are answered from
 * those lists instead of reaching a server. Connections report themselves open without opening.
 * Transactions are a JobTransaction that does nothing. Readers come from a DataTable built for
 * each SELECT or INSERT, and UPDATE, DELETE and sp_rename change the lists in place. The SQL is
 * read with regular expressions written for the text EF generates, such as [dbo] table names,
 * Extent1 and Extent2 aliases and numbered parameters. Dispose unregisters the store and restores
 * the reports' connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace ASMS2.Tests
{
    /// <summary>
    /// Tables in memory that answer the contexts' commands while it lives: a SELECT gives the rows of its table
    /// whose columns equal the values the WHERE compares them with; INSERT, UPDATE and DELETE change the rows.
    /// </summary>
    internal sealed class Store : DbCommandInterceptor, IDbConnectionInterceptor, IDbTransactionInterceptor, IDisposable
    {
        /// <summary>
        /// Maps a table name to its rows; each row maps a column name to its value, with null for
        /// SQL NULL. Table and column names are matched case-sensitively, because the dictionaries
        /// use the default comparer.
        /// </summary>
        private readonly Dictionary<string, List<Dictionary<string, object>>> mTables = new Dictionary<string, List<Dictionary<string, object>>>();

        /// <summary>
        /// Read at construction so that Dispose can restore the value the constructor overwrites.
        /// </summary>
        private readonly string mReportsConnectionString = Sydevan.Reports.DataAccess.ASMS2.ConnectionString;

        /// <summary>
        /// Answers in place of the database to the data layer's contexts, current on each thread as from the program's start;
        /// the reports' layouts are on the program's own, as the main window sets.
        /// </summary>
        public Store()
        {
            // Runs Asms2DbContext's static constructor before the store is added, so that type is
            // initialised before interception starts.
            RuntimeHelpers.RunClassConstructor(typeof(Sydevan.Asms2.Asms2DbContext).TypeHandle);
            Sydevan.Reports.DataAccess.ASMS2.ConnectionString = Common.ConfigManager.ConnectionStringASMS2;
            // DbInterception registration applies to every context in the process, not to one
            // instance, which is why Dispose must remove it.
            DbInterception.Add(this);
        }

        public void Add(string table, object row)
        {
            // Each public property of the object becomes a column, so anonymous objects serve as
            // rows. Every row needs an int Id, because each later INSERT into the table reads all
            // Ids as int.
            Rows(table).Add(row.GetType().GetProperties().ToDictionary(x => x.Name, x => x.GetValue(row)));
        }

        public List<Dictionary<string, object>> Rows(string table)
        {
            // The first mention of a table creates and keeps an empty one, so reading an unknown
            // table gives no rows instead of failing.
            return mTables.TryGetValue(table, out var rows) ? rows : mTables[table] = new List<Dictionary<string, object>>();
        }

        public void Dispose()
        {
            DbInterception.Remove(this);
            Sydevan.Reports.DataAccess.ASMS2.ConnectionString = mReportsConnectionString;
        }

        /// <summary>
        /// Answers every reader command. For EF this includes INSERTs that return the generated
        /// key: an INSERT adds a row and returns its new Id as a one-column result, and any other
        /// text is taken as a SELECT.
        /// </summary>
        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            string sql = command.CommandText;
            var table = new DataTable();
            // Group 1 is the table, group 2 the bracketed column list, and group 3 the VALUES list
            // of parameter names or NULL.
            Match insert = Regex.Match(sql, @"^INSERT \[dbo\]\.\[(\w+)\]\(([^)]*)\)\s*VALUES \(([^)]*)\)");
            if (insert.Success)
            {
                List<Dictionary<string, object>> rows = Rows(insert.Groups[1].Value);
                // The new Id is one more than the largest present. For an empty table
                // DefaultIfEmpty yields 0, so the Id is 1; with Ids 11 and 12 present, the next is
                // 13. An Id named in the column list overwrites it in the loop below.
                var row = new Dictionary<string, object> { ["Id"] = rows.Select(x => (int)x["Id"]).DefaultIfEmpty().Max() + 1 };
                string[] columns = Regex.Matches(insert.Groups[2].Value, @"\[(\w+)\]").Select(x => x.Groups[1].Value).ToArray();
                // Values are split on ', ' and paired with the columns by position, so each entry
                // must be either a parameter name or the literal NULL.
                string[] values = insert.Groups[3].Value.Split(", ");
                for (int i = 0; i < columns.Length; i++)
                {
                    row[columns[i]] = values[i] == "NULL" ? null : Value(command, values[i]);
                }
                rows.Add(row);
                table.Columns.Add("Id", typeof(int));
                table.Rows.Add(row["Id"]);
            }
            else
            {
                // Only the select list before FROM is searched. Each '[ExtentN].[Column] AS
                // [Alias]' gives the alias as the result column and the column as its source.
                var columns = Regex.Matches(sql.Substring(0, sql.IndexOf("FROM", StringComparison.Ordinal)), @"\[\w+\]\.\[(\w+)\] AS \[(\w+)\]")
                    .Select(x => (Name: x.Groups[2].Value, Source: x.Groups[1].Value)).ToList();
                columns.ForEach(x => table.Columns.Add(x.Name, typeof(object)));
                // An optional join to a second table aliased Extent2. Group 2 is the column on the
                // other side of the ON, and group 3 is the Extent2 column it must equal.
                Match join = Regex.Match(sql, @"JOIN \[dbo\]\.\[(\w+)\] AS \[Extent2\] ON \[\w+\]\.\[(\w+)\] = \[Extent2\]\.\[(\w+)\]");
                foreach (var row in Rows(Regex.Match(sql, @"FROM \[dbo\]\.\[(\w+)\] AS \[Extent1\]").Groups[1].Value).Where(x => Meets(command, x)))
                {
                    // Acts as a left join: each matching joined row yields one result row, and
                    // DefaultIfEmpty gives one null when none match, so the main row still
                    // appears. Without a join, the single null keeps one result row per main row.
                    var joined = join.Success
                        ? Rows(join.Groups[1].Value).Where(x => Equals(x[join.Groups[3].Value], row[join.Groups[2].Value])).DefaultIfEmpty()
                        : new Dictionary<string, object>[] { null };
                    foreach (var other in joined)
                    {
                        table.Rows.Add(columns.Select(x => Column(sql, x.Source, row, other)).ToArray());
                    }
                }
            }
            // Setting Result makes EF read this table instead of executing the command on a
            // connection.
            interceptionContext.Result = table.CreateDataReader();
        }

        /// <summary>
        /// Handles sp_rename first; any other non-query is taken as an UPDATE or DELETE of exactly
        /// one row found by its WHERE keys.
        /// </summary>
        public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            string sql = command.CommandText;
            if (sql.StartsWith("EXEC sp_rename", StringComparison.Ordinal))
            {
                // @p0 holds the old name as bracketed parts: one part for a table, or a table and
                // a column for a column, e.g. '[Report].[Name]' gives Report and Name. @p1 holds
                // the new name.
                Rename(Regex.Matches((string)Value(command, "@p0"), @"\[([^\]]+)\]").Select(x => x.Groups[1].Value).ToArray(), (string)Value(command, "@p1"));
                interceptionContext.Result = -1;
                return;
            }
            List<Dictionary<string, object>> rows = Rows(Regex.Match(sql, @"^(UPDATE|DELETE) \[dbo\]\.\[(\w+)\]").Groups[2].Value);
            // Each '[Column] = @n' after WHERE is a key; the same pattern before WHERE is a SET
            // assignment.
            var keys = Regex.Matches(sql.Substring(sql.IndexOf("WHERE", StringComparison.Ordinal)), @"\[(\w+)\] = (@\d+)")
                .Select(x => (Column: x.Groups[1].Value, Value: Value(command, x.Groups[2].Value))).ToList();
            // Single throws unless exactly one row matches, so a command on a missing or
            // duplicated key fails the test instead of changing nothing. Equals is called on the
            // stored boxed value, so a stored null throws, and the types must agree: a boxed int 5
            // does not equal a long 5.
            Dictionary<string, object> row = rows.Single(x => keys.All(k => x[k.Column].Equals(k.Value)));
            // The text of a DELETE has no SET part, so the loop below finds nothing before WHERE
            // for it.
            if (sql.StartsWith("DELETE", StringComparison.Ordinal))
            {
                rows.Remove(row);
            }
            foreach (Match set in Regex.Matches(sql.Substring(0, sql.IndexOf("WHERE", StringComparison.Ordinal)), @"\[(\w+)\] = (@\d+)"))
            {
                row[set.Groups[1].Value] = Value(command, set.Groups[2].Value);
            }
            // Reports one row affected; EF compares this with the count it expects for an update
            // or delete.
            interceptionContext.Result = 1;
        }

        public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            // Every scalar command answers 1 without its text being read.
            interceptionContext.Result = 1;
        }

        public void Opening(DbConnection connection, DbConnectionInterceptionContext interceptionContext)
        {
            // The open is suppressed, so no server is contacted; StateGetting still reports the
            // connection open.
            interceptionContext.SuppressExecution();
        }

        public void StateGetting(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> interceptionContext)
        {
            interceptionContext.Result = ConnectionState.Open;
        }

        public void ServerVersionGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }

        public void EnlistingTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }

        public void BeganTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
        /// <summary>
        /// BeginTransaction returns a JobTransaction over the same connection, so EF and jobs get a
        /// transaction object without a server.
        /// </summary>
        public void BeginningTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) => interceptionContext.Result = new JobTransaction(connection);
        public void Closed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void Closing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void ConnectionStringGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringSet(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringSetting(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
        public void ConnectionTimeoutGetting(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
        public void ConnectionTimeoutGot(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
        public void DatabaseGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DatabaseGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DataSourceGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DataSourceGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void Disposed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void Disposing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void EnlistedTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }
        public void Opened(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void ServerVersionGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void StateGot(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> interceptionContext) { }

        /// <summary>A transaction begun on the store is on no connection that commands see: they run on the store as they come.</summary>
        public void ConnectionGetting(DbTransaction transaction, DbTransactionInterceptionContext<DbConnection> interceptionContext) => interceptionContext.Result = null;

        public void ConnectionGot(DbTransaction transaction, DbTransactionInterceptionContext<DbConnection> interceptionContext) { }
        public void IsolationLevelGetting(DbTransaction transaction, DbTransactionInterceptionContext<System.Data.IsolationLevel> interceptionContext) { }
        public void IsolationLevelGot(DbTransaction transaction, DbTransactionInterceptionContext<System.Data.IsolationLevel> interceptionContext) { }
        public void Committing(DbTransaction transaction, DbTransactionInterceptionContext interceptionContext) { }
        public void Committed(DbTransaction transaction, DbTransactionInterceptionContext interceptionContext) { }
        public void Disposing(DbTransaction transaction, DbTransactionInterceptionContext interceptionContext) { }
        public void Disposed(DbTransaction transaction, DbTransactionInterceptionContext interceptionContext) { }
        public void RollingBack(DbTransaction transaction, DbTransactionInterceptionContext interceptionContext) { }
        public void RolledBack(DbTransaction transaction, DbTransactionInterceptionContext interceptionContext) { }

        /// <summary>What sp_rename does: renames the table of that name, or the column of that table and name.</summary>
        private void Rename(string[] from, string to)
        {
            // With one name part, the table's row list moves to the new key. Because Rows creates
            // a missing table, renaming an unknown table leaves an empty one under the new name.
            // With two parts, each row of the table moves its value from the old column key to the
            // new one.
            if (from.Length == 1)
            {
                mTables[to] = Rows(from[0]);
                mTables.Remove(from[0]);
                return;
            }
            foreach (Dictionary<string, object> row in Rows(from[0]))
            {
                row[to] = row[from[1]];
                row.Remove(from[1]);
            }
        }

        /// <summary>A transaction begun on the store, by EF or by a job: the store has changed as each command came, so there is nothing to commit or roll back.</summary>
        private sealed class JobTransaction : DbTransaction
        {
            private readonly DbConnection mConnection;

            public JobTransaction(DbConnection connection)
            {
                mConnection = connection;
            }

            public override System.Data.IsolationLevel IsolationLevel => System.Data.IsolationLevel.ReadCommitted;

            protected override DbConnection DbConnection => mConnection;

            /// <summary>
            /// Commit and Rollback both do nothing, so changes made before a rollback stay in the
            /// tables.
            /// </summary>
            public override void Commit() { }

            public override void Rollback() { }
        }

        /// <summary>A selected value: a column of the first table or, where the SQL takes it from there, of the joined row; C1 tells whether there is one.</summary>
        private static object Column(string sql, string name, Dictionary<string, object> row, Dictionary<string, object> other)
        {
            // C1 is 1 when a joined row exists or the SQL has no join, and DBNull otherwise, so a
            // missing joined entity reads as absent.
            if (name == "C1")
            {
                return other != null || !sql.Contains("JOIN") ? 1 : (object)DBNull.Value;
            }
            // The alias is looked up in the full SQL to learn which extent it came from. Extent2
            // reads the joined row, any other extent reads the main row, and an alias with no
            // match falls back to a column of the same name.
            Match source = Regex.Match(sql, @"\[(Extent\d)\]\.\[(\w+)\] AS \[" + name + @"\]");
            Dictionary<string, object> from = source.Groups[1].Value == "Extent2" ? other : row;
            string column = source.Success ? source.Groups[2].Value : name;
            // A missing joined row, a missing column and a null value all come back as DBNull, as
            // a data reader gives them.
            return from != null && from.TryGetValue(column, out object value) && value != null ? value : DBNull.Value;
        }

        private static object Value(DbCommand command, string name)
        {
            // Tries the name as written and then without its '@', so both ways of naming a
            // parameter in the collection are found. DBNull is returned as null.
            object value = command.Parameters[command.Parameters.Contains(name) ? name : name.TrimStart('@')].Value;
            return value == DBNull.Value ? null : value;
        }

        /// <summary>Whether the row's columns equal what the command's WHERE compares them with.</summary>
        private static bool Meets(DbCommand command, Dictionary<string, object> row)
        {
            // A command without WHERE matches every row.
            int where = command.CommandText.IndexOf("WHERE", StringComparison.Ordinal);
            if (where < 0)
            {
                return true;
            }
            string condition = command.CommandText.Substring(where);
            // Collects both orders of comparison, '[Extent1].[Col] = @p' and '@p =
            // [Extent1].[Col]'. In the second order the left side may also be a number literal, as
            // in '3 = [Extent1].[Id]'.
            var tests = Regex.Matches(condition, @"\[Extent1\]\.\[(\w+)\] = (@\w+)").Select(x => (Column: x.Groups[1].Value, Value: x.Groups[2].Value))
                .Concat(Regex.Matches(condition, @"(@\w+|\d+) = \[Extent1\]\.\[(\w+)\]").Select(x => (Column: x.Groups[2].Value, Value: x.Groups[1].Value)));
            // Both sides are compared as strings, so an int 9 in a row meets a parameter of 9 of
            // another numeric type, and a missing column or a null reads as empty text. Only
            // equality with an Extent1 column is tested; other conditions are not checked.
            return tests.All(x => Equals(Convert.ToString(row.TryGetValue(x.Column, out object value) ? value : null),
                x.Value.StartsWith("@", StringComparison.Ordinal) ? Convert.ToString(Value(command, x.Value)) : x.Value));
        }
    }
}
