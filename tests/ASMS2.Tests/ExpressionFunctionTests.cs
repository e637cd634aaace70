/*
 * Tests that label expressions evaluated against a BindingRow can call the custom criteria
 * functions. The static constructor registers these functions with CriteriaOperator once, before
 * any test in the class runs.
 */
using System;
using System.Collections.Generic;
using ASMS2.BO;
using ASMS2.BO.Generic;
using DevExpress.Data.Filtering;
using Sydevan.Desktop.Extensions;
using Xunit;

namespace ASMS2.Tests
{
    public class ExpressionFunctionTests
    {
        static ExpressionFunctionTests()
        {
            Array.ForEach(new ICustomFunctionOperator[] { new MapValue(), new LookupTableLabel(), new LookupTableCode(),
                new FormatDecimal(), new FormatDate(), new StoredProcedure(), new FindAliasKey() }, CriteriaOperator.RegisterCustomFunction);
        }

        [Fact]
        public void LabelEvaluatorCallsRegisteredFunctionsInsideItsExpressions()
        {
            var row = new BindingRow(new Dictionary<string, object> { ["Price"] = 1.25m, ["Qty"] = 2, ["Made"] = new DateTime(2024, 3, 5), ["Note"] = "it's" })
            {
                Properties = new List<Property> { new Property { Name = "Qty", DBColumnName = "Qty", TypeName = "System.Int32" } }
            };

            // Price 1.25 times Qty 2 formats as 2.5. Qty is above 1, so IIF takes the FormatDate
            // branch, which gives 2024.
            Assert.Equal("2.5 / 2024", ExtendedDataSet.Evaluator("Format(Price * Qty) + ' / ' + IIF(Qty > 1, FormatDate(Made, 'yyyy'), 'none')", row));
            // Format(Price) inside quotes stays literal text, and the apostrophe in Note passes
            // through unchanged.
            Assert.Equal("Format(Price) it's", ExtendedDataSet.Evaluator("'Format(Price) ' + Note", row));
            // FormatDate on text that is not a date gives null, and Format(Price) gives the four
            // characters 1.25.
            Assert.Equal(true, ExtendedDataSet.Evaluator("FormatDate(Note, 'yyyy') Is Null And Len(Format(Price)) = 4", row));
            Assert.Equal("2024, 03", ExtendedDataSet.Evaluator("FormatDate(Made, 'yyyy, MM')", row));
        }
    }
}
