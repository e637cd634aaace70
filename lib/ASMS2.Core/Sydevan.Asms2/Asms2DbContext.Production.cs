/*
 * Adds the component and production order tables, and the table linking components to production
 * orders, to the context as entity sets.
 */
using System.Data.Entity;
using ASMS2;
using Sydevan.Asms2.Production;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<Component> Components { get; set; }
        public DbSet<ProductionOrder> ProductionOrders { get; set; }
        public DbSet<ComponentXProductionOrder> ComponentXProductionOrders { get; set; }
    }
}
