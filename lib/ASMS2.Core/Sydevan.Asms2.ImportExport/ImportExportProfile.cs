using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using ASMS2.Licensing;
using Newtonsoft.Json;
using Sydevan.Asms2.Localization;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2.ImportExport
{
    public enum FileFormat
    {
        None,
        Csv,
        Txt,
        Json,
        Xml
    }

    /// <summary>
    /// An import ("I"), export ("E") or delete ("D") profile: the entity type it works on, the file it
    /// reads or writes and its format (None: an import from the execution's parameters), the filter of
    /// the rows it exports or deletes, and the mapping of properties to file columns. Without mappings,
    /// columns carry the names of the entity's properties. An import's parameters are the values that an import
    /// without file starts from; its watch folder, the folder whose new files it imports by itself.
    /// </summary>
    [Table("ImportExportProfile")]
    public class ImportExportProfile : BusinessEntity
    {
        public ImportExportProfile()
        {
            Mappings = new List<ImportExportMapping>();
        }

        public string Name { get; set; }
        public string Type { get; set; }
        public string EntityType { get; set; }
        public FileFormat Format { get; set; }
        public string FilePath { get; set; }
        public string Filter { get; set; }
        public bool PrintLabels { get; set; }
        public bool IsDisabled { get; set; }
        public bool CreateServiceEndpoint { get; set; }
        public string ConnectionString { get; set; }
        public string TableName { get; set; }
        public string ParameterValues { get; set; }
        public string WatchFolder { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }

        [NotMapped]
        [JsonIgnore]
        public Dictionary<string, string> Parameters
        {
            // Each get builds a new dictionary, so changes to it are kept only when it is assigned
            // back.
            get => ParameterValues == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(ParameterValues);
            // An empty dictionary is stored as null, and reading that back gives an empty
            // dictionary again.
            set => ParameterValues = value.Count == 0 ? null : JsonConvert.SerializeObject(value);
        }

        [ForeignKey(nameof(ImportExportMapping.ProfileId))]
        public virtual ICollection<ImportExportMapping> Mappings { get; set; }

        public static ImportExportProfile Load(int id)
        {
            // Single throws when no profile has that id.
            return Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Include(x => x.Mappings).Single(x => x.Id == id);
        }

        /// <summary>A new profile, not yet saved, of the JSON that ToJson wrote.</summary>
        public static ImportExportProfile FromJson(string json)
        {
            var profile = JsonConvert.DeserializeObject<ImportExportProfile>(json);
            // Ids are zeroed so that saving inserts a new profile and new mappings rather than
            // writing over the ones the JSON came from.
            profile.Id = 0;
            foreach (ImportExportMapping mapping in profile.Mappings)
            {
                mapping.Id = 0;
                mapping.ProfileId = 0;
            }
            return profile;
        }

        public static void SetDisabled(int id, string type)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                // The type must match as well; Single throws when none does.
                ImportExportProfile profile = context.Set<ImportExportProfile>().Single(x => x.Id == id && x.Type == type);
                profile.IsDisabled = true;
                profile.Save();
            }
        }

        /// <summary>Deletes the profile of that id and type with its mappings.</summary>
        public static void Delete(int id, string type)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                // The mappings are loaded so the context tracks them together with the profile it
                // removes.
                context.Set<ImportExportProfile>().Remove(context.Set<ImportExportProfile>().Include(x => x.Mappings).Single(x => x.Id == id && x.Type == type));
                context.SaveChanges();
            }
        }

        /// <summary>The profile with its mappings as JSON.</summary>
        public string ToJson()
        {
            // The mappings are loaded so the JSON holds them. A new profile, or one without a
            // context, is serialized as it is.
            if (Id != 0 && DbContext != null)
            {
                DbContext.Entry(this).Collection(x => x.Mappings).Load();
            }
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>Saves a copy of the profile and its mappings, named as a copy.</summary>
        public ImportExportProfile Copy()
        {
            // The copy comes back with Ids of 0, so its save counts against the licence limit and
            // can throw.
            ImportExportProfile copy = FromJson(ToJson());
            copy.Name += " (copy)";
            copy.Save();
            return copy;
        }

        /// <summary>Saves with the time of the change; a new import or export profile only within the number the licence grants.</summary>
        public override int Save()
        {
            string type = Type;
            // Only new import and export profiles are limited; delete profiles and saves of
            // existing profiles are not.
            if (Id == 0 && (type == "I" || type == "E"))
            {
                int limit = ALX_Validator.NofModule(type == "I" ? "EXT_NOOFIMPORTPROF" : "EXT_NOOFEXPORTPROF");
                // A limit of 0 or less allows no new profile of the type. The count includes
                // disabled profiles.
                if (limit <= 0 || Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Count(x => x.Type == type) >= limit)
                {
                    throw new BusinessException(Languages.GetLocalizedString(type == "I" ? "errorMaxAmountOfImportProfiles" : "errorMaxAmountOfExportProfiles"));
                }
            }
            UpdatedAt = DateTime.Now;
            // CreatedAt is set only on the first save, to the same instant as UpdatedAt.
            CreatedAt = Id == 0 ? UpdatedAt : CreatedAt;
            return base.Save();
        }

        /// <summary>Replaces the mappings: each property takes the column given.</summary>
        public void SetMappings(IEnumerable<KeyValuePair<string, string>> mappings)
        {
            foreach (ImportExportMapping mapping in Mappings.ToList())
            {
                Mappings.Remove(mapping);
                if (mapping.Id != 0)
                {
                    // Mappings already stored are removed from the context, so they are deleted
                    // rather than only unlinked; unsaved ones are just dropped.
                    DbContext.Set<ImportExportMapping>().Remove(mapping);
                }
            }
            foreach (var mapping in mappings)
            {
                Mappings.Add(new ImportExportMapping { Property = mapping.Key, Expression = mapping.Value });
            }
        }

        /// <summary>The entity type named by EntityType; a property set's id may follow the type name in brackets.</summary>
        public Type GetEntityType()
        {
            // "Product[12]" gives "Product". Assembly.GetType needs the namespace-qualified name,
            // and the method throws when no loaded assembly has the type.
            string name = EntityType.Split('[')[0];
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException($"Profile {Name}: unknown entity type {EntityType}");
        }

        /// <summary>The id of the property set in brackets after the type name, if any.</summary>
        public int? GetPropertySetId()
        {
            string[] parts = EntityType.Split('[', ']');
            // "Product[12]" splits into "Product", "12" and "", which gives 12. A name without
            // brackets, or with no number in them, gives null.
            return parts.Length > 1 && int.TryParse(parts[1], out int id) ? id : (int?)null;
        }

        /// <summary>A new entity of the profile's type; a product is of the profile's property set.</summary>
        public BusinessEntity CreateEntity()
        {
            var entity = (BusinessEntity)Activator.CreateInstance(GetEntityType());
            // Only a product takes the set's id, as its TypeId.
            if (entity is Product product && GetPropertySetId() is int typeId)
            {
                product.TypeId = typeId;
            }
            return entity;
        }

        /// <summary>The profile's mappings in their order, else one mapping per name.</summary>
        public IEnumerable<ImportExportMapping> GetMappings(IEnumerable<string> defaultNames)
        {
            // Mappings are ordered by Id. Default mappings give each name its own column of the
            // same name.
            return Mappings.Count > 0
                ? Mappings.OrderBy(x => x.Id)
                : defaultNames.Select(x => new ImportExportMapping { Property = x, Expression = x });
        }

        /// <summary>The stored, writable properties of plain values of an entity type.</summary>
        public static IEnumerable<PropertyInfo> GetValueProperties(Type type)
        {
            return Context.GetRules(type).GetDefinedProperties().Where(p => IsValueType(p.PropertyType));
        }

        public List<object> SelectRows(DbContext context)
        {
            // The profile's Filter selects the rows, and they are all loaded.
            return Enumerable.Cast<object>(CriteriaFilter.Apply(context.Set(GetEntityType()), Filter).Rewrite()).ToList();
        }

        /// <summary>The entities as a table of the mapped columns.</summary>
        public DataTable ToTable(IEnumerable<object> entities)
        {
            Type type = GetEntityType();
            var mappings = GetMappings(GetValueProperties(type).Select(p => p.Name)).ToList();
            var table = new DataTable(type.Name);
            foreach (ImportExportMapping mapping in mappings)
            {
                // Columns are named by the mappings' expressions and typed as object.
                table.Columns.Add(mapping.Expression, typeof(object));
            }
            foreach (BusinessEntity entity in entities)
            {
                // Values are read by the mapped property, with null stored as DBNull. Each entity
                // must be a BusinessEntity, or the cast throws.
                table.Rows.Add(mappings.Select(m => entity.GetValue<object>(m.Property) ?? DBNull.Value).ToArray());
            }
            return table;
        }

        private static bool IsValueType(Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            // Nullable types are unwrapped, so int?, enums, string, decimal and DateTime are kept,
            // while Guid and TimeSpan, which are not primitive, are not.
            return underlying.IsPrimitive || underlying.IsEnum || underlying == typeof(string) || underlying == typeof(decimal) || underlying == typeof(DateTime);
        }
    }
}
