using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2
{
    /// <summary>
    /// A row of the table of a property set that has no entity class (a set made by the user): its Id, its Name and,
    /// by column name, its values.
    /// </summary>
    [NotMapped]
    public class PropertySetRow : Asms2PropertySet
    {
        private readonly string mTable;

        public PropertySetRow(string table, IDictionary<string, object> values)
        {
            mTable = table;
            Values = values;
            Id = Convert.ToInt32(values["Id"]);
            Name = values.TryGetValue("Name", out object name) ? name as string : null;
        }

        [NotMapped]
        public IDictionary<string, object> Values { get; }

        /// <summary>Writes the row's name into its table.</summary>
        public override int Save()
        {
            Values["Name"] = Name;
            return DynamicDbContext.GetCurrent().Database.ExecuteSqlCommand(
                $"UPDATE {DynamicDbContext.QuoteName(mTable)} SET [Name] = @p0 WHERE [Id] = @p1", (object)Name ?? DBNull.Value, Id);
        }

        public override IDictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>(Values, StringComparer.OrdinalIgnoreCase);
        }
    }
}
