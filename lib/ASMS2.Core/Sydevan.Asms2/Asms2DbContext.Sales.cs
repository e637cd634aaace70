/*
 * Adds the sales order, operation, project, reservation and product location movement tables to
 * the context as entity sets.
 */
using System.Data.Entity;
using Sydevan.Asms2.ItemLocation;
using Sydevan.Asms2.Production;
using Sydevan.Asms2.Reservations;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        /// <summary>
        /// GetEntityType finds a set's class among these properties by its root set's name.
        /// </summary>
        public DbSet<SalesOrder> SalesOrders { get; set; }
        public DbSet<Operation> Operations { get; set; }
        public DbSet<Project> Projects { get; set; }
        public DbSet<Reservation> Reservations { get; set; }
        public DbSet<ProductLocationMovement> ProductLocationMovements { get; set; }
    }
}
