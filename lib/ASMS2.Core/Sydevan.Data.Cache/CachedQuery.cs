using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydevan.Data.Business;

namespace Sydevan.Data.Cache
{
    /// <summary>
    /// The cached rows of one entity type, by id: all of them once EnsureAll has run, else the ones loaded so far.
    /// A row is read at most once until Invalidate drops them; LoadItem reads one row again. VersionChanged tells of each read.
    /// </summary>
    public class CachedQuery
    {
        private readonly Func<int[], IEnumerable<BusinessEntity>> mLoad;
        private readonly SortedDictionary<int, List<BusinessEntity>> mRows = new SortedDictionary<int, List<BusinessEntity>>();
        private bool mAll;

        /// <param name="load">Reads the rows of the given ids; all rows when the ids are null.</param>
        internal CachedQuery(Func<int[], IEnumerable<BusinessEntity>> load)
        {
            mLoad = load;
        }

        /// <summary>Raised after rows have been read.</summary>
        public event Action VersionChanged;

        /// <summary>The rows read so far, by id (those of a relation table can share an id).</summary>
        public IList CurrentItems
        {
            get
            {
                lock (mRows)
                {
                    return mRows.Values.SelectMany(x => x).ToList();
                }
            }
        }

        /// <summary>Every row, read once.</summary>
        public IList EnsureAll()
        {
            lock (mRows)
            {
                if (mAll)
                {
                    return CurrentItems;
                }
                Store(mLoad(null));
                mAll = true;
            }
            VersionChanged?.Invoke();
            return CurrentItems;
        }

        /// <summary>Reads the rows of the ids that are not cached yet.</summary>
        public void EnsureIds(IEnumerable<int> ids)
        {
            lock (mRows)
            {
                int[] missing = mAll ? new int[0] : ids.Distinct().Where(x => !mRows.ContainsKey(x)).ToArray();
                if (missing.Length == 0)
                {
                    return;
                }
                Store(mLoad(missing));
            }
            VersionChanged?.Invoke();
        }

        /// <summary>Reads the row again; null when it no longer exists.</summary>
        public BusinessEntity LoadItem(int id)
        {
            BusinessEntity row;
            lock (mRows)
            {
                mRows.Remove(id);
                Store(mLoad(new[] { id }));
                row = mRows.TryGetValue(id, out List<BusinessEntity> rows) ? rows[0] : null;
            }
            VersionChanged?.Invoke();
            return row;
        }

        /// <summary>Reads the row again on another thread; an empty cache reads every row first.</summary>
        public Task<BusinessEntity> GetItemAsync(int id)
        {
            return Task.Run(() =>
            {
                if (CurrentItems.Count == 0)
                {
                    EnsureAll();
                }
                return LoadItem(id);
            });
        }

        public void Invalidate()
        {
            lock (mRows)
            {
                mRows.Clear();
                mAll = false;
            }
        }

        /// <summary>Drops the cached rows and reads every row again.</summary>
        public void Reset()
        {
            Invalidate();
            EnsureAll();
        }

        public Task InvalidateAsync()
        {
            return Task.Run(Invalidate);
        }

        private void Store(IEnumerable<BusinessEntity> rows)
        {
            foreach (IGrouping<int, BusinessEntity> group in rows.GroupBy(x => x.Id))
            {
                mRows[group.Key] = group.ToList();
            }
        }
    }
}
