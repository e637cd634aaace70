/*
 * Exposes an export profile's format, file path, connection string and table name as wizard
 * fields; the base header is built with the type code "E".
 */
using Sydevan.Asms2.ImportExport;

namespace Sydevan.Asms2.Export
{
    /// <summary>The first step of an export profile's wizard: its settings and the file it writes.</summary>
    public class ExportHeader : ProfileHeader
    {
        public ExportHeader() : base("E")
        {
        }

        /// <summary>
        /// Each property reads and writes Profile directly, so the header keeps no copy of its own.
        /// </summary>
        public FileFormat Format
        {
            get => Profile.Format;
            set => Profile.Format = value;
        }

        public string FilePath
        {
            get => Profile.FilePath;
            set => Profile.FilePath = value;
        }

        public string ConnectionString
        {
            get => Profile.ConnectionString;
            set => Profile.ConnectionString = value;
        }

        public string TableName
        {
            get => Profile.TableName;
            set => Profile.TableName = value;
        }
    }
}
