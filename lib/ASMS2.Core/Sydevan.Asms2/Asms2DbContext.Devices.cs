/*
 * Adds the EnkeyDevice and Signal sets to the context, which Set(string) also finds by class name.
 */
using System.Data.Entity;
using Sydevan.Asms2.Alarms;
using Sydevan.Asms2.Devices;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<EnkeyDevice> EnkeyDevices { get; set; }
        public DbSet<Signal> Signals { get; set; }
    }
}
