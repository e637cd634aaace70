using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ASMS2.BO;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace ASMS2.BL
{
    /// <summary>
    /// Builds property sets and their trees from the cached metadata.
    /// </summary>
    public static class PropertySets
    {
        public static PropertySet Get(int id)
        {
            PropertySetTable table = CacheFactory.Get<PropertySetTable>(id);
            if (table == null)
            {
                return null;
            }
            IEnumerable<Property> properties = CacheFactory.Get<Property>()
                .Where(x => x.PropertySetId == id)
                .OrderBy(x => x.SeqNb)
                .ThenBy(x => x.Id);
            return new PropertySet(table, properties, table.ParentId.HasValue ? Get(table.ParentId.Value) : null);
        }

        /// <summary>
        /// Saves the property of the set with its labels; a new one is saved first for its Id, then gets its column
        /// P{Id}_{Name} in the table of the set's rows, in the same transaction, and the views show the column;
        /// a renamed one's column takes its new name in the same way.
        /// </summary>
        public static bool UpdatePropertyOfPropertySet(int propertySetId, Property property)
        {
            property.PropertySetId = propertySetId;
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                if (property.Id == 0)
                {
                    using (DbContextTransaction transaction = context.Database.BeginTransaction())
                    {
                        context.Properties.Add(property);
                        context.SaveChanges();
                        context.Database.ExecuteSqlCommand(AddColumnSql(CacheFactory.Get<PropertySetTable>(propertySetId), property));
                        context.SaveChanges();
                        transaction.Commit();
                    }
                    Asms2DbContext.RegenerateViews?.Invoke(context);
                }
                else
                {
                    string column = property.DBColumnName;
                    using (DbContextTransaction transaction = context.Database.BeginTransaction())
                    {
                        context.Entry(property).State = EntityState.Modified;
                        if (Property.ExtractIdAndName(column, out _, out _, out _) && column != property.ColumnName)
                        {
                            context.Database.ExecuteSqlCommand("EXEC sp_rename @p0, @p1, 'COLUMN'", DynamicDbContext.QuoteName(
                                CacheFactory.Get<PropertySetTable>(propertySetId).GetTableName(), column), property.DBColumnName = property.ColumnName);
                        }
                        context.SaveChanges();
                        transaction.Commit();
                    }
                    if (column != property.DBColumnName)
                    {
                        Asms2DbContext.RegenerateViews?.Invoke(context);
                    }
                }
            }
            Sydevan.Asms2.Translation.SaveLabels(property.Id, "Property", property.UILabels);
            return true;
        }

        /// <summary>Deletes the property of the set with its column, its labels and its validation rules; false when the set has no such property.</summary>
        public static bool DeletePropertyOfPropertySet(int propertySetId, int propertyId)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                Property property = context.Properties.FirstOrDefault(x => x.Id == propertyId && x.PropertySetId == propertySetId);
                if (property == null)
                {
                    return false;
                }
                context.Database.ExecuteSqlCommand($"ALTER TABLE {DynamicDbContext.QuoteName(CacheFactory.Get<PropertySetTable>(propertySetId).GetTableName())} DROP COLUMN {DynamicDbContext.QuoteName(property.DBColumnName)}");
                context.Properties.Remove(property);
                context.Translations.RemoveRange(context.Translations.Where(x => x.FKId == propertyId && x.Type == "Property"));
                context.ValidationRules.RemoveRange(context.ValidationRules.Where(x => x.PropertyId == propertyId));
                context.SaveChanges();
                Asms2DbContext.RegenerateViews?.Invoke(context);
            }
            return true;
        }

        /// <summary>Deletes the set (which must have no properties left) with its labels, and its own table when it has one.</summary>
        public static void DeletePropertySet(int id)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                PropertySetTable set = context.PropertySetTables.Single(x => x.Id == id);
                context.PropertySetTables.Remove(set);
                context.Translations.RemoveRange(context.Translations.Where(x => x.FKId == id && x.Type == "PropertySet"));
                context.SaveChanges();
                if (!set.ParentId.HasValue && set.GetEntityType() == null)
                {
                    context.Database.ExecuteSqlCommand($"DROP TABLE {DynamicDbContext.QuoteName(set.Name)}");
                }
                transaction.Commit();
            }
            InvalidateCachedPropertySet(id);
        }

        /// <summary>Drops the cached metadata, so that the set is built again from the database.</summary>
        public static void InvalidateCachedPropertySet(int id)
        {
            CacheFactory.Invalidate<PropertySetTable>();
            CacheFactory.Invalidate<Property>();
        }

        /// <summary>Names the saved property's column P{Id}_{Name} and gives the T-SQL that adds it to the table of its set's rows.</summary>
        internal static string AddColumnSql(PropertySetTable set, Property property)
        {
            property.DBColumnName = property.ColumnName;
            Type type = Nullable.GetUnderlyingType(property.NetType) ?? property.NetType;
            string sqlType = type == typeof(int) ? "INT"
                : type == typeof(long) ? "BIGINT"
                : type == typeof(decimal) || type == typeof(double) || type == typeof(float) ? "DECIMAL(18, 6)"
                : type == typeof(bool) ? "BIT"
                : type == typeof(DateTime) ? "DATETIME"
                : "NVARCHAR(MAX)";
            return $"ALTER TABLE {DynamicDbContext.QuoteName(set.GetTableName())} ADD {DynamicDbContext.QuoteName(property.DBColumnName)} {sqlType} NULL";
        }

        /// <summary>The set of the given id with every set that extends it, directly or not.</summary>
        internal static TreeNode<PropertySet> GetTree(int id)
        {
            List<PropertySetTable> tables = CacheFactory.Get<PropertySetTable>().ToList();
            return Node(tables.First(x => x.Id == id), tables);
        }

        /// <summary>The tree under the root of a kind: its set whose parent is not of that kind.</summary>
        internal static TreeNode<PropertySet> GetTypeTree(int type)
        {
            List<PropertySetTable> tables = CacheFactory.Get<PropertySetTable>().ToList();
            PropertySetTable root = tables
                .Where(x => x.Type == type && !tables.Any(p => p.Id == x.ParentId && p.Type == type))
                .OrderBy(x => x.Id)
                .FirstOrDefault();
            return root == null ? null : Node(root, tables);
        }

        private static TreeNode<PropertySet> Node(PropertySetTable table, List<PropertySetTable> tables)
        {
            return new TreeNode<PropertySet>(
                Get(table.Id),
                tables.Where(x => x.ParentId == table.Id).OrderBy(x => x.Id).Select(x => Node(x, tables)));
        }
    }
}
