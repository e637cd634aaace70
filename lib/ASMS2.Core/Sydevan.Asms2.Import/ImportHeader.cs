using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using ASMS2.BL;
using ASMS2.BO;
using Sydevan.Asms2.ImportExport;

namespace Sydevan.Asms2.Import
{
    /// <summary>
    /// The first step of an import profile's wizard: its settings, the file it reads, and whether it has parameters
    /// (the values that an import without file starts from) and a filter of the source rows. The later steps
    /// edit those, the mappings and the automatic import.
    /// </summary>
    public class ImportHeader : ProfileHeader
    {
        private bool? mHasParameters;
        private bool? mHasFilter;

        public ImportHeader() : base("I")
        {
        }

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

        public bool PrintLabels
        {
            get => Profile.PrintLabels;
            set => Profile.PrintLabels = value;
        }

        public bool HasParameters
        {
            get => mHasParameters ?? Profile.Parameters.Any();
            set => mHasParameters = value;
        }

        public bool HasFilter
        {
            get => mHasFilter ?? !string.IsNullOrEmpty(Profile.Filter);
            set => mHasFilter = value;
        }

        /// <summary>Whether the import reads a file; without one, it reads the values of its parameters.</summary>
        [Browsable(false)]
        public bool HasDataSource
        {
            get => Format != FileFormat.None;
            set => Format = value ? Format : FileFormat.None;
        }

        /// <summary>The columns the import reads from its file.</summary>
        [Browsable(false)]
        public IEnumerable<string> SourceColumns => HasDataSource ? Profile.GetMappings(GetPropertyNames()).Select(x => x.Expression) : Enumerable.Empty<string>();

        [Browsable(false)]
        public ProfileValues<ProfileHeader> Parameters { get; private set; }

        [Browsable(false)]
        public AutomatizationSettings AutomatizationSettings { get; private set; }

        public void InitParameters()
        {
            Parameters = new ProfileValues<ProfileHeader>(this, GetPropertyNames(), Profile.Parameters);
        }

        public void InitAutomatizationSettings()
        {
            AutomatizationSettings = new AutomatizationSettings(Profile);
        }

        public override void Save()
        {
            Profile.Parameters = !HasParameters ? new Dictionary<string, string>() : Parameters?.ToDictionary() ?? Profile.Parameters;
            Profile.Filter = HasFilter ? Profile.Filter : null;
            base.Save();
        }

        /// <summary>The columns of an import of the profile: the values of its entity and of its property set.</summary>
        internal static IEnumerable<string> GetColumns(ImportExportProfile profile)
        {
            int? propertySetId = profile.GetPropertySetId();
            var parameters = new ImportParameters(profile, propertySetId.HasValue ? PropertySets.Get(propertySetId.Value) : null);
            return parameters.ToTable().Columns.Cast<DataColumn>().Select(x => x.ColumnName);
        }

        protected override IEnumerable<string> GetPropertyNames()
        {
            return GetColumns(Profile);
        }
    }

    /// <summary>The step of an import profile's wizard that sets its automatic import: the folder whose new files it imports.</summary>
    public class AutomatizationSettings
    {
        private readonly ImportExportProfile mProfile;

        public AutomatizationSettings(ImportExportProfile profile)
        {
            mProfile = profile;
        }

        public string WatchFolder
        {
            get => mProfile.WatchFolder;
            set => mProfile.WatchFolder = value;
        }
    }
}
