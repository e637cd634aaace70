using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using Sydevan.Data;
using Sydevan.Data.Business;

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
    /// columns carry the names of the entity's properties.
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

        [ForeignKey(nameof(ImportExportMapping.ProfileId))]
        public virtual ICollection<ImportExportMapping> Mappings { get; set; }

        public static ImportExportProfile Load(int id)
        {
            return Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Include(x => x.Mappings).Single(x => x.Id == id);
        }

        /// <summary>The entity type named by EntityType; a property set's id may follow the type name in brackets.</summary>
        public Type GetEntityType()
        {
            string name = EntityType.Split('[')[0];
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException($"Profile {Name}: unknown entity type {EntityType}");
        }

        /// <summary>The id of the property set in brackets after the type name, if any.</summary>
        public int? GetPropertySetId()
        {
            string[] parts = EntityType.Split('[', ']');
            return parts.Length > 1 && int.TryParse(parts[1], out int id) ? id : (int?)null;
        }

        /// <summary>A new entity of the profile's type; a product is of the profile's property set.</summary>
        public BusinessEntity CreateEntity()
        {
            var entity = (BusinessEntity)Activator.CreateInstance(GetEntityType());
            if (entity is Product product && GetPropertySetId() is int typeId)
            {
                product.TypeId = typeId;
            }
            return entity;
        }

        /// <summary>The profile's mappings in their order, else one mapping per name.</summary>
        public IEnumerable<ImportExportMapping> GetMappings(IEnumerable<string> defaultNames)
        {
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
            return Enumerable.Cast<object>(CriteriaFilter.Apply(context.Set(GetEntityType()), Filter)).ToList();
        }

        /// <summary>The entities as a table of the mapped columns.</summary>
        public DataTable ToTable(IEnumerable<object> entities)
        {
            Type type = GetEntityType();
            var mappings = GetMappings(GetValueProperties(type).Select(p => p.Name)).ToList();
            var table = new DataTable(type.Name);
            foreach (ImportExportMapping mapping in mappings)
            {
                table.Columns.Add(mapping.Expression, typeof(object));
            }
            foreach (BusinessEntity entity in entities)
            {
                table.Rows.Add(mappings.Select(m => entity.GetValue<object>(m.Property) ?? DBNull.Value).ToArray());
            }
            return table;
        }

        private static bool IsValueType(Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }
    }
}
