using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace Sydevan.UI
{
    /// <summary>The cached rows of the entity stored in a table that meet a criteria filter, for a query editor to list.</summary>
    public class QueryDataSource
    {
        public string TableName { get; private set; }

        public string Filter { get; private set; }

        public static QueryDataSource Get(string tableName, string filter)
        {
            return new QueryDataSource { TableName = tableName, Filter = filter };
        }

        public List<BusinessEntity> GetRows()
        {
            Type type = typeof(BusinessEntity).Assembly.GetTypes()
                .First(x => typeof(BusinessEntity).IsAssignableFrom(x) && !x.IsAbstract && x.GetTableName().Equals(TableName, StringComparison.OrdinalIgnoreCase));
            IEnumerable<BusinessEntity> rows = CacheFactory.GetCache(type).EnsureAll().Cast<BusinessEntity>();
            if (string.IsNullOrWhiteSpace(Filter))
            {
                return rows.ToList();
            }
            CriteriaOperator criteria = CriteriaOperator.Parse(Filter);
            return rows.Where(x => true.Equals(criteria.Evaluate(name => x.GetValue<object>(name)))).ToList();
        }
    }
}
