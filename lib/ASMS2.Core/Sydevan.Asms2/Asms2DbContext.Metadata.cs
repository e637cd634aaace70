using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using ASMS2.BO;
using Sydevan.Data.Metadata;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<PropertySetTable> PropertySetTables { get; set; }
        public DbSet<Property> Properties { get; set; }
        public DbSet<Product> Products { get; set; }

        /// <summary>The context's sets of entities: the model's entity classes, as DbSet&lt;T&gt; properties.</summary>
        public static IEnumerable<PropertyInfo> EntitySets => typeof(Asms2DbContext).GetProperties()
            .Where(x => x.PropertyType.IsGenericType && x.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>));

        /// <summary>Saves; a saved change of a property set or a property raises the data model's version.</summary>
        public override int SaveChanges()
        {
            bool modelChanged = ChangeTracker.Entries().Any(x => x.State != EntityState.Unchanged && (x.Entity is PropertySetTable || x.Entity is Property));
            int count = base.SaveChanges();
            if (modelChanged)
            {
                DbSchema.schemaVersion++;
            }
            return count;
        }
    }
}
