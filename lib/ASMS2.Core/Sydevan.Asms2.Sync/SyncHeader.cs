using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.ImportExport;

namespace Sydevan.Asms2.Sync
{
    /// <summary>
    /// The first step of a synchronisation profile's wizard: the profile of ProfileId (a new one until set), read
    /// in a context of its own so that a wizard left unfinished changes nothing, and its source; GetMappings gives
    /// the step of its mappings, Save stores it with them.
    /// </summary>
    public class SyncHeader
    {
        private ProfileValues<SyncHeader> mMappings;

        [Browsable(false)]
        public int ProfileId
        {
            get => Profile.Id;
            set => Profile = Asms2DbContext.CreateContext().Set<SyncProfile>().Single(x => x.Id == value);
        }

        [Browsable(false)]
        public SyncProfile Profile { get; private set; } = new SyncProfile();

        public string Name
        {
            get => Profile.Name;
            set => Profile.Name = value;
        }

        /// <summary>The entity type's full name; a property set's id may follow it in brackets.</summary>
        public string EntityType
        {
            get => Profile.EntityType;
            set => Profile.EntityType = value;
        }

        /// <summary>The source column of a row's key in the other system.</summary>
        public string KeyColumn
        {
            get => Profile.KeyColumn;
            set => Profile.KeyColumn = value;
        }

        public string ViewName
        {
            get => Profile.ViewName;
            set => Profile.ViewName = value;
        }

        public string OdbcConnectionString
        {
            get => Profile.OdbcConnectionString;
            set => Profile.OdbcConnectionString = value;
        }

        public string OdbcTable
        {
            get => Profile.OdbcTable;
            set => Profile.OdbcTable = value;
        }

        /// <summary>The format of a source file, read when the profile names neither view nor ODBC table.</summary>
        public FileFormat Format
        {
            get => Profile.Format;
            set => Profile.Format = value;
        }

        /// <summary>A header of a new profile, not yet saved, of the JSON that SyncProfile.ToJson wrote.</summary>
        public static SyncHeader FromJson(string json)
        {
            SyncProfile profile = JsonConvert.DeserializeObject<SyncProfile>(json);
            profile.Id = 0;
            return new SyncHeader { Profile = profile };
        }

        /// <summary>The mapping step: the source column of each value of the entity type.</summary>
        public ProfileValues<SyncHeader> GetMappings()
        {
            return mMappings = new ProfileValues<SyncHeader>(this, ImportHeader.GetColumns(Profile.ToImportProfile()), Profile.GetMappings());
        }

        public void Save()
        {
            if (mMappings != null)
            {
                Profile.Mappings = JsonConvert.SerializeObject(mMappings.ToDictionary());
            }
            Profile.Save();
        }
    }
}
