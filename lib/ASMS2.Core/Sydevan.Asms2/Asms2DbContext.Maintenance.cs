using System;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using Sydevan.Asms2.Audit;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<AuditItem> AuditItems { get; set; }

        /// <summary>Regenerates the database views of a context; run when the database model is validated.</summary>
        public static Action<DynamicDbContext> RegenerateViews { get; set; }

        /// <summary>Deletes the audit rows older than the given number of days; gives the number of rows deleted.</summary>
        public static int CleanupDatabase(int days)
        {
            using (Asms2DbContext context = CreateContext())
            {
                context.Database.CommandTimeout = 0;
                return context.GetDatabaseTables()
                    .Where(t => t.Table.Equals(AuditItem.DbTable, StringComparison.OrdinalIgnoreCase))
                    .Sum(t => context.Database.ExecuteSqlCommand(
                        $"DELETE FROM {QuoteName(t.Schema, t.Table)} WHERE {QuoteName(nameof(AuditItem.EventTime))} < DATEADD(day, -@p0, GETDATE())",
                        days));
            }
        }

        /// <summary>Rebuilds every index of the model's tables.</summary>
        public static void ReindexDatabase()
        {
            using (Asms2DbContext context = CreateContext())
            {
                context.Database.CommandTimeout = 0;
                foreach (EntitySet table in context.GetDatabaseTables())
                {
                    context.Database.ExecuteSqlCommand(
                        TransactionalBehavior.DoNotEnsureTransaction,
                        $"ALTER INDEX ALL ON {QuoteName(table.Schema, table.Table)} REBUILD");
                }
            }
        }
    }
}
