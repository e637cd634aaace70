using System;
using System.Collections;
using System.Data;
using System.Linq;
using ASMS2.ClientSVC;
using DevExpress.Data.Filtering;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace Sydevan.UI
{
    /// <summary>The rows of a query, read when first asked for.</summary>
    public class QueryDataSource
    {
        private readonly Func<IEnumerable> mLoad;
        private IEnumerable mRows;

        private QueryDataSource(Func<IEnumerable> load)
        {
            mLoad = load;
        }

        public IEnumerable Rows => mRows ?? (mRows = mLoad());

        /// <summary>The cached rows of the entity stored in the table that meet the criteria filter (all when empty).</summary>
        public static QueryDataSource Get(string tableName, string filter)
        {
            return new QueryDataSource(() =>
            {
                Type type = typeof(BusinessEntity).Assembly.GetTypes()
                    .First(x => typeof(BusinessEntity).IsAssignableFrom(x) && !x.IsAbstract && x.GetTableName().Equals(tableName, StringComparison.OrdinalIgnoreCase));
                var rows = CacheFactory.GetCache(type).EnsureAll().Cast<BusinessEntity>();
                if (string.IsNullOrWhiteSpace(filter))
                {
                    return rows.ToList();
                }
                CriteriaOperator criteria = CriteriaOperator.Parse(filter);
                return rows.Where(x => true.Equals(criteria.Evaluate(name => x.GetValue<object>(name)))).ToList();
            });
        }

        /// <summary>The rows of a table that meet the T-SQL condition (all when empty) and then the filter (DataTable syntax, e.g. "Favourite = True").</summary>
        public static QueryDataSource Get(string table, string where, string filter)
        {
            return new QueryDataSource(() => new DataView(
                ClientServiceManager.RunQuery($"SELECT * FROM {DynamicDbContext.QuoteName(table)}" + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where), null),
                filter, null, DataViewRowState.CurrentRows));
        }
    }
}
