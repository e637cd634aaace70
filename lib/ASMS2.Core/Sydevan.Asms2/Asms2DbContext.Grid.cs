/*
 * Finds an entity set at run time from a class name given as text, by scanning the context's DbSet
 * properties.
 */
using System;
using System.Data.Entity;
using System.Linq;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<LookupTable> LookupTables { get; set; }

        /// <summary>The rows of the context's entity type of that class name (ignoring case).</summary>
        public IQueryable Set(string entityName)
        {
            // GetType() covers every part of this partial class and any subclass. The first
            // element type whose class name matches without regard to case wins; for example,
            // "scanner" gives Scanner.
            Type type = GetType().GetProperties()
                .Select(x => x.PropertyType)
                .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(x => x.GetGenericArguments()[0])
                .FirstOrDefault(x => string.Equals(x.Name, entityName, StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                // An unknown name throws instead of giving null.
                throw new ArgumentException($"There is no entity {entityName}", nameof(entityName));
            }
            return Set(type);
        }
    }
}
