using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using Sydevan.Asms2;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;

namespace Sydevan.Data.Cache
{
    /// <summary>
    /// The rows of each entity type, read through the current thread's context and kept until
    /// a context saves a row of that type. The rows are detached: Save() attaches them to the saving thread's context.
    /// </summary>
    public static class CacheFactory
    {
        private static readonly ConcurrentDictionary<Type, CachedQuery> mQueries = new ConcurrentDictionary<Type, CachedQuery>();
        private static readonly ConcurrentDictionary<string, CachedQuery> mSetQueries = new ConcurrentDictionary<string, CachedQuery>(StringComparer.OrdinalIgnoreCase);

        public static IReadOnlyList<T> Get<T>() where T : BusinessEntity
        {
            // Each call returns a new list, so callers cannot change the cached rows.
            return GetCache<T>().EnsureAll().Cast<T>().ToList().AsReadOnly();
        }

        public static T Get<T>(int id) where T : BusinessEntity
        {
            // This loads all rows of the type to find one.
            return Get<T>().FirstOrDefault(x => x.Id == id);
        }

        /// <summary>The cached row of that id; null when there is no id.</summary>
        public static T Get<T>(int? id) where T : BusinessEntity
        {
            return id.HasValue ? Get<T>(id.Value) : null;
        }

        /// <summary>The cached row of that id; cached rows are plain (the contexts make no proxies), so useProxy changes nothing.</summary>
        public static T Get<T>(int id, bool useProxy) where T : BusinessEntity
        {
            return Get<T>(id);
        }

        /// <summary>Serves the rows as the type's rows, in place of the database.</summary>
        internal static void Put<T>(IEnumerable<T> rows) where T : BusinessEntity
        {
            List<T> list = rows.ToList();
            // The rows are taken into a list now, so later changes to the source sequence are not
            // seen. Null ids means all rows.
            mQueries[typeof(T)] = new CachedQuery(ids => list.Where(x => ids == null || ids.Contains(x.Id)));
        }

        /// <summary>The row of that id of the property set of that name.</summary>
        public static T Get<T>(string propertySetName, int id) where T : BusinessEntity
        {
            CachedQuery query = GetCache(propertySetName);
            query.EnsureIds(new[] { id });
            return query.CurrentItems.OfType<T>().FirstOrDefault(x => x.Id == id);
        }

        public static CachedQuery GetCache<T>() where T : BusinessEntity
        {
            return GetCache(typeof(T));
        }

        /// <summary>
        /// The cache of the rows of the property set of that name: the rows of its entity type, or for a set without one
        /// the rows of its own table.
        /// </summary>
        public static CachedQuery GetCache(string propertySetName)
        {
            // The set name is matched case-insensitively.
            PropertySetTable set = Get<PropertySetTable>().FirstOrDefault(x => string.Equals(x.Name, propertySetName, StringComparison.OrdinalIgnoreCase));
            if (set == null)
            {
                throw new ArgumentException($"There is no property set {propertySetName}", nameof(propertySetName));
            }
            Type type = set.GetEntityType();
            if (type != null)
            {
                return GetCache(type);
            }
            string table = set.GetTableName();
            // This cache is keyed by table name, which is how Invalidate(string) finds it.
            return mSetQueries.GetOrAdd(table, key => new CachedQuery(ids => LoadRows(key, ids)));
        }

        /// <summary>Reads the rows of the given ids of each property set, by the set's name, that are not cached yet.</summary>
        public static void EnsureIds(Dictionary<string, HashSet<int>> ids)
        {
            foreach (KeyValuePair<string, HashSet<int>> set in ids)
            {
                GetCache(set.Key).EnsureIds(set.Value);
            }
        }

        public static void Invalidate<T>() where T : BusinessEntity
        {
            Invalidate(typeof(T));
        }

        /// <summary>Drops the cached rows of the type and of the types related to it by inheritance.</summary>
        public static void Invalidate(Type type)
        {
            // Caches of base and derived types are dropped too, since a base type's rows can
            // include rows of the derived type.
            foreach (KeyValuePair<Type, CachedQuery> cached in mQueries.Where(k => k.Key.IsAssignableFrom(type) || type.IsAssignableFrom(k.Key)))
            {
                cached.Value.Invalidate();
            }
        }

        /// <summary>
        /// Drops the cached rows of the types of that name, of that plural name (Reports: Report) or stored in the table of that name,
        /// and those of the property set whose own table has that name.
        /// </summary>
        public static void Invalidate(string name)
        {
            if (mSetQueries.TryGetValue(name, out CachedQuery rows))
            {
                rows.Invalidate();
            }
            // "Reports" matches Report through the plural test.
            foreach (Type type in mQueries.Keys.Where(t => name.Equals(t.Name, StringComparison.OrdinalIgnoreCase)
                || name.Equals(t.Name + "s", StringComparison.OrdinalIgnoreCase)
                || name.Equals(t.GetCustomAttribute<TableAttribute>()?.Name, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                Invalidate(type);
            }
        }

        public static void Invalidate<T>(T entity) where T : BusinessEntity
        {
            Invalidate(entity.GetType());
        }

        internal static CachedQuery GetCache(Type type)
        {
            // The type is known only at runtime, so the delegate for Load<key> is built by
            // reflection. GetOrAdd may run this factory more than once under contention, but only
            // one result is kept.
            return mQueries.GetOrAdd(type, key => new CachedQuery((Func<int[], IEnumerable<BusinessEntity>>)typeof(CacheFactory)
                .GetMethod(nameof(Load), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(key)
                .CreateDelegate(typeof(Func<int[], IEnumerable<BusinessEntity>>))));
        }

        private static IEnumerable<BusinessEntity> Load<T>(int[] ids) where T : BusinessEntity
        {
            // AsNoTracking and the null DbContext below mean no cached row holds on to the reading
            // thread's context.
            IQueryable<T> rows = DynamicDbContext.GetCurrent().Set<T>().AsNoTracking();
            if (ids != null)
            {
                // Enumerable.Contains is translated to an SQL IN list.
                rows = rows.Where(x => Enumerable.Contains(ids, x.Id));
            }
            List<BusinessEntity> list = rows.ToList<BusinessEntity>();
            list.ForEach(x => x.DbContext = null);
            return list;
        }

        private static IEnumerable<BusinessEntity> LoadRows(string table, int[] ids)
        {
            DataTable rows = ASMS2.ClientSVC.ClientServiceManager.RunQuery($"SELECT * FROM {DynamicDbContext.QuoteName(table)}"
                + (ids == null ? "" : $" WHERE [Id] IN ({string.Join(", ", ids.DefaultIfEmpty(0))})"), null);
            return rows.Rows.Cast<DataRow>().Select(x => new PropertySetRow(table, rows.Columns.Cast<DataColumn>()
                .ToDictionary(c => c.ColumnName, c => x.IsNull(c) ? null : x[c], StringComparer.OrdinalIgnoreCase))).ToList();
        }
    }
}
