using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace Sydevan.Asms2.ImportExport
{
    /// <summary>
    /// The first step of a profile's wizard: the profile of ProfileId (0: a new one of the header's type), read in a
    /// context of its own so that a wizard left unfinished changes nothing, and its settings. The filter and
    /// mapping steps edit the same profile; Save stores it with their values.
    /// </summary>
    public abstract class ProfileHeader
    {
        private readonly string mType;
        private ProfileValues<ProfileHeader> mMappings;

        protected ProfileHeader(string type)
        {
            mType = type;
            ProfileId = 0;
            Filter = new ProfileFilter(this);
        }

        [Browsable(false)]
        public int ProfileId
        {
            get => Profile.Id;
            set => Profile = value == 0
                ? new ImportExportProfile { Type = mType }
                : Asms2DbContext.CreateContext().Set<ImportExportProfile>().Include(x => x.Mappings).Single(x => x.Id == value);
        }

        [Browsable(false)]
        public ImportExportProfile Profile { get; set; }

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

        public bool CreateServiceEndpoint
        {
            get => Profile.CreateServiceEndpoint;
            set => Profile.CreateServiceEndpoint = value;
        }

        public bool IsDisabled
        {
            get => Profile.IsDisabled;
            set => Profile.IsDisabled = value;
        }

        [Browsable(false)]
        public ProfileFilter Filter { get; }

        /// <summary>The mapping step: the column of each property of the entity type.</summary>
        [Browsable(false)]
        public ProfileValues<ProfileHeader> Mappings
        {
            get
            {
                if (mMappings == null)
                {
                    InitMappings();
                }
                return mMappings;
            }
        }

        public void InitMappings()
        {
            mMappings = new ProfileValues<ProfileHeader>(this, GetPropertyNames(), Profile.Mappings.Select(x => new KeyValuePair<string, string>(x.Property, x.Expression)));
        }

        public virtual void Save()
        {
            if (mMappings != null)
            {
                Profile.SetMappings(mMappings.ToDictionary());
            }
            Profile.Save();
        }

        protected virtual IEnumerable<string> GetPropertyNames()
        {
            return ImportExportProfile.GetValueProperties(Profile.GetEntityType()).Select(x => x.Name);
        }
    }

    /// <summary>The step of a profile's wizard that edits the criteria of the rows it takes.</summary>
    public class ProfileFilter
    {
        public ProfileFilter(ProfileHeader header)
        {
            Header = header;
        }

        [Browsable(false)]
        public ProfileHeader Header { get; }

        public string Filter
        {
            get => Header.Profile.Filter;
            set => Header.Profile.Filter = value;
        }
    }

    /// <summary>A step of a profile's wizard that edits one text per name, such as the column that each property takes.</summary>
    public class ProfileValues<THeader>
    {
        private readonly DataTable mTable = new DataTable();

        public ProfileValues(THeader header, IEnumerable<string> names, IEnumerable<KeyValuePair<string, string>> values)
        {
            Header = header;
            foreach (string name in names)
            {
                mTable.Columns.Add(name);
            }
            DataRow row = mTable.Rows.Add();
            foreach (var value in values.Where(x => mTable.Columns.Contains(x.Key)))
            {
                row[value.Key] = value.Value;
            }
        }

        [Browsable(false)]
        public THeader Header { get; }

        public DataRowView Values => mTable.DefaultView[0];

        /// <summary>The names that were given a text, with it.</summary>
        public Dictionary<string, string> ToDictionary()
        {
            DataRow row = mTable.Rows[0];
            return mTable.Columns.Cast<DataColumn>()
                .Where(x => !string.IsNullOrWhiteSpace(row[x] as string))
                .ToDictionary(x => x.ColumnName, x => ((string)row[x]).Trim());
        }
    }
}
