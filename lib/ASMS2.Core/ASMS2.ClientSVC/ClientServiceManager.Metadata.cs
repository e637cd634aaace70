using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using ASMS2.BL;
using ASMS2.BO;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        public static TreeNode<PropertySet> MetadataProductTypes => PropertySets.GetTypeTree(PropertySetTable.propertySetType.Product);

        public static TreeNode<PropertySet> MetadataLocationTypes => PropertySets.GetTypeTree(PropertySetTable.propertySetType.Location);

        /// <summary>The root location type.</summary>
        public static PropertySet MetadataLocationType => MetadataLocationTypes?.Data;

        /// <summary>The property set of the items' quantities at locations; null when the data model has none.</summary>
        public static PropertySet MetadataItemLocationType => CacheFactory.Get<PropertySetTable>()
            .Where(x => x.Name.Eq(typeof(Sydevan.Asms2.ItemLocation.ItemLocation).GetTableName()))
            .Select(x => PropertySets.Get(x.Id))
            .FirstOrDefault();

        /// <summary>
        /// The metadata of a data row: its type's properties merged with its base's; for a row without
        /// a type, one property per value the row holds.
        /// </summary>
        public static PropertySet GetMetaDataFromData(BindingRow row, int typeId)
        {
            // A typeId of 0 or less builds the metadata from the row's own values instead.
            if (typeId > 0)
            {
                return PropertySets.Get(typeId).MergedWithBase;
            }
            // The set has no id. A null or DBNull value gives a property of type object.
            return new PropertySet(null, row.Keys.Select(x => new Property
            {
                Name = x,
                DBColumnName = x,
                TypeName = (row[x] == null || row[x] is DBNull ? typeof(object) : row[x].GetType()).FullName
            }), null);
        }

        /// <summary>The columns of the rows as properties named after them, of the type of their value in the first row (text when null).</summary>
        public static List<Property> GetPropertiesFromData(BindingList data)
        {
            // Only the first row decides the types. An empty list gives no properties.
            return data.FirstOrDefault()?.Select(x => new Property { Name = x.Key, DBColumnName = x.Key, TypeName = (x.Value?.GetType() ?? typeof(string)).FullName }).ToList()
                ?? new List<Property>();
        }

        public static Property GetPropertyById(int id, bool useCache = true)
        {
            if (useCache)
            {
                // With useCache false, the property is read from the database untracked; the
                // result is null when there is none.
                return CacheFactory.Get<Property>(id);
            }
            return Asms2DbContext.GetThreadContext().Properties.AsNoTracking().FirstOrDefault(x => x.Id == id);
        }

        public static ASMS2.BO.Product GetProductById(int id)
        {
            // The id is an int, so only digits go into the query. The result is null when no
            // product matches.
            return ToProducts(LoadProductRows($"[Id] = {id}").Rows.Cast<DataRow>()).FirstOrDefault();
        }

        /// <summary>
        /// The first products (by Id) of a product type, with its sub types when asked, that meet a
        /// condition in DataTable filter syntax (e.g. "Name = 'Bolt'").
        /// </summary>
        public static List<ASMS2.BO.Product> GetFirstProducts(int productTypeId, bool includeSubTypes, int count, string condition)
        {
            // With sub types, the whole tree below the type is included, the type itself first.
            IEnumerable<int> typeIds = includeSubTypes ? ProductTypeIds(PropertySets.GetTree(productTypeId)) : new[] { productTypeId };
            DataTable products = LoadProductRows($"[TypeId] IN ({string.Join(",", typeIds)})");
            // All products of the types are loaded, then filtered in memory. A null filter keeps
            // every row, and the rows are sorted by Id before Take. A count of 0 or less gives
            // none.
            DataRow[] rows = products.Select(string.IsNullOrWhiteSpace(condition) ? null : condition, "Id");
            return ToProducts(rows.Take(count)).ToList();
        }

        private static IEnumerable<int> ProductTypeIds(TreeNode<PropertySet> node)
        {
            return new[] { node.Data.Id }.Concat(node.Children.SelectMany(ProductTypeIds));
        }

        private static IEnumerable<ASMS2.BO.Product> ToProducts(IEnumerable<DataRow> rows)
        {
            // Each product gets its own new row, which is not dirty.
            return rows.Select(row => new ASMS2.BO.Product(new BindingRow(ToDictionary(row))));
        }

        private static DataTable LoadProductRows(string where)
        {
            return RunQuery($"SELECT * FROM {DynamicDbContext.QuoteName(Sydevan.Asms2.Product.TableName)} WHERE {where}", null);
        }
    }
}
