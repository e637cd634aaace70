using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sydevan.Data.Business;

namespace Sydevan.Data.Cache
{
    /// <summary>
    /// The cached rows of one entity type, by id: all of them once EnsureAll has run, else the ones loaded so far.
    /// A row is read at most once until Invalidate drops them; LoadItem reads one row again.
    /// </summary>
    public class CachedQuery
    {
        private readonly Func<int[], IEnumerable<BusinessEntity>> mLoad;
        private readonly SortedDictionary<int, BusinessEntity> mRows = new SortedDictionary<int, BusinessEntity>();
        private bool mAll;

        /// <param name="load">Reads the rows of the given ids; all rows when the ids are null.</param>
        internal CachedQuery(Func<int[], IEnumerable<BusinessEntity>> load)
        {
            mLoad = load;
        }

        /// <summary>The rows read so far, by id.</summary>
        public IList CurrentItems
        {
            get
            {
                lock (mRows)
                {
                    return mRows.Values.ToList();
                }
            }
        }

        /// <summary>Every row, read once.</summary>
        public IList EnsureAll()
        {
            lock (mRows)
            {
                if (!mAll)
                {
                    Store(mLoad(null));
                    mAll = true;
                }
                return CurrentItems;
            }
        }

        /// <summary>Reads the rows of the ids that are not cached yet.</summary>
        public void EnsureIds(IEnumerable<int> ids)
        {
            lock (mRows)
            {
                int[] missing = mAll ? new int[0] : ids.Distinct().Where(x => !mRows.ContainsKey(x)).ToArray();
                if (missing.Length > 0)
                {
                    Store(mLoad(missing));
                }
            }
        }

        /// <summary>Reads the row again; null when it no longer exists.</summary>
        public BusinessEntity LoadItem(int id)
        {
            lock (mRows)
            {
                mRows.Remove(id);
                Store(mLoad(new[] { id }));
                return mRows.TryGetValue(id, out BusinessEntity row) ? row : null;
            }
        }

        public void Invalidate()
        {
            lock (mRows)
            {
                mRows.Clear();
                mAll = false;
            }
        }

        private void Store(IEnumerable<BusinessEntity> rows)
        {
            foreach (BusinessEntity row in rows)
            {
                mRows[row.Id] = row;
            }
        }
    }
}
