using System.Data.Entity;
using ASMS2.BO;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<PropertySetTable> PropertySetTables { get; set; }
        public DbSet<Property> Properties { get; set; }
        public DbSet<Product> Products { get; set; }
    }
}
