using ASMS2.BO;
using ASMS2.ClientSVC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Core;
using System.Windows;

namespace ASMS2.UI
{
    /// <summary>
    /// Rules are dictionaries loaded from "ValidationRules". Initialize must run before any other
    /// member, because Validations stays null until then. Validate returns null for a valid value
    /// and the formatted message otherwise.
    /// </summary>
    public class ValidationManager
    {
        public static ObservableCollection<Dictionary<string, object>> Validations { get; set; }
        public static Dictionary<string, object> CacheValidationRulesListQuery { get; set; }

        public static void Initialize()
        {
            // Resetting here also drops every list-query result cached by an earlier Initialize.
            CacheValidationRulesListQuery = new Dictionary<string, object>();
            Validations = ClientServiceManager.GetDataList("ValidationRules");
        }
        /// <summary>
        /// Prefers a rule whose TypeId matches or is null. It then falls back to any rule for the
        /// property, whatever its TypeId. Among duplicates the first in list order wins. A
        /// propertyId of 0 never matches.
        /// </summary>
        public static Dictionary<string, object> GetValidation(int propertyId, int typeId)
        {
            if (propertyId == 0) return null;
            Dictionary<string, object> validation = null;
            if (typeId != 0)
            {
                validation = Validations.Where(s => (s["TypeId"] == null || s["TypeId"].Equals(typeId)) && s["PropertyId"] != null && s["PropertyId"].Equals(propertyId)).FirstOrDefault();
            }
            if (validation == null)
            {
                validation = Validations.Where(s => (s["PropertyId"] != null && s["PropertyId"].Equals(propertyId))).FirstOrDefault();
            }
            if (validation != null)
            {
                return validation;
            }
            return null;
        }

        /// <summary>
        /// Compares the string forms of Id, so a stored Id of any numeric type matches.
        /// </summary>
        public static string Validate(int validationRuleId, object value)
        {
            Dictionary<string, object> validation = Validations.Where(s => s["Id"].ToString() == validationRuleId.ToString()).FirstOrDefault();
            // A rule with no MessageId, an unknown Type or an unparsable range returns null, which
            // means the value passes.
            if (validation == null || validation.Count == 0) return null;
            if (validation["MessageId"] == null) return null;
            if (validation["Type"].ToString() == "List")
            {
                if (validation["ValidationRule"] == null) return null;
                // Spaces are removed from both the rule and the value, and a null value becomes
                // "". For example, rule "A; B" accepts " B". The comparison stays case-sensitive.
                string[] list = validation["ValidationRule"].ToString().Replace(" ", "").Split(';');
                if (value == null) value = "";
                if (list.Contains(value.ToString().Replace(" ", ""))) return null;
                // The message lists the raw rule with each ";" turned into ", ". For example,
                // "A;B;C" becomes "A, B, C".
                return GetMessageDescription(validation, validation["ValidationRule"].ToString().Replace(";", ", "));
            }
            else
            {
                int intValue = 0;
                int minRow = 0;
                int maxRow = 0;
                if (validation["Type"].ToString() == "RangeInt")
                {
                    // The rule must be exactly "min;max". The bounds are inclusive, so "1;10"
                    // accepts 1 and 10 and rejects 0 and 11. A null or non-integer value fails.
                    string[] ranges = validation["ValidationRule"].ToString().Split(';');
                    if (ranges.Count() != 2) return null;
                    if (!Int32.TryParse(ranges[0], out minRow)) return null;
                    if (!Int32.TryParse(ranges[1], out maxRow)) return null;
                    if (value == null) return GetMessageDescription(validation, minRow.ToString(), maxRow.ToString());
                    if (!Int32.TryParse(value.ToString(), out intValue)) return GetMessageDescription(validation, minRow.ToString(), maxRow.ToString());
                    if (intValue >= minRow && intValue <= maxRow) return null;
                    return GetMessageDescription(validation, minRow.ToString(), maxRow.ToString());
                }
                float floatValue = 0f;
                float minFRow = 0f;
                float maxFRow = 0f;
                if (validation["Type"].ToString() == "RangeFloat")
                {
                    // float.TryParse uses the current culture, so whether "1.5" or "1,5" parses
                    // depends on the machine's settings.
                    string[] ranges = validation["ValidationRule"].ToString().Split(';');
                    if (ranges.Count() != 2) return null;
                    if (!float.TryParse(ranges[0], out minFRow)) return null;
                    if (!float.TryParse(ranges[1], out maxFRow)) return null;
                    if (value == null) return GetMessageDescription(validation, minFRow.ToString(), maxFRow.ToString());
                    if (!float.TryParse(value.ToString(), out floatValue)) return GetMessageDescription(validation, minFRow.ToString(), maxFRow.ToString());
                    if (floatValue >= minFRow && floatValue <= maxFRow) return null;
                    return GetMessageDescription(validation, minFRow.ToString(), maxFRow.ToString());
                }
                if (validation["Type"].ToString() == "Query")
                {
                    if (validation["ValidationRule"] == null) return null;
                    // A null value is not sent to the server and passes.
                    if (value == null) return null;
                    if (GetValidationRuleQuery(Convert.ToInt32(validation["Id"].ToString()), value.ToString()))
                        return null;
                    return GetMessageDescription(validation, validation["ValidationRule"].ToString().Replace(";", ", "));
                }
            }
            return null;
        }

        /// <summary>
        /// Same checks as the rule-id overload, but the rule is chosen through GetValidation.
        /// </summary>
        public static string Validate(int propertyId, int typeId, object value)
        {
            Dictionary<string, object> validation = GetValidation(propertyId, typeId);
            if (validation == null || validation.Count == 0) return null;
            if (validation["MessageId"] == null) return null;
            if (validation["Type"].ToString() == "List")
            {
                if (validation["ValidationRule"] == null) return null;
                string[] list = validation["ValidationRule"].ToString().Replace(" ", "").Split(';');
                if (value == null) value = "";
                if (list.Contains(value.ToString().Replace(" ", ""))) return null;
                return GetMessageDescription(validation, validation["ValidationRule"].ToString().Replace(";", ", "));
            }
            else
            {
                int intValue = 0;
                int minRow = 0;
                int maxRow = 0;
                if (validation["Type"].ToString() == "RangeInt")
                {
                    string[] ranges = validation["ValidationRule"].ToString().Split(';');
                    if (ranges.Count() != 2) return null;
                    if (!Int32.TryParse(ranges[0], out minRow)) return null;
                    if (!Int32.TryParse(ranges[1], out maxRow)) return null;
                    if (value == null) return GetMessageDescription(validation, minRow.ToString(), maxRow.ToString());
                    if (!Int32.TryParse(value.ToString(), out intValue)) return GetMessageDescription(validation, minRow.ToString(), maxRow.ToString());
                    if (intValue >= minRow && intValue <= maxRow) return null;
                    return GetMessageDescription(validation, minRow.ToString(), maxRow.ToString());
                }
                float floatValue = 0f;
                float minFRow = 0f;
                float maxFRow = 0f;
                if (validation["Type"].ToString() == "RangeFloat")
                {
                    string[] ranges = validation["ValidationRule"].ToString().Split(';');
                    if (ranges.Count() != 2) return null;
                    if (!float.TryParse(ranges[0], out minFRow)) return null;
                    if (!float.TryParse(ranges[1], out maxFRow)) return null;
                    if (value == null) return GetMessageDescription(validation, minFRow.ToString(), maxFRow.ToString());
                    if (!float.TryParse(value.ToString(), out floatValue)) return GetMessageDescription(validation, minFRow.ToString(), maxFRow.ToString());
                    if (floatValue >= minFRow && floatValue <= maxFRow) return null;
                    return GetMessageDescription(validation, minFRow.ToString(), maxFRow.ToString());
                }
                if (validation["Type"].ToString() == "Query")
                {
                    if (validation["ValidationRule"] == null) return null;
                    if (value == null) return null;
                    if (GetValidationRuleQuery(Convert.ToInt32(validation["Id"].ToString()), value.ToString()))
                        return null;
                    return GetMessageDescription(validation, validation["ValidationRule"].ToString().Replace(";", ", "));
                }
            }
            return null;
        }

        public static List<string> GetValidationRuleList(int validationRuleId)
        {
            if (validationRuleId == 0) return null;
            Dictionary<string, object> validation = null;
            // Equals on boxed values matches only when the stored Id is an int.
            validation = Validations.Where(s => s["Id"].Equals(validationRuleId)).FirstOrDefault();
            // Type is upper-cased here, so "list" also matches. Items keep their spaces, unlike in
            // Validate.
            if (validation != null && validation["Type"].ToString().ToUpper() == "LIST")
                return validation["ValidationRule"].ToString().Split(';').ToList();
            return null;
        }
        /// <summary>
        /// Results are cached per rule id as a string key. Only LISTQUERY rules are fetched and
        /// cached, so other ids return null on every call.
        /// </summary>
        public static List<Code> GetValidationRuleListQuery(int validationRuleId)
        {
            if (validationRuleId == 0) return null;
            if (CacheValidationRulesListQuery.ContainsKey(validationRuleId.ToString())) return CacheValidationRulesListQuery[validationRuleId.ToString()] as List<Code>;
            Dictionary<string, object> validation = null;
            validation = Validations.Where(s => s["Id"].Equals(validationRuleId)).FirstOrDefault();
            if (validation != null && validation["Type"].ToString().ToUpper() == "LISTQUERY")
            {
                // ValidationRule is passed as the query text to ClientServiceManager.GetData.
                BindingList list = ClientServiceManager.GetData(validation["ValidationRule"].ToString(), 0);
                var codelist = new List<Code>();
                foreach (BindingRow row in list)
                {
                    codelist.Add(new Code(row));
                }
                CacheValidationRulesListQuery[validationRuleId.ToString()] = codelist;
                {
                    return codelist;
                }
            }
            return null;
        }
        public static bool GetValidationRuleQuery(int validationRuleId, string propertyValue)
        {
            if (validationRuleId == 0) return false;
            Dictionary<string, object> validation = null;
            validation = Validations.Where(s => s["Id"].Equals(validationRuleId)).FirstOrDefault();
            if (validation != null && validation["Type"].ToString().ToUpper() == "QUERY")
            {
                return ClientServiceManager.ExecuteValidationRule(validation["ValidationRule"].ToString(), propertyValue);
            }
            return false;
        }
        /// <summary>
        /// Uses the same preference order as GetValidation. It returns 0 when the property is 0 or
        /// has no rule.
        /// </summary>
        public static int GetValidationRuleId(int propertyId, int productTypeId)
        {
            if (propertyId == 0) return 0;
            Dictionary<string, object> validation = null;
            validation = Validations.Where(s => (s["TypeId"] == null || s["TypeId"].Equals(productTypeId)) && (s["PropertyId"] != null && s["PropertyId"].Equals(propertyId))).FirstOrDefault();
            if (validation == null)
            {
                validation = Validations.Where(s => (s["PropertyId"] != null && s["PropertyId"].Equals(propertyId))).FirstOrDefault();
            }
            if (validation != null)
            {
                return Convert.ToInt32(validation["Id"].ToString());
            }
            return 0;
        }
        public static string GetValidationRuleType(int validationRuleId)
        {
            if (validationRuleId == 0) return null;
            Dictionary<string, object> validation = null;
            validation = Validations.Where(s => s["Id"].Equals(validationRuleId)).FirstOrDefault();
            if (validation != null)
            {
                return validation["Type"].ToString();
            }
            return null;
        }
        private static string GetMessageDescription(Dictionary<string, object> dict, string param1, string param2)
        {
            // A MessageId of 0 or an untranslated message yields null, so a failing value is then
            // reported as valid.
            int messageId = Convert.ToInt32(dict["MessageId"].ToString());
            if (messageId != 0)
            {
                // The message text is the default-language "Property" translation whose FKId
                // equals MessageId. It is formatted with {0} as min and {1} as max.
                string messDescription = TranslationManager.GetTranslationMessage(null, messageId);
                if (string.IsNullOrEmpty(messDescription)) return null;
                return string.Format(messDescription, param1, param2);
            }
            return null;
        }
        private static string GetMessageDescription(Dictionary<string, object> dict, string param1)
        {
            int messageId = Convert.ToInt32(dict["MessageId"].ToString());
            if (messageId != 0)
            {
                string messDescription = TranslationManager.GetTranslationMessage(null, messageId);
                if (string.IsNullOrEmpty(messDescription)) return null;
                return String.Format(messDescription, param1);
            }
            return null;
        }
    }
}
