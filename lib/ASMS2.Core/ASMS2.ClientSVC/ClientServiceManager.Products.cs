using System.Collections.Generic;
using System.Data;
using System.Linq;
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.BO.Generic;
using DevExpress.Data.Filtering;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        /// <summary>
        /// The products, each a row of the product table's columns and of its type's property columns, that meet the condition
        /// as T-SQL (all when empty); when there is no T-SQL, the condition in the criteria language is tried on each row.
        /// </summary>
        public static BindingList GetProductsByFilter(string sqlWhere, string criteria)
        {
            var list = new BindingList();
            // The criteria condition is parsed only when there is no T-SQL condition; when both
            // are given, only the T-SQL filters, and when neither is given, every row is returned.
            CriteriaOperator condition = string.IsNullOrWhiteSpace(sqlWhere) && !string.IsNullOrWhiteSpace(criteria) ? CriteriaOperator.Parse(criteria) : null;
            foreach (DataRow row in RunQuery(ProductsQuery(sqlWhere), null).Rows)
            {
                var bindingRow = new BindingRow(ToDictionary(row));
                // A row is kept only when the condition gives the boolean true; null or any other
                // result drops it.
                if (condition == null || condition.Evaluate(x => bindingRow[x]) is true)
                {
                    list.Add(bindingRow);
                }
            }
            return list;
        }

        /// <summary>Saves a product row (a new product when its Id is 0, which then gets its new Id).</summary>
        public static bool UpdateProduct(BindingRow row)
        {
            return SaveRow(typeof(Sydevan.Asms2.Product), row) > 0;
        }

        /// <summary>Deletes the product with its property values; gives the count of products deleted.</summary>
        public static int DeleteProduct(int id)
        {
            return DeleteRow(Sydevan.Asms2.Product.TableName, id);
        }

        /// <summary>A new product of the type: Id 0, the type, and each property of the type with its default value.</summary>
        public static BindingRow GetProductTypeDefaults(int productTypeId)
        {
            // The type's own properties together with those of the sets it extends.
            PropertySet set = PropertySets.Get(productTypeId).MergedWithBase;
            var row = new BindingRow(new Dictionary<string, object> { ["Id"] = 0, ["TypeId"] = productTypeId }) { Properties = set.Properties.ToList() };
            // Columns already present are skipped, so the Id and TypeId set above stay. A later
            // property with the same column is skipped too, because the row holds that column by
            // then.
            foreach (Property property in set.Properties.Where(x => !row.ContainsKey(x.DBColumnName)))
            {
                // The default is evaluated against the row being built, so it can read Id, TypeId
                // and the properties filled before it.
                row[property.DBColumnName] = property.HasDefaultValue ? ExtendedDataSet.Evaluator(property.DefaultValueExpression, row) : null;
            }
            return row;
        }

        /// <summary>The rows of a property set's table that have a name.</summary>
        public static BindingList GetNamedPropertySets(string propertySetName)
        {
            // Rows with an empty name are left out as well as those with a null name; 0 means
            // there is no row limit.
            return GetData($"SELECT * FROM {DynamicDbContext.QuoteName(propertySetName)} WHERE [Name] IS NOT NULL AND [Name] <> ''", 0);
        }

        /// <summary>The row of that id of a property set's table; null when there is none.</summary>
        public static BindingRow GetPropertySetValue(string propertySetName, int id)
        {
            // The text starts with SELECT, so GetData runs it as given.
            return GetData($"SELECT * FROM {DynamicDbContext.QuoteName(propertySetName)} WHERE [Id] = {id}", 0).FirstOrDefault();
        }

        /// <summary>The user's saved state of a property set's panel ("True" when expanded); null when none is saved.</summary>
        public static string GetPropertySetCollapsedState(int propertySetId)
        {
            // The setting is found by the set's id as text.
            return GetConfigurationSettingsForUser(Common.ConfigManager.UserName)
                .FirstOrDefault(x => x.IsPropertySetSetting && x.SettingName == propertySetId.ToString())?.Settings;
        }

        /// <summary>SELECT of the product table, whose columns are the products' own and their types' properties, filtered by the T-SQL condition.</summary>
        internal static string ProductsQuery(string sqlWhere)
        {
            // sqlWhere is appended after WHERE as given, so it must be a T-SQL condition on the
            // table's columns without the WHERE keyword.
            return $"SELECT * FROM {DynamicDbContext.QuoteName(Sydevan.Asms2.Product.TableName)}" + (string.IsNullOrWhiteSpace(sqlWhere) ? "" : " WHERE " + sqlWhere);
        }
    }
}
