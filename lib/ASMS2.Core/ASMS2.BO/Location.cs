/*
 * Reads location rows as Location objects: each Location wraps one BindingRow and reads its Id,
 * Name, TypeId, ParentId and CanContainProducts columns, and Locations wraps every row of a
 * BindingList as it is enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ASMS2.BO
{
    /// <summary>A location row.</summary>
    public class Location : ASMS2BusinessObject
    {
        public Location(BindingRow row) : base(row)
        {
        }

        public int LocationId => BindingRow.GetIntOrZero("Id");

        /// <summary>
        /// A row without a Name key, or with a null name, gives null.
        /// </summary>
        public string LocationName => BindingRow.TryGetValue("Name", out object name) ? name?.ToString() : null;

        public int LocationTypeId => BindingRow.GetIntOrZero("TypeId");

        /// <summary>
        /// ParentId reads as null unless CanGetInt says its value can be read as an int.
        /// </summary>
        public int? LocationParentId => BindingRow.CanGetInt("ParentId") ? BindingRow.GetInt("ParentId") : (int?)null;

        public bool? CanContainProducts => BindingRow["CanContainProducts"] as bool?;
    }

    /// <summary>The location rows, read as locations.</summary>
    public class Locations : IEnumerable<Location>
    {
        public Locations(BindingList rows)
        {
            BindingList = rows;
        }

        public BindingList BindingList { get; }

        public IEnumerator<Location> GetEnumerator()
        {
            // Each enumeration builds new Location wrappers over the list's rows.
            return BindingList.Select(x => new Location(x)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
