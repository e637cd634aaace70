using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading;
using ASMS2.Common;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.ImportExport;

namespace Sydevan.Asms2
{
    /// <summary>
    /// Imports each file that appears in an import profile's watch folder with that profile, as it then stands,
    /// once its writer has closed it; nothing once the profile is disabled or deleted.
    /// </summary>
    public class AutomaticImporter
    {
        private readonly int mProfileId;

        public AutomaticImporter(ImportExportProfile profile)
        {
            mProfileId = profile.Id;
            Watcher = new FileSystemWatcher(profile.WatchFolder);
            // Created is often raised while the writer is still writing, hence the wait in Import.
            Watcher.Created += (sender, e) => Import(e.FullPath);
            Watcher.EnableRaisingEvents = true;
        }

        public FileSystemWatcher Watcher { get; }

        private void Import(string path)
        {
            try
            {
                // This polls every half second until the file opens exclusively. A file removed
                // meanwhile throws out of IsWritten and is logged.
                while (!IsWritten(path))
                {
                    Thread.Sleep(500);
                }
                ImportExportProfile profile;
                // The profile is read again for each file in a short-lived context, so later edits
                // apply and a disabled or deleted profile imports nothing. AsNoTracking keeps it
                // usable after the context is disposed.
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

        /// <summary>Whether the file's writer has closed it: it then opens for this program alone.</summary>
        private static bool IsWritten(string path)
        {
            try
            {
                // FileShare.None fails while any other handle is open, including another reader's.
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch (IOException) when (File.Exists(path))
            {
                return false;
            }
        }
    }
}
