using ASMS2.BO;
using ASMS2.BO.Validation;
using ASMS2.ClientSVC;
using Sydevan.Asms2;
using Sydevan.Asms2.DataModelling;
using Xunit;

namespace ASMS2.Tests
{
    public class DataModelingTests
    {
        private static readonly Property Width = new Property { Name = "Width" };

        [Fact]
        public void ValidatorsPassGoodValuesAndRefuseBadOnes()
        {
            Assert.Null(new RequiredValidator(Width).Validate("5"));
            Assert.NotNull(new RequiredValidator(Width).Validate(" "));

            var range = new RangeValidator(Width) { From = "1.5", To = "10" };
            Assert.Null(range.Validate(10m));
            Assert.NotNull(range.Validate("1.4"));
            Assert.Null(new RangeValidator(Width) { To = "10" }.Validate(-100));

            var length = new LengthValidator(Width) { Min = 2, Max = 3 };
            Assert.Null(length.Validate("abc"));
            Assert.NotNull(length.Validate("abcd"));
            Assert.NotNull(length.Validate(null));

            var pattern = new PatternValidator(Width) { Pattern = "[A-Z]{2}\\d+" };
            Assert.Null(pattern.Validate("AB12"));
            Assert.NotNull(pattern.Validate("xAB12"));

            var script = new ScriptValidator(Width) { Script = "[Value] > 3 And [Value] < 8" };
            Assert.Null(script.Validate(5));
            Assert.NotNull(script.Validate(9));
        }

        [Fact]
        public void NewPropertyColumnIsAddedToItsSetsTable()
        {
            var productType = new PropertySetTable { Id = 5, Type = PropertySetTable.propertySetType.Product };
            var property = new Property { PropertySetId = 5, Name = "Width mm", TypeName = "System.Decimal" };
            new PropertySet(productType, new[] { property }, null).CheckDbColumnNames();

            Assert.Equal("ALTER TABLE [Product] ADD [PS5_Width_mm] DECIMAL(18, 6) NULL", PropertySets.AddColumnSql(productType, property));
        }

        [Fact]
        public void StoredValidationsAndTypeReadBackIntoThePropertyEditor()
        {
            var edit = new PropertyEdit();
            foreach (BaseValidator validator in new BaseValidator[]
            {
                new RequiredValidator(Width),
                new RangeValidator(Width) { To = "10.5" },
                new LengthValidator(Width) { Min = 2, Max = 3 },
                new PatternValidator(Width) { Pattern = "A;B" },
                new ScriptValidator(Width) { Script = "[Value] > 3" }
            })
            {
                edit.LoadRule(validator.GetType().Name.Replace("Validator", ""), ClientServiceManager.RuleOf(validator));
            }

            Assert.True(edit.Required);
            Assert.Equal((null, 10.5m), (edit.MinValue, edit.MaxValue));
            Assert.Equal((2, 3), (edit.MinLength.Value, edit.MaxLength.Value));
            Assert.Equal("A;B", edit.RegularExpression);
            Assert.Equal("[Value] > 3", edit.ValidationExpression);

            var property = new Property { Type = "decimal" };
            Assert.Equal(("System.Decimal", "decimal", true), (property.TypeName, property.Type, property.IsNumeric));

            edit.AddInvalidName("Width");
            edit.Name = "width";
            Assert.NotNull(edit.Error);
        }
    }
}
