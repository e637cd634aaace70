using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;

namespace ASMS2.BO
{
    /// <summary>
    /// A stored property of a property set: one column of the set's table.
    /// A property that references another property set holds that set's row id.
    /// </summary>
    [Table("Property")]
    public partial class Property : BusinessEntity
    {
        public int PropertySetId { get; set; }
        public string Name { get; set; }
        public string DBColumnName { get; set; }

        /// <summary>Name of the column's .NET type, e.g. System.Int32.</summary>
        public string TypeName { get; set; }

        public int SeqNb { get; set; }
        public bool IsLookup { get; set; }
        public int? LookupTableId { get; set; }
        public int? ReferencedPropertySetId { get; set; }
        public string DefaultValueExpression { get; set; }

        [NotMapped]
        public Type NetType => IsPropertySet ? typeof(int) : System.Type.GetType(TypeName ?? "") ?? typeof(string);

        [NotMapped]
        public bool IsPropertySet => ReferencedPropertySetId.HasValue;

        /// <summary>The property's label per language.</summary>
        [NotMapped]
        public Dictionary<string, string> UILabels { get; } = new Dictionary<string, string>();

        [NotMapped]
        public bool HasDefaultValue => !string.IsNullOrWhiteSpace(DefaultValueExpression);

        [NotMapped]
        public PropertySet ParentPropertySet => PropertySets.Get(PropertySetId);

        [NotMapped]
        public PropertySet ReferencedPropertySet
        {
            get => ReferencedPropertySetId.HasValue ? PropertySets.Get(ReferencedPropertySetId.Value) : null;
            set => ReferencedPropertySetId = value?.Id;
        }

        /// <summary>The property's label in the current language; its name when it has none.</summary>
        public string GetDisplayName()
        {
            string label = Id == 0 ? null : CacheFactory.Get<Sydevan.Asms2.Translation>()
                .Where(x => x.LanguageCd == Translation.CURRENT_LANGUAGE && x.FKId == Id && x.Type == "Property")
                .Select(x => x.Label)
                .FirstOrDefault();
            return string.IsNullOrEmpty(label) ? Name : label;
        }
    }
}
