using System;
using System.Collections.Generic;
using System.Linq;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace ASMS2.BO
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

        /// <summary>The T-SQL that adds the property's column to the table of its set's rows.</summary>
        internal static string AddColumnSql(PropertySetTable set, Property property)
        {
            Type type = Nullable.GetUnderlyingType(property.NetType) ?? property.NetType;
            string sqlType = type == typeof(int) ? "INT"
                : type == typeof(long) ? "BIGINT"
                : type == typeof(decimal) || type == typeof(double) || type == typeof(float) ? "DECIMAL(18, 6)"
                : type == typeof(bool) ? "BIT"
                : type == typeof(DateTime) ? "DATETIME"
                : "NVARCHAR(MAX)";
            return $"ALTER TABLE [{set.GetEntityType().GetTableName()}] ADD [{property.DBColumnName}] {sqlType} NULL";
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
