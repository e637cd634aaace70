/*
 * Static front over CacheFactory that hands out cached queries for property sets (by name) and
 * lookup-table items, invalidates or refreshes them, and turns stored ids into display text. The
 * display helpers return "*" whenever the cached entry is missing or doesn't match, so bound cells
 * always get some text to show.
 */
using ASMS2.BO.Generic;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sydevan.Data.Cache;

namespace ASMS2.UI
{
    public static class DataViewCache
    {
        private static CachedQuery GetPropertySetTable(string name)
        {
            return CacheFactory.GetCache(name);
        }

        private static CachedQuery GetLookupTable(int lookupTableId)
        {
            // Calls the typed Get for LookupTableItem before returning that type's cache, so the
            // caller receives the query CacheFactory keeps for all lookup-table items.
            CacheFactory.Get<Sydevan.Asms2.LookupTableItem>();
            return CacheFactory.GetCache<Sydevan.Asms2.LookupTableItem>();
        }

        public static CachedQuery GetPropertySetView(string name)
        {
            return GetPropertySetTable(name);
        }

        public static CachedQuery GetLookupTableView(int lookupTableId)
        {
            return GetLookupTable(lookupTableId);
        }
        public static void InvalidateLookupTableViews()
        {
            CacheFactory.GetCache<Sydevan.Asms2.LookupTableItem>().Invalidate();
        }
        
        public static void InvalidateLookupTableView(int lookupTableId)
        {
            // Reloads one lookup table's own record, then invalidates the whole lookup-item cache
            // rather than only that table's items.
            CacheFactory.GetCache<Sydevan.Asms2.LookupTable>().LoadItem(lookupTableId);
            InvalidateLookupTableViews();
        }

        public static void EnsurePropertySetIds(Dictionary<string, HashSet<int>> ids)
        {
            CacheFactory.EnsureIds(ids);
        }

        public static void InvalidatePropertySetView(string name)
        {
            CacheFactory.GetCache(name).Invalidate();
        }

        public static string GetLookupTableDisplayValue(int lookupTableId, int value)
        {
            var item = CacheFactory.Get<Sydevan.Asms2.LookupTableItem>(value);
            // An item found under that value but owned by another lookup table counts as no match.
            // For example, value 42 in table 3, asked for table 5, gives "*".
            if (item != null && item.LookupTableId == lookupTableId)
                return item.Label;
            return "*";
        }

        public static string GetPropertySetDisplayValue(String propertySetName, int value)
        {
            var propset = CacheFactory.Get<Sydevan.Asms2.Asms2PropertySet>(propertySetName, value);
            // A set that exists but has a blank or whitespace name also falls back to "*".
            if (propset != null && !string.IsNullOrWhiteSpace(propset.Name))
                return propset.Name;
            return "*";
        }
    }
}
