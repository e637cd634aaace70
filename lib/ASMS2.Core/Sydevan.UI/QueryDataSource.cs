using System;
using System.Collections;
using System.Data;
using ASMS2.ClientSVC;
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

        /// <summary>The rows of a table that meet the T-SQL condition (all when empty) and then the filter (DataTable syntax, e.g. "Favourite = True").</summary>
        public static QueryDataSource Get(string table, string where, string filter)
        {
            return new QueryDataSource(() => new DataView(
                ClientServiceManager.RunQuery($"SELECT * FROM {DynamicDbContext.QuoteName(table)}" + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where), null),
                filter, null, DataViewRowState.CurrentRows));
        }
    }
}
