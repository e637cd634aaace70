using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Sydevan.Asms2.ImportExport;

namespace Sydevan.Asms2.Export
{
    /// <summary>
    /// Runs an export profile: selects the rows of its entity type that its filter matches.
    /// </summary>
    public class ExportExecution
    {
        private string mFileName;

        public int? ExportProfileId
        {
            get => Profile?.Id;
            set => Profile = value.HasValue ? ImportExportProfile.Load(value.Value) : null;
        }

        [Browsable(false)]
        public ImportExportProfile Profile { get; set; }

        public string FileName
        {
            get => mFileName ?? Profile?.FilePath;
            set => mFileName = value;
        }

        public ExportResult GetResult()
        {
            return new ExportResult(Profile, FileName, Profile.SelectRows(Asms2DbContext.GetThreadContext()));
        }
    }

    /// <summary>
    /// The rows an export writes, as the profile maps them; Save() writes the file in the profile's format.
    /// </summary>
    public class ExportResult
    {
        private readonly FileFormat mFormat;

        public ExportResult(ImportExportProfile profile, string fileName, IEnumerable<object> entities)
        {
            mFormat = profile.Format;
            FileName = fileName;
            Rows = profile.ToTable(entities);
        }

        public string FileName { get; set; }

        public DataTable Rows { get; }

        public int Save()
        {
            ImportExportFile.Write(Rows, FileName, mFormat);
            return Rows.Rows.Count;
        }
    }
}
