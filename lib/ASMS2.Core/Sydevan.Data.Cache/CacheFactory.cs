using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;

namespace Sydevan.Data.Cache
{
    /// <summary>
    /// All rows of an entity type, read once through the current thread's context and kept until
    /// a context saves a row of that type. The rows are detached: Save() attaches them to the saving thread's context.
    /// </summary>
    public static class CacheFactory
    {
        private static readonly ConcurrentDictionary<Type, object> mRows = new ConcurrentDictionary<Type, object>();

        public static IReadOnlyList<T> Get<T>() where T : BusinessEntity
        {
            return (IReadOnlyList<T>)mRows.GetOrAdd(typeof(T), _ => Load<T>());
        }

        public static T Get<T>(int id) where T : BusinessEntity
        {
            return Get<T>().FirstOrDefault(x => x.Id == id);
        }

        /// <summary>The cached row of that id; cached rows are plain (the contexts make no proxies), so useProxy changes nothing.</summary>
        public static T Get<T>(int id, bool useProxy) where T : BusinessEntity
        {
            return Get<T>(id);
        }

        /// <summary>Keeps the rows as the type's rows, as if read, until invalidated.</summary>
        internal static void Put<T>(IEnumerable<T> rows) where T : BusinessEntity
        {
            mRows[typeof(T)] = rows.ToList().AsReadOnly();
        }

        /// <summary>Drops the cached rows of the type and of the types related to it by inheritance.</summary>
        public static void Invalidate(Type type)
        {
            foreach (Type cached in mRows.Keys.Where(k => k.IsAssignableFrom(type) || type.IsAssignableFrom(k)))
            {
                mRows.TryRemove(cached, out _);
            }
        }

        private static IReadOnlyList<T> Load<T>() where T : BusinessEntity
        {
            List<T> rows = DynamicDbContext.GetCurrent().Set<T>().AsNoTracking().ToList();
            rows.ForEach(x => x.DbContext = null);
            return rows.AsReadOnly();
        }
    }
}
