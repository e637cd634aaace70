/*
 * Exercises ValidationManager with rules handed in through the replaceable
 * ClientServiceManager.RunQuery delegate, and TranslationManager with translation rows put
 * straight into the cache. The constructor fixes the culture to invariant and seeds the cache.
 * Dispose restores the delegate and culture and clears the translations and the loaded
 * validations, so each test starts from the same state. Failure messages come from the EN
 * translations by MessageId, with the rule's list, bounds or query filled into their placeholders.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using ASMS2.BO;
using ASMS2.ClientSVC;
using ASMS2.UI;
using Sydevan.Data.Cache;
using Xunit;
using TranslationRow = Sydevan.Asms2.Translation;

namespace ASMS2.Tests
{
    public class ValidationTests : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can restore this static delegate, which HandInRules replaces.
        /// </summary>
        private readonly Func<string, object, DataTable> mRunQuery = ClientServiceManager.RunQuery;
        private readonly CultureInfo mCulture = CultureInfo.CurrentCulture;

        public ValidationTests()
        {
            // With the invariant culture, '0.5' and 99.5 parse and print with a dot on any
            // machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Rows 1 to 3 are the EN messages for MessageIds 10, 11 and 12; rows 4 and 5 are the
            // NL label and tooltip of property set 3 and the NL Name label.
            CacheFactory.Put(new[]
            {
                new TranslationRow { Id = 1, LanguageCd = "EN", Type = "Property", FKId = 10, Description = "Not one of {0}" },
                new TranslationRow { Id = 2, LanguageCd = "EN", Type = "Property", FKId = 11, Description = "Not between {0} and {1}" },
                new TranslationRow { Id = 3, LanguageCd = "EN", Type = "Property", FKId = 12, Description = "No location named so ({0})" },
                new TranslationRow { Id = 4, LanguageCd = "NL", Type = "PropertySet", FKId = 3, Label = "Stelling", Description = "Een stelling" },
                new TranslationRow { Id = 5, LanguageCd = "NL", Type = "Label", FKId = (int)TranslationLabel.Name, Label = "Naam" },
            });
        }

        public void Dispose()
        {
            ClientServiceManager.RunQuery = mRunQuery;
            CultureInfo.CurrentCulture = mCulture;
            CacheFactory.Invalidate(typeof(TranslationRow));
            // Clearing the loaded rules makes the next HandInRules load them anew through the
            // delegate.
            ValidationManager.Validations = null;
        }

        /// <summary>The rules as the database gives them (columns of ValidationRules, nulls as DBNull); the query rule counts the locations of that name.</summary>
        private static void HandInRules()
        {
            var rules = new DataTable();
            foreach (string column in new[] { "Id", "MessageId", "PropertyId", "TypeId" })
            {
                rules.Columns.Add(column, typeof(int));
            }
            rules.Columns.Add("Type");
            rules.Columns.Add("ValidationRule");
            // Rules 2 and 3 both apply to property 5; rule 2 applies only to type 3, and rule 3,
            // with a null TypeId, applies to all types.
            rules.Rows.Add(1, 10, DBNull.Value, DBNull.Value, "List", "A;B;C");
            rules.Rows.Add(2, 11, 5, 3, "RangeInt", "1;10");
            rules.Rows.Add(3, 11, 5, DBNull.Value, "RangeFloat", "0.5;99.5");
            rules.Rows.Add(4, 12, DBNull.Value, DBNull.Value, "Query", "SELECT COUNT(*) FROM Location WHERE Name = @Value");
            rules.Rows.Add(5, DBNull.Value, DBNull.Value, DBNull.Value, "ListQuery", "SELECT Id, Name FROM Color");
            var colors = new DataTable();
            colors.Columns.Add("Id", typeof(int));
            colors.Columns.Add("Name");
            colors.Rows.Add(7, "Red");
            // Answers the rules query and the colour list by their text. Any other query, which
            // here is the Query rule's, gets a one-cell count that is 1 only for the value 'Rack
            // 1'.
            ClientServiceManager.RunQuery = (query, value) =>
            {
                if (query == "SELECT * FROM [ValidationRules]")
                {
                    return rules;
                }
                if (query == "SELECT Id, Name FROM Color")
                {
                    return colors;
                }
                var count = new DataTable();
                count.Columns.Add("Count", typeof(int));
                count.Rows.Add("Rack 1".Equals(value) ? 1 : 0);
                return count;
            };
            // Called after the delegate is replaced, so the rules are loaded through it.
            ValidationManager.Initialize();
        }

        [Fact]
        public void EachKindOfRuleGivesTheMessageForAFailingValueOnly()
        {
            HandInRules();

            // The leading space in ' B' does not stop a match. 'D' fails, and the message lists
            // the entries joined by ', '.
            Assert.Null(ValidationManager.Validate(1, " B"));
            Assert.Equal("Not one of A, B, C", ValidationManager.Validate(1, "D"));
            Assert.Null(ValidationManager.Validate(2, 10));
            Assert.Equal("Not between 1 and 10", ValidationManager.Validate(2, 11));
            // A value that is not a number fails a range rule with the same message as a number
            // out of range.
            Assert.Equal("Not between 1 and 10", ValidationManager.Validate(2, "ten"));
            Assert.Null(ValidationManager.Validate(3, "0.5"));
            Assert.Equal("Not between 0.5 and 99.5", ValidationManager.Validate(3, 0.4));
            Assert.Null(ValidationManager.Validate(4, "Rack 1"));
            // A failing Query rule fills {0} with the query text itself.
            Assert.Equal("No location named so (SELECT COUNT(*) FROM Location WHERE Name = @Value)", ValidationManager.Validate(4, "Rack 9"));
            Assert.Equal("ListQuery", ValidationManager.GetValidationRuleType(5));
            Assert.Equal(new[] { "7 Red" }, ValidationManager.GetValidationRuleListQuery(5).Select(x => x.Id + " " + x.Name));
        }

        [Fact]
        public void PropertyRuleOfTheTypeComesBeforeTheRuleForAllTypes()
        {
            HandInRules();

            // For property 5 with type 3 the integer range 1 to 10 applies, so 50 fails. With type
            // 4 the rule for all types, 0.5 to 99.5, applies, so 50 passes and 100 fails. Property
            // 6 has no rule, so any value passes.
            Assert.Equal("Not between 1 and 10", ValidationManager.Validate(5, 3, 50));
            Assert.Null(ValidationManager.Validate(5, 4, 50));
            Assert.Equal("Not between 0.5 and 99.5", ValidationManager.Validate(5, 4, 100));
            Assert.Null(ValidationManager.Validate(6, 3, 100));
        }

        [Fact]
        public void TranslationInTheLanguageElseTheOriginalValue()
        {
            // Found in NL for property set 3. FR has no row, and set 4 has none in NL, so in those
            // cases the given text comes back.
            Assert.Equal("Stelling", TranslationManager.GetTranslationPropertySetLabel("Rack", "NL", 3));
            Assert.Equal("Een stelling", TranslationManager.GetTranslationPropertySetTooltip("NL", 3));
            Assert.Equal("Naam", TranslationManager.GetTranslationGeneralLabel("Name", "NL", TranslationLabel.Name));
            Assert.Equal("Rack", TranslationManager.GetTranslationPropertySetLabel("Rack", "FR", 3));
            Assert.Equal("Rack", TranslationManager.GetTranslationPropertySetLabel("Rack", "NL", 4));
            Assert.Equal("Name", TranslationManager.GetTranslationGeneralLabel("Name", null, TranslationLabel.Name));
            // A null language reads the EN message, while NL has no message row, so the fallback
            // is returned.
            Assert.Equal("Not one of {0}", TranslationManager.GetTranslationMessage(null, 10, "fallback"));
            Assert.Equal("fallback", TranslationManager.GetTranslationMessage("NL", 10, "fallback"));
        }
    }
}
