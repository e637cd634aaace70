/*
 * Adds the Scanner and ScannedBarcode sets to the context, which Set(string) also finds by class
 * name.
 */
using System.Data.Entity;
using ASMS2;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<Scanner> Scanners { get; set; }
        public DbSet<ScannedBarcode> ScannedBarcodes { get; set; }
    }
}
