/*
 * Finds the root property set of a kind and creates new component, operation and machine types
 * under it. Every lookup reads the cached PropertySetTable list. CreateType saves the new set
 * first so that its generated id can key the matching type row. It then invalidates both caches so
 * that later reads see the new rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydevan.Asms2.Production;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;

namespace Sydevan.Asms2
{
    public partial class PropertySetTable
    {
        /// <summary>The sets that the program itself works with, which may be neither renamed nor deleted.</summary>
        public static readonly HashSet<string> LockedEntityNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Product", "Location", "Container", "ItemLocation", "SalesOrder", "Reservation", "ProductionOrder", "Layout", "Assembly"
        };

        public static int ProductTypeRootId() => RootId(propertySetType.Product);

        public static int LocationTypeRootId() => RootId(propertySetType.Location);

        /// <summary>
        /// Single throws if no set, or more than one set, is named ItemLocation in any letter case.
        /// </summary>
        public static int ItemLocationRootId() => CacheFactory.Get<PropertySetTable>().Single(x => x.Name.Equals("ItemLocation", StringComparison.OrdinalIgnoreCase)).Id;

        public static PropertySetTable CreateComponentType(string name) => CreateType<ComponentType>(name, PropertySetType.ComponentType);

        public static PropertySetTable CreateOperationType(string name) => CreateType<OperationType>(name, PropertySetType.OperationType);

        public static PropertySetTable CreateMachineType(string name) => CreateType<MachineType>(name, PropertySetType.MachineType);

        /// <summary>The set of that kind whose parent is not of that kind.</summary>
        private static int RootId(int type)
        {
            IReadOnlyList<PropertySetTable> sets = CacheFactory.Get<PropertySetTable>();
            // Example: set 3 (kind 6, no parent) and set 7 (kind 6, parent 3) give 3, since 7's
            // parent is of the same kind. With no set of the kind, FirstOrDefault gives 0.
            return sets.Where(x => x.Type == type && !sets.Any(p => p.Id == x.ParentId && p.Type == type)).OrderBy(x => x.Id).Select(x => x.Id).FirstOrDefault();
        }

        /// <summary>A new set of that kind under its root, with the row of the same id that holds the type's own data.</summary>
        private static PropertySetTable CreateType<T>(string name, int type) where T : BusinessEntity, INamedType, new()
        {
            // The case-insensitive name check covers only sets of the same kind, so sets of
            // different kinds may share a name.
            if (CacheFactory.Get<PropertySetTable>().Any(x => x.Type == type && x.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException($"A type with name {name} already exists");
            }
            int rootId = RootId(type);
            // A root id of 0 means no root was found, so the new set is stored without a parent.
            var set = new PropertySetTable { Name = name, Type = type, ParentId = rootId == 0 ? (int?)null : rootId };
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                context.PropertySetTables.Add(set);
                // This first save has the database assign set.Id, which the type row below reuses
                // as its own Id.
                context.SaveChanges();
                context.Set<T>().Add(new T { Id = set.Id, Name = name });
                context.SaveChanges();
            }
            // Without these invalidations, cached lists would miss the new set and type row.
            CacheFactory.Invalidate<PropertySetTable>();
            CacheFactory.Invalidate<T>();
            return set;
        }
    }
}
