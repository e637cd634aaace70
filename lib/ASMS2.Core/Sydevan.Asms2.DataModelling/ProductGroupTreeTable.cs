using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2.DataModelling
{
    /// <summary>
    /// Places a product group (ChildId) under its parent (Id), at SeqNb among its siblings, with the group's condition
    /// on products: Criteria in the criteria language and SqlWhere as T-SQL.
    /// </summary>
    [Table("ProductGroupTree")]
    public class ProductGroupTreeTable : Asms2PersistentEntity
    {
        [Key]
        [Column(Order = 0)]
        public override int Id { get; set; }

        [Key]
        [Column(Order = 1)]
        public int ChildId { get; set; }

        public int? SeqNb { get; set; }
        public string Criteria { get; set; }
        public string SqlWhere { get; set; }

        /// <summary>Writes the row: a new one unless the group already has this place.</summary>
        public override int Save()
        {
            DynamicDbContext context = DbContext ?? DynamicDbContext.GetCurrent();
            DbContext = context;
            if (context.Entry(this).State == EntityState.Detached)
            {
                bool stored = context.Set<ProductGroupTreeTable>().AsNoTracking().Any(x => x.Id == Id && x.ChildId == ChildId);
                context.Entry(this).State = stored ? EntityState.Modified : EntityState.Added;
            }
            return context.SaveChanges();
        }
    }
}
