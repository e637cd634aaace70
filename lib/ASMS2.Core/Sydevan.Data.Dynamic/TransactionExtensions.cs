using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;

namespace Sydevan.Data.Dynamic
{
    public static class TransactionExtensions
    {
        /// <summary>
        /// Recreates, in one transaction, the view View_[table] over each table of the model, so that
        /// each view shows its table's current columns.
        /// </summary>
        public static void RegenerateViews(this DynamicDbContext context)
        {
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                foreach (EntitySet table in context.GetDatabaseTables())
                {
                    context.Database.ExecuteSqlCommand(
                        $"CREATE OR ALTER VIEW {DynamicDbContext.QuoteName(table.Schema, "View_" + table.Table)} " +
                        $"AS SELECT * FROM {DynamicDbContext.QuoteName(table.Schema, table.Table)}");
                }
                transaction.Commit();
            }
        }
    }
}
