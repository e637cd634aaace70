using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.BO.Validation;
using Sydevan.Asms2;
using Sydevan.Data.Cache;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        /// <summary>Replaces the property's stored validations (Required, Range, Length, Pattern, Script) with its Validators.</summary>
        public static void SaveValidations(Property property)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                // Only rules of the five validator kinds are removed; the property's other stored
                // rules stay.
                context.ValidationRules.RemoveRange(context.ValidationRules.Where(x => x.PropertyId == property.Id && ValidatorRules.Contains(x.Type)));
                context.ValidationRules.AddRange(property.Validators.Select(x => RuleOf(property, x)));
                context.SaveChanges();
            }
            // Called after the save, so the cache rereads the new rules.
            CacheFactory.Invalidate<ValidationRule>();
        }

        public static void InvalidateCachedProperty(int id)
        {
            CacheFactory.Invalidate<Property>();
        }

        /// <summary>The properties of a product type, its base types' among them.</summary>
        public static List<Property> GetProductTypeProperties(int productTypeId)
        {
            return PropertySets.Get(productTypeId).MergedWithBase.Properties.ToList();
        }

        /// <summary>
        /// Must match the validator class names less "Validator", since RuleOf stores that as the
        /// Type.
        /// </summary>
        internal static readonly string[] ValidatorRules = { "Required", "Range", "Length", "Pattern", "Script" };

        /// <summary>
        /// The stored rule of the property's validator: its kind (Required, Range, …) and its text, From;To of a range,
        /// Min;Max of a length, the pattern or the script.
        /// </summary>
        internal static ValidationRule RuleOf(Property property, BaseValidator validator)
        {
            // RangeValidator is stored as "Range". A length of Min 2 and Max 10 is stored as
            // "2;10". Required and other validators get an empty rule.
            return new ValidationRule
            {
                PropertyId = property.Id,
                TypeId = property.PropertySetId,
                Type = validator.GetType().Name.Replace("Validator", ""),
                Rule = validator switch
                {
                    RangeValidator range => range.From + ";" + range.To,
                    LengthValidator length => length.Min.ToString(CultureInfo.InvariantCulture) + ";" + length.Max.ToString(CultureInfo.InvariantCulture),
                    PatternValidator pattern => pattern.Pattern,
                    ScriptValidator script => script.Script,
                    _ => ""
                }
            };
        }
    }
}
