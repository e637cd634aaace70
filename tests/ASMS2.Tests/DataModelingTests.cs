using ASMS2.BO;
using ASMS2.BO.Validation;
using Sydevan.Asms2;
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
    }
}
