using System.Data.Entity;
using Sydevan.Asms2.ImportExport;
using Sydevan.Asms2.Reception;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext
    {
        public DbSet<ImportExportProfile> ImportExportProfiles { get; set; }
        public DbSet<ImportExportMapping> ImportExportMappings { get; set; }
        public DbSet<ReceptionEntity> Receptions { get; set; }
        public DbSet<ItemLocation.ItemLocation> ItemLocations { get; set; }
    }
}
