using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2
{
    /// <summary>A stored list of values (its items) that lookup properties choose from.</summary>
    [Table("LookupTable")]
    public class LookupTable : BusinessEntity
    {
        public string Name { get; set; }

        /// <summary>Whether its items have a code beside their label.</summary>
        public bool HasCode { get; set; }

        /// <summary>Whether its items' labels are translated per language.</summary>
        public bool AllowTranslations { get; set; }

        /// <summary>Whether the users may add items where they choose one.</summary>
        public bool AllowNewValues { get; set; }

        public bool IsDisabled { get; set; }

        /// <summary>Deletes the table with its items.</summary>
        public int Delete()
        {
            DynamicDbContext context = DbContext ?? DynamicDbContext.GetCurrent();
            DbSet<LookupTableItem> items = context.Set<LookupTableItem>();
            items.RemoveRange(items.Where(x => x.LookupTableId == Id));
            DbSet<LookupTable> tables = context.Set<LookupTable>();
            tables.Remove(tables.Local.FirstOrDefault(x => x.Id == Id) ?? tables.Attach(this));
            return context.SaveChanges();
        }
    }
}
