/*
 * Adds the Location, Item and PropertySetSets sets to the context, which Set(string) also finds by
 * class name.
 */
using System.Data.Entity;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<Location> Locations { get; set; }
        public DbSet<ItemLocation.Item> Items { get; set; }
        public DbSet<PropertySetSets> PropertySetSets { get; set; }
    }
}
