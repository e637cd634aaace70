/*
 * Adds the product group and product group tree tables to the context as entity sets.
 */
using System.Data.Entity;
using Sydevan.Asms2.DataModelling;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<ProductGroupTable> ProductGroups { get; set; }
        public DbSet<ProductGroupTreeTable> ProductGroupTrees { get; set; }
    }
}
