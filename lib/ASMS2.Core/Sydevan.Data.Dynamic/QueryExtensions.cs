using System.Collections.Generic;
using System.Linq;

namespace Sydevan.Data.Dynamic
{
    /// <summary>
    /// Queries over the dynamic data: every column of a set's rows, filtered by a criteria string, read into memory.
    /// </summary>
    public static class QueryExtensions
    {
        public static IQueryable SelectAll(this IQueryable source)
        {
            return source;
        }

        public static IQueryable Where(this IQueryable source, string criteria)
        {
            return CriteriaFilter.Apply(source, criteria);
        }

        public static List<object> ToLocalList(this IQueryable source)
        {
            return source.Cast<object>().ToList();
        }
    }
}
