using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using ASMS2.BO;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2
{
    /// <summary>
    /// A row of the product table; TypeId is its product type (a property set). Values holds, by column
    /// name, the columns of its type's properties, each in the table of its property set (its type or
    /// a set it extends): read on first use, written by Save.
    /// </summary>
    [Table(TableName)]
    public class Product : Asms2PropertySet
    {
        internal const string TableName = "Product";

        private Dictionary<string, object> mValues;

        public int? TypeId { get; set; }

        /// <summary>Whether the product is being edited by a user (the edit dialog sets it).</summary>
        [NotMapped]
        public bool RulesEnabled { get; set; }

        public IDictionary<string, object> Values => mValues ?? (mValues = LoadValues());

        /// <summary>The product type's label.</summary>
        [NotMapped]
        public string TypeName => CacheFactory.Get<PropertySetTable>(TypeId)?.Translation;

        /// <summary>Saves the product row and its values in one transaction.</summary>
        public override int Save()
        {
            DynamicDbContext context = DbContext ?? DynamicDbContext.GetCurrent();
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                int count = base.Save();
                for (PropertySet set = mValues == null ? null : PropertySets.Get(TypeId.GetValueOrDefault()); set != null; set = set.ParentPropertySet)
                {
                    List<string> columns = set.Properties.Select(p => p.DBColumnName).Where(mValues.ContainsKey).ToList();
                    if (columns.Count == 0)
                    {
                        continue;
                    }
                    string table = DynamicDbContext.QuoteName(set.Name);
                    string assignments = string.Join(", ", columns.Select((c, i) => $"{DynamicDbContext.QuoteName(c)} = @p{i}"));
                    string names = string.Join(", ", columns.Select(c => DynamicDbContext.QuoteName(c)));
                    string parameters = string.Join(", ", columns.Select((c, i) => $"@p{i}"));
                    context.Database.ExecuteSqlCommand(
                        $"IF EXISTS (SELECT 1 FROM {table} WHERE [Id] = @Id) UPDATE {table} SET {assignments} WHERE [Id] = @Id " +
                        $"ELSE INSERT INTO {table} ([Id], {names}) VALUES (@Id, {parameters})",
                        columns.Select((c, i) => new SqlParameter("@p" + i, mValues[c] ?? DBNull.Value))
                            .Append(new SqlParameter("@Id", Id)).ToArray<object>());
                }
                transaction.Commit();
                return count;
            }
        }

        /// <summary>The text of the value of the product's column; the default when it has none, unless the value is required.</summary>
        public string GetValue(string name, bool required, string defaultValue)
        {
            if (Values.TryGetValue(name, out object value) && value != null)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (required)
            {
                throw new BusinessException($"Product {Name} has no value of {name}");
            }
            return defaultValue;
        }

        public override IDictionary<string, object> ToDictionary()
        {
            IDictionary<string, object> values = base.ToDictionary();
            foreach (KeyValuePair<string, object> value in Values)
            {
                values[value.Key] = value.Value;
            }
            return values;
        }

        private Dictionary<string, object> LoadValues()
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (Id == 0)
            {
                return values;
            }
            var mapped = new HashSet<string>(Context.GetRules(GetType()).GetDefinedProperties().Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
            DbConnection connection = (DbContext ?? DynamicDbContext.GetCurrent()).Database.Connection;
            return connection.WhileOpen(() =>
            {
                for (PropertySet set = PropertySets.Get(TypeId.GetValueOrDefault()); set != null; set = set.ParentPropertySet)
                {
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = $"SELECT * FROM {DynamicDbContext.QuoteName(set.Name)} WHERE [Id] = @Id";
                        command.Parameters.Add(new SqlParameter("@Id", Id));
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    if (!mapped.Contains(reader.GetName(i)))
                                    {
                                        values[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                    }
                                }
                            }
                        }
                    }
                }
                return values;
            });
        }
    }
}
