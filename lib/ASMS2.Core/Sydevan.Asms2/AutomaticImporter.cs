using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using ASMS2.Common;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.ImportExport;

namespace Sydevan.Asms2
{
    /// <summary>
    /// Imports each file that appears in an import profile's watch folder with that profile, as it then stands;
    /// nothing once the profile is disabled or deleted.
    /// </summary>
    public class AutomaticImporter
    {
        private readonly int mProfileId;

        public AutomaticImporter(ImportExportProfile profile)
        {
            mProfileId = profile.Id;
            Watcher = new FileSystemWatcher(profile.WatchFolder);
            Watcher.Created += (sender, e) => Import(e.FullPath);
            Watcher.EnableRaisingEvents = true;
        }

        public FileSystemWatcher Watcher { get; }

        private void Import(string path)
        {
            try
            {
                ImportExportProfile profile;
                using (Asms2DbContext context = Asms2DbContext.CreateContext())
                {
                    profile = context.Set<ImportExportProfile>().AsNoTracking().Include(x => x.Mappings).SingleOrDefault(x => x.Id == mProfileId && !x.IsDisabled);
                }
                if (profile != null)
                {
                    var execution = new ImportExecution { Profile = profile };
                    execution.Parameters.SourceFile = path;
                    execution.Preview().Save();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
