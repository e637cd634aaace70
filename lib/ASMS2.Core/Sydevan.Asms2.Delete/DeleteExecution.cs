using System.ComponentModel;
using System.Data;
using Sydevan.Asms2.ImportExport;

namespace Sydevan.Asms2.Delete
{
    /// <summary>
    /// Runs a delete profile: deletes the rows of its entity type that its filter matches.
    /// </summary>
    public class DeleteExecution
    {
        public int? ExportProfileId
        {
            get => Profile?.Id;
            set => Profile = value.HasValue ? ImportExportProfile.Load(value.Value) : null;
        }

        [Browsable(false)]
        public ImportExportProfile Profile { get; set; }

        /// <summary>Deletes the matching rows and gives them back as the profile maps them.</summary>
        public DataTable GetResult()
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            var rows = Profile.SelectRows(context);
            DataTable deleted = Profile.ToTable(rows);
            context.Set(Profile.GetEntityType()).RemoveRange(rows);
            context.SaveChanges();
            return deleted;
        }
    }
}
