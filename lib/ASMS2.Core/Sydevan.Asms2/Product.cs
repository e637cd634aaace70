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
    /// name, the columns of its type's properties, which are columns of the product table too: read on
    /// first use, written by Save.
    /// </summary>
    [Table(TableName)]
    public class Product : Asms2PropertySet
    {
        internal const string TableName = "Product";

        private Dictionary<string, object> mValues;
        private (int Stock, int Reserved, int Available)? mAvailability;

        public int? TypeId { get; set; }

        /// <summary>Whether the product is being edited by a user (the edit dialog sets it).</summary>
        [NotMapped]
        public bool RulesEnabled { get; set; }

        public IDictionary<string, object> Values => mValues ?? (mValues = LoadValues());

        /// <summary>The quantity of the product's items at all locations.</summary>
        [NotMapped]
        public int Quantity => Availability.Stock;

        /// <summary>The quantity of the product that open reservations still hold.</summary>
        [NotMapped]
        public int ReservedQuantity => Availability.Reserved;

        /// <summary>The quantity in stock that no open reservation holds.</summary>
        [NotMapped]
        public int AvailableQuantity => Availability.Available;

        private (int Stock, int Reserved, int Available) Availability => (mAvailability ?? (mAvailability = ItemLocation.ItemLocationView.GetAvailability(Id))).Value;

        /// <summary>The product type's label.</summary>
        [NotMapped]
        public string TypeName => CacheFactory.Get<PropertySetTable>(TypeId)?.Translation;

        /// <summary>Saves the product row and its values in one transaction.</summary>
        public override int Save()
        {
            DynamicDbContext context = CurrentContext();
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                int count = base.Save();
                List<string> columns = mValues?.Keys.ToList() ?? new List<string>();
                if (columns.Count > 0)
                {
                    context.Database.ExecuteSqlCommand(
                        $"UPDATE {DynamicDbContext.QuoteName(TableName)} SET {string.Join(", ", columns.Select((c, i) => $"{DynamicDbContext.QuoteName(c)} = @p{i}"))} WHERE [Id] = @Id",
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

        /// <summary>The product's context, else the current thread's.</summary>
        private DynamicDbContext CurrentContext()
        {
            return DbContext ?? DynamicDbContext.GetCurrent();
        }

        private Dictionary<string, object> LoadValues()
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (Id == 0)
            {
                return values;
            }
            var mapped = new HashSet<string>(Context.GetRules(GetType()).GetDefinedProperties().Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
            DbConnection connection = CurrentContext().Database.Connection;
            return connection.WhileOpen(() =>
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = $"SELECT * FROM {DynamicDbContext.QuoteName(TableName)} WHERE [Id] = @Id";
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
                return values;
            });
        }
    }
}
