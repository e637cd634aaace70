/*
 * Tests CachedQuery, which loads items through a callback. The callback gets either the ids to
 * load or null for all of them, and the loaded items stay cached until Invalidate.
 */
using System.Collections.Generic;
using System.Linq;
using Sydevan.Asms2;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    public class GridTests
    {
        [Fact]
        public void CachedQueryReadsEachRowOnceUntilInvalidated()
        {
            var stored = Enumerable.Range(1, 4).ToDictionary(x => x, x => "v" + x);
            var reads = new List<string>();
            var query = new CachedQuery(ids =>
            {
                reads.Add(ids == null ? "all" : string.Join(",", ids));
                return stored.Where(x => ids == null || ids.Contains(x.Key))
                    .Select(x => new LookupTableItem { Id = x.Key, Label = x.Value }).ToList<BusinessEntity>();
            });

            // Ids 2,1,2 load once as 2,1. The next call reads only the new ids, 3 and 9, and 9
            // matches nothing.
            query.EnsureIds(new[] { 2, 1, 2 });
            query.EnsureIds(new[] { 2, 3, 9 });
            stored[2] = "changed";
            // The items are still cached, so the change to item 2 is not seen yet.
            Assert.Equal(new[] { "v1", "v2", "v3" }, query.CurrentItems.Cast<LookupTableItem>().Select(x => x.Label));
            // EnsureAll reads all four once. After that, neither the second EnsureAll nor id 5
            // reads anything.
            Assert.Equal(4, query.EnsureAll().Count);
            query.EnsureAll();
            query.EnsureIds(new[] { 5 });
            // LoadItem reads its id again, so it sees the changed label, and it gives null once
            // the item is gone.
            Assert.Equal("changed", ((LookupTableItem)query.LoadItem(2)).Label);
            stored.Remove(4);
            Assert.Null(query.LoadItem(4));
            query.Invalidate();
            Assert.Empty(query.CurrentItems);

            Assert.Equal(new[] { "2,1", "3,9", "all", "2", "4" }, reads);
        }
    }
}
