/*
 * Lists and edits the properties of a property set. PropertyView.GetProperties flattens the set
 * merged with its base sets into grid rows. PropertyEdit.Get builds an editable copy of a stored
 * property. It first refuses the names of the other properties of that merged set, then copies the
 * stored fields, rebuilds the validation fields from the property's ValidationRule rows through
 * LoadRule, and gives one label per application language. Through IDataErrorInfo, a refused name
 * shows as an error on Name alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using ASMS2.BL;
using ASMS2.BO;
using Sydevan.Data.Cache;

namespace Sydevan.Asms2.DataModelling
{
    /// <summary>A property of a set as the grid of the data modelling lists it.</summary>
    public class PropertyView
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string DBColumnName { get; set; }

        public int SeqNb { get; set; }

        /// <summary>The set that holds the property: the listed set or one it extends.</summary>
        public string PropertySet { get; set; }

        /// <summary>The properties of the set, its base sets' first.</summary>
        public static IEnumerable<PropertyView> GetProperties(int propertySetId)
        {
            // Each property's PropertySetId names the set that holds it, so inherited properties
            // show their base set's name, or null when the cache has no such set.
            return PropertySets.Get(propertySetId).MergedWithBase.Properties.Select(x => new PropertyView
            {
                Id = x.Id,
                Name = x.Name,
                Type = x.Type,
                DBColumnName = x.DBColumnName,
                SeqNb = x.SeqNb,
                PropertySet = CacheFactory.Get<PropertySetTable>(x.PropertySetId)?.Name
            });
        }
    }

    /// <summary>
    /// Edits a property of a set with its validations and labels; a name that another property of the
    /// set (or of its base sets) has is refused.
    /// </summary>
    public class PropertyEdit : IDataErrorInfo
    {
        /// <summary>
        /// Compared ignoring case, so "Weight" is refused once "weight" is taken.
        /// </summary>
        private readonly HashSet<string> mInvalidNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        [Browsable(false)]
        public int Id { get; set; }

        /// <summary>Whether the property belongs to the edited set itself (not to a set it extends).</summary>
        [Browsable(false)]
        public bool CanEdit { get; set; }

        [Required]
        public string Name { get; set; }

        public string Type { get; set; } = "string";

        public int? SeqNb { get; set; }

        public string Expression { get; set; }

        public string DefaultValue { get; set; }

        public string HideExpression { get; set; }

        public string ReadOnlyExpression { get; set; }

        public string DefaultFolder { get; set; }

        public string FileFilter { get; set; }

        public string UniqueGroups { get; set; }

        public int? Precision { get; set; }

        public int? ReferencedPropertySetId { get; set; }

        public int? LookupTableId { get; set; }

        public bool Required { get; set; }

        public decimal? MinValue { get; set; }

        public decimal? MaxValue { get; set; }

        public int? MinLength { get; set; }

        public int? MaxLength { get; set; }

        public string RegularExpression { get; set; }

        public string ValidationExpression { get; set; }

        public List<LabelTranslation> Translations { get; set; } = new List<LabelTranslation>();

        /// <summary>
        /// A null Name is looked up as the empty string; the message appears only when the current
        /// Name is refused.
        /// </summary>
        public string Error => mInvalidNames.Contains(Name ?? "") ? $"A property {Name} already exists" : null;

        /// <summary>
        /// Only the Name column carries an error; every other column reports none.
        /// </summary>
        public string this[string columnName] => columnName == nameof(Name) ? Error : null;

        /// <summary>Refuses the name from now on.</summary>
        public void AddInvalidName(string name)
        {
            mInvalidNames.Add(name);
        }

        /// <summary>The property of that id (a new one when not above 0) of the set.</summary>
        public static PropertyEdit Get(int id, int propertySetId)
        {
            // CanEdit starts true so that a new property, with nothing stored, can be edited.
            var edit = new PropertyEdit { Id = id, CanEdit = true };
            // The edited property's own id is left out so its current name stays allowed; every
            // other name in the set and its base sets is refused.
            foreach (Property other in PropertySets.Get(propertySetId).MergedWithBase.Properties.Where(x => x.Id != id))
            {
                edit.AddInvalidName(other.Name);
            }
            // An id of 0 or below means a new property, so the cache is not read.
            Property property = id > 0 ? CacheFactory.Get<Property>(id) : null;
            Dictionary<string, string> labels = new Dictionary<string, string>();
            if (property != null)
            {
                // A property inherited from a base set has another PropertySetId, which makes it
                // read-only here.
                edit.CanEdit = property.PropertySetId == propertySetId;
                edit.Name = property.Name;
                edit.Type = property.Type;
                edit.SeqNb = property.SeqNb;
                edit.Expression = property.Formula;
                edit.DefaultValue = property.DefaultValueExpression;
                edit.HideExpression = property.HideCondition;
                edit.ReadOnlyExpression = property.ReadOnlyCondition;
                edit.DefaultFolder = property.DefaultFolder;
                edit.FileFilter = property.FileFilter;
                edit.UniqueGroups = property.UniqueGroups;
                edit.Precision = property.Decimals;
                edit.ReferencedPropertySetId = property.ReferencedPropertySetId;
                edit.LookupTableId = property.LookupTableId;
                // Each stored rule sets its own fields, so a property with several rules gets all
                // of them.
                foreach (ValidationRule rule in CacheFactory.Get<ValidationRule>().Where(x => x.PropertyId == id))
                {
                    edit.LoadRule(rule.Type, rule.Rule);
                }
                // A second label with the same LanguageCd for this property would make
                // ToDictionary throw.
                labels = CacheFactory.Get<Translation>().Where(x => x.FKId == id && x.Type == "Property").ToDictionary(x => x.LanguageCd, x => x.Label);
            }
            // USED_LANGUAGES wins when set; a language with no stored label gets a null Label.
            edit.Translations = (ASMS2.BO.Translation.USED_LANGUAGES ?? ASMS2.BO.Translation.APP_LANGUAGES)
                .Select(l => new LabelTranslation { Language = l.ShortName, Label = labels.TryGetValue(l.ShortName, out string label) ? label : null })
                .ToList();
            return edit;
        }

        /// <summary>Takes a stored validation (as ClientServiceManager.SaveValidations writes it).</summary>
        internal void LoadRule(string type, string rule)
        {
            // A null rule is read as empty, which gives one empty bound; bounds are separated by
            // ';', as in "0;100".
            string[] bounds = (rule ?? "").Split(';');
            // An unknown type leaves the edit unchanged.
            switch (type)
            {
                case "Required":
                    Required = true;
                    break;
                case "Range":
                    // Either bound may be empty. "5;" gives MinValue 5 and no MaxValue, ";10"
                    // gives no MinValue and MaxValue 10, and "" gives neither. Invariant culture
                    // makes "2.5" parse the same on every machine.
                    MinValue = bounds[0].Length == 0 ? (decimal?)null : decimal.Parse(bounds[0], CultureInfo.InvariantCulture);
                    MaxValue = bounds.Length < 2 || bounds[1].Length == 0 ? (decimal?)null : decimal.Parse(bounds[1], CultureInfo.InvariantCulture);
                    break;
                case "Length":
                    // Both bounds are needed: "2;50" gives 2 and 50, while an empty bound throws a
                    // FormatException and a missing one an IndexOutOfRangeException.
                    MinLength = int.Parse(bounds[0], CultureInfo.InvariantCulture);
                    MaxLength = int.Parse(bounds[1], CultureInfo.InvariantCulture);
                    break;
                case "Pattern":
                    // Pattern and Script keep the whole rule text, including any ';' in it.
                    RegularExpression = rule;
                    break;
                case "Script":
                    ValidationExpression = rule;
                    break;
            }
        }
    }
}
