/*
 * Previews an import profile as entities without saving them. Assigning ImportProfileId or Profile
 * rebuilds Parameters from the profile and its property set, so edits to Parameters must come
 * after the profile is chosen. Preview takes either the source file or the one-row parameter table
 * and keeps the rows that the profile's filter accepts. It passes each kept row to ToRow, which
 * copies the mapped cells onto an entity through ToPropertyValue and records the first failure on
 * the row instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.Common;
using DevExpress.Data.Filtering;
using Sydevan.Asms2.ImportExport;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Import
{
    /// <summary>
    /// Runs an import profile: reads the source file (or the parameters) and previews each row as an
    /// entity of the profile's type: a new one, or the prototype when there is one (the import edits it).
    /// A profile's filter keeps the source rows that meet it.
    /// </summary>
    public class ImportExecution
    {
        private ImportExportProfile mProfile;

        /// <summary>When set, only the profiles whose entity type starts with it are offered.</summary>
        [Browsable(false)]
        public string EntityTypePrefix { get; set; }

        /// <summary>When set, no profiles are offered: the execution runs the one it is given.</summary>
        [Browsable(false)]
        public bool ProfilesHidden { get; set; }

        /// <summary>When set, the import edits the prototype with the parameters' values and reads no source file.</summary>
        [Browsable(false)]
        public bool PrototypeOnly { get; set; }

        public int? ImportProfileId
        {
            get => Profile?.Id;
            set => Profile = value.HasValue ? ImportExportProfile.Load(value.Value) : null;
        }

        /// <summary>
        /// Returns null rather than an empty query when ProfilesHidden is set; otherwise it returns
        /// the enabled profiles of type "I", ordered by name.
        /// </summary>
        public IQueryable<ImportExportProfile> ImportProfiles
        {
            get
            {
                if (ProfilesHidden)
                {
                    return null;
                }
                string prefix = EntityTypePrefix;
                return Asms2DbContext.GetThreadContext().Set<ImportExportProfile>()
                    .Where(x => x.Type == "I" && !x.IsDisabled && (prefix == null || x.EntityType.StartsWith(prefix)))
                    .OrderBy(x => x.Name);
            }
        }

        [Browsable(false)]
        public ImportExportProfile Profile
        {
            get => mProfile;
            set
            {
                mProfile = value;
                int? propertySetId = value?.GetPropertySetId();
                Parameters = value == null ? null : new ImportParameters(value, propertySetId.HasValue ? PropertySets.Get(propertySetId.Value) : null);
            }
        }

        public ImportParameters Parameters { get; private set; }

        /// <summary>The import profiles of components.</summary>
        public static IQueryable<ImportExportProfile> GetComponentProfiles()
        {
            // The trailing "[" keeps out entity types whose names merely begin with the same class
            // name.
            return new ImportExecution { EntityTypePrefix = typeof(ASMS2.Component).FullName + "[" }.ImportProfiles;
        }

        public ImportResults Preview()
        {
            Type type = Profile.GetEntityType();
            // Needs Profile set. A file is read only when PrototypeOnly is off and the format is
            // not None; otherwise the parameters' single row is the source.
            DataTable source = !PrototypeOnly && Parameters.HasSourceFile() ? ImportExportFile.Read(Parameters.SourceFile, Profile.Format) : Parameters.ToTable();
            // Find gives null for an unknown id, and each row then gets a new entity.
            var prototype = Parameters.PrototypeId.HasValue
                ? (BusinessEntity)Asms2DbContext.GetThreadContext().Set(type).Find(Parameters.PrototypeId.Value)
                : null;
            var columns = source.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            var names = ImportExportProfile.GetValueProperties(type).Select(p => p.Name)
                .Union(Parameters.ToTable().Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Only names that are both an entity value or parameter column and a source column are
            // passed to GetMappings.
            var mappings = Profile.GetMappings(names.Where(columns.Contains)).ToList();
            CriteriaOperator filter = CriteriaOperator.Parse(Profile.Filter);
            // A row is kept only when the filter evaluates to boolean true, with DBNull cells read
            // as null; a null filter keeps every row. With a prototype, every row gets that one
            // instance, so later rows write over it.
            return new ImportResults(source.Rows.Cast<DataRow>()
                .Where(r => filter is null || true.Equals(filter.Evaluate(c => r[c] == DBNull.Value ? null : r[c])))
                .Select(r => ToRow(r, prototype ?? Profile.CreateEntity(), mappings)).ToList());
        }

        /// <summary>
        /// A DBNull cell leaves the property as it was, which keeps a prototype's value. The first
        /// failing mapping is logged, named in ErrorMessage and stops the loop: earlier mappings
        /// stay applied and later ones are skipped.
        /// </summary>
        internal static ImportRow ToRow(DataRow source, BusinessEntity entity, List<ImportExportMapping> mappings)
        {
            var row = new ImportRow { Entity = entity };
            Type type = entity.GetType();
            foreach (ImportExportMapping mapping in mappings)
            {
                try
                {
                    object value = source[mapping.Expression];
                    if (value == DBNull.Value)
                    {
                        continue;
                    }
                    PropertyInfo property = type.GetProperty(mapping.Property);
                    if (property != null)
                    {
                        property.SetValue(entity, ToPropertyValue(value, property.PropertyType));
                    }
                    else if (entity is Product product)
                    {
                        // A Product that lacks the property stores the raw cell, unconverted, in
                        // Values under the mapped name.
                        product.Values[mapping.Property] = value;
                    }
                    else
                    {
                        throw new InvalidOperationException($"{type.Name} has no property {mapping.Property}");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    row.ErrorMessage = $"{mapping.Expression}: {ex.Message}";
                    break;
                }
            }
            return row;
        }

        private static object ToPropertyValue(object value, Type propertyType)
        {
            // Convert.ChangeType cannot target Nullable<T>, so an int? property is converted as
            // int.
            Type type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (type.IsEnum)
            {
                // Text matches member names case-insensitively, e.g. "active" gives Active; a
                // number gives the member with that value.
                return value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, value);
            }
            // Invariant culture reads "3.5" as 3.5 on every machine.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
