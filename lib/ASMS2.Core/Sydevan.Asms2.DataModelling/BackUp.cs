/*
 * Writes a full backup of the connected database to a .bak file named after the database and the
 * local time, then logs where it went.
 */
using System;
using System.Data.Entity;
using System.IO;
using ASMS2.Common;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2.DataModelling
{
    public static class BackUp
    {
        /// <summary>Backs the database up to a new file in the folder (a folder of the database server).</summary>
        public static void BackUpDatabase(string folder)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                string database = context.Database.Connection.Database;
                string file = Path.Combine(folder, $"{database}_{DateTime.Now:yyyyMMdd_HHmmss}.bak");
                // Zero lifts the command timeout, as a large backup may run long.
                context.Database.CommandTimeout = 0;
                // BACKUP cannot run inside a transaction, hence DoNotEnsureTransaction; the file
                // path is passed as parameter @p0.
                context.Database.ExecuteSqlCommand(
                    TransactionalBehavior.DoNotEnsureTransaction,
                    $"BACKUP DATABASE {DynamicDbContext.QuoteName(database)} TO DISK = @p0 WITH INIT",
                    file);
                Logger.Info($"Database {database} backed up to {file}");
            }
        }
    }
}
