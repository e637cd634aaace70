using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ASMS2.BL;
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
        public int? LookupTableId { get; set; }
        public int? ReferencedPropertySetId { get; set; }
        public string DefaultValueExpression { get; set; }

        /// <summary>Expression whose result is the property's value.</summary>
        public string Formula { get; set; }

        /// <summary>Expression over the row: true hides the property's field.</summary>
        public string HideCondition { get; set; }

        /// <summary>Expression over the row: true makes the property's field read only.</summary>
        public string ReadOnlyCondition { get; set; }

        /// <summary>The column a saved property gets: P{Id}_{Name}.</summary>
        [NotMapped]
        public string ColumnName => "P" + Id + "_" + Name;

        [NotMapped]
        public Type NetType => IsPropertySet ? typeof(int) : System.Type.GetType(TypeName ?? "") ?? typeof(string);

        [NotMapped]
        public bool IsPropertySet => ReferencedPropertySetId.HasValue;

        /// <summary>Whether the property's values are items of its look-up table.</summary>
        [NotMapped]
        public bool IsLookup => LookupTableId.HasValue;

        [NotMapped]
        public bool IsFormula => !string.IsNullOrWhiteSpace(Formula);

        [NotMapped]
        public bool HasHideCondition => !string.IsNullOrWhiteSpace(HideCondition);

        [NotMapped]
        public bool HasReadOnlyCondition => !string.IsNullOrWhiteSpace(ReadOnlyCondition);

        [NotMapped]
        public bool IsNumeric => !IsPropertySet && System.Type.GetTypeCode(Nullable.GetUnderlyingType(NetType) ?? NetType) is >= TypeCode.SByte and <= TypeCode.Decimal;

        [NotMapped]
        public bool IsBoolean => (Nullable.GetUnderlyingType(NetType) ?? NetType) == typeof(bool);

        /// <summary>The property (of a set's type) whose referenced set holds this one, when shown within it.</summary>
        [NotMapped]
        public Property InnerProperty { get; set; }

        /// <summary>The property's label per language.</summary>
        [NotMapped]
        public Dictionary<string, string> UILabels { get; } = new Dictionary<string, string>();

        [NotMapped]
        public bool HasDefaultValue => !string.IsNullOrWhiteSpace(DefaultValueExpression);

        [NotMapped]
        public int ParentPropertySetId => PropertySetId;

        [NotMapped]
        public PropertySet ParentPropertySet => PropertySets.Get(PropertySetId);

        [NotMapped]
        public PropertySet ReferencedPropertySet
        {
            get => ReferencedPropertySetId.HasValue ? PropertySets.Get(ReferencedPropertySetId.Value) : null;
            set => ReferencedPropertySetId = value?.Id;
        }

        /// <summary>
        /// Reads a column name P{id}_{name} or P{outer id}x{id}_{name} (a property of a set referenced by the outer
        /// property); outerId is 0 for the first form. False for any other name.
        /// </summary>
        public static bool ExtractIdAndName(string column, out int id, out string name, out int outerId)
        {
            Match match = Regex.Match(column ?? "", @"^P(?:(\d+)x)?(\d+)_(.+)$", RegexOptions.IgnoreCase);
            outerId = match.Groups[1].Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
            id = match.Success ? int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
            name = match.Success ? match.Groups[3].Value : null;
            return match.Success;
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
