/*
 * Adds the sets of component, operation and machine types, the two OperationTypeX sets and
 * triggers to the context; as DbSet properties, each can also be reached through Set(string) by
 * its class name.
 */
using System.Data.Entity;
using Sydevan.Asms2.Production;
using Sydevan.Asms2.Triggers;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<ComponentType> ComponentTypes { get; set; }
        public DbSet<OperationType> OperationTypes { get; set; }
        public DbSet<MachineType> MachineTypes { get; set; }
        public DbSet<OperationTypeXComponentType> OperationTypeXComponentTypes { get; set; }
        public DbSet<OperationTypeXMachineType> OperationTypeXMachineTypes { get; set; }
        public DbSet<Trigger> Triggers { get; set; }
    }
}
