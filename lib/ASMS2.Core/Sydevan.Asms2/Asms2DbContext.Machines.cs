/*
 * Adds the layout, component item, machine and operator sets, and OperationStates. The rows of
 * OperationStates are OperationStateView, so Set(string) finds it by that name.
 */
using System.Data.Entity;
using Sydevan.Asms2.Production;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<Layout> Layouts { get; set; }
        public DbSet<ComponentItem> ComponentItems { get; set; }
        public DbSet<Machine> Machines { get; set; }
        public DbSet<Operator> Operators { get; set; }
        public DbSet<OperationStateView> OperationStates { get; set; }
    }
}
