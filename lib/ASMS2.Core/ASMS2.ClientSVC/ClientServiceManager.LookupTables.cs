using System.Data.Entity;
using System.Linq;
using ASMS2.BO.Generic;
using Sydevan.Asms2;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;
using LookupTableValues = ASMS2.BO.EF.LookupTable;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        /// <summary>The stored values of a lookup table; null when there is none of that id.</summary>
        public static LookupTableValues GetLookupTable(int id)
        {
            // Untracked, so this reads the stored values, not changes pending in the context.
            LookupTable row = Asms2DbContext.GetThreadContext().LookupTables.AsNoTracking().FirstOrDefault(x => x.Id == id);
            if (row == null)
            {
                return null;
            }
            return new LookupTableValues
            {
                Id = row.Id,
                Name = row.Name,
                HasCode = row.HasCode,
                AllowTranslations = row.AllowTranslations,
                AllowNewValues = row.AllowNewValues,
                IsDisabled = row.IsDisabled
            };
        }

        /// <summary>Stores the values of a lookup table, which must have a name; gives them as stored.</summary>
        public static LookupTableValues UpdateLookupTable(LookupTableValues values)
        {
            // A whitespace-only name is refused; the name is stored trimmed.
            if (string.IsNullOrWhiteSpace(values.Name))
            {
                throw new BusinessException("A lookup table needs a name");
            }
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            LookupTable row = context.LookupTables.Find(values.Id) ?? throw new BusinessException($"There is no lookup table {values.Id}");
            row.Name = values.Name.Trim();
            row.HasCode = values.HasCode;
            row.AllowTranslations = values.AllowTranslations;
            row.AllowNewValues = values.AllowNewValues;
            row.IsDisabled = values.IsDisabled;
            context.SaveChanges();
            // Reread after the save, so the caller gets the stored values, e.g. the trimmed name.
            return GetLookupTable(values.Id);
        }

        /// <summary>
        /// The items of a lookup table, in a table named after theirs: a new row belongs to that lookup table,
        /// whose column is read only.
        /// </summary>
        public static ExtendedDataTable GetLookupTableItems(int lookupTableId)
        {
            string name = typeof(LookupTableItem).GetTableName();
            // The id goes in as the @Value parameter and the table name is quoted.
            ExtendedDataTable table = ToExtendedTable(
                RunQuery($"SELECT * FROM {DynamicDbContext.QuoteName(name)} WHERE [{nameof(LookupTableItem.LookupTableId)}] = @Value", lookupTableId), name);
            // New rows get this lookup table's id, and the read-only column keeps them from being
            // moved to another table.
            table.Columns[nameof(LookupTableItem.LookupTableId)].DefaultValue = lookupTableId;
            table.Columns[nameof(LookupTableItem.LookupTableId)].ReadOnly = true;
            return table;
        }
    }
}
