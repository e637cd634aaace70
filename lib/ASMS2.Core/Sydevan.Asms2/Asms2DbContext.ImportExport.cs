/*
 * Adds the import/export profile, mapping, reception and item location sets, and builds the
 * automatic importers from stored profiles.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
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

        /// <summary>An automatic importer for each enabled import profile whose watch folder exists.</summary>
        public List<AutomaticImporter> InitializeAutomaticImports()
        {
            // The type, enabled and folder filters run in the database on untracked rows. ToList
            // then moves the Directory.Exists check into memory, since it cannot become SQL. A
            // profile whose folder is missing at this call gets no importer.
            return Set<ImportExportProfile>().AsNoTracking().Where(x => x.Type == "I" && !x.IsDisabled && x.WatchFolder != null).ToList()
                .Where(x => Directory.Exists(x.WatchFolder))
                .Select(x => new AutomaticImporter(x))
                .ToList();
        }
    }
}
