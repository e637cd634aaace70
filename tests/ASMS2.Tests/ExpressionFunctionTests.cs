using System;
using System.Collections.Generic;
using System.Linq;
using ASMS2.BO;
using ASMS2.BO.Generic;
using DevExpress.Data.Filtering;
using Sydevan.Data;
using Sydevan.Desktop.Extensions;
using Xunit;

namespace ASMS2.Tests
{
    public class ExpressionFunctionTests
    {
        public class Item
        {
            public int Id { get; set; }
            public decimal Price { get; set; }
            public DateTime? Made { get; set; }
        }

        static ExpressionFunctionTests()
        {
            Array.ForEach(new ICustomFunctionOperator[] { new MapValue(), new LookupTableLabel(), new LookupTableCode(),
                new FormatDecimal(), new FormatDate(), new StoredProcedure(), new FindAliasKey() }, CriteriaOperator.RegisterCustomFunction);
        }

        private static object Evaluate(string criteria, Dictionary<string, object> row)
        {
            return CriteriaOperator.Parse(criteria).Evaluate(name => row[name]);
        }

        [Fact]
        public void RegisteredFunctionsComputeFromTheirOperandsInCriteria()
        {
            var row = new Dictionary<string, object>
            {
                ["Price"] = 12.5000m,
                ["Made"] = new DateTime(2024, 3, 5),
                ["Missing"] = null,
                ["Flags"] = new CallbackIndexer<ExtendedDataRow, string, bool>(null, (owner, key) => key == "Code")
            };

            Assert.Equal("12.5", Evaluate("Format(Price)", row));
            Assert.Equal("2024-03-05", Evaluate("FormatDate(Made, 'yyyy-MM-dd')", row));
            Assert.Null(Evaluate("FormatDate(Missing, 'yyyy')", row));
            Assert.Equal(true, Evaluate("MapValue(Flags, 'Code') And Not MapValue(Flags, 'Name')", row));
            Assert.Null(Evaluate("LookupTableLabel(Missing)", row));
            Assert.Null(Evaluate("LookupTableCode('x')", row));

            Item[] items =
            {
                new Item { Id = 1, Price = 3.10m, Made = new DateTime(2023, 1, 1) },
                new Item { Id = 2, Price = 3.1m, Made = new DateTime(2024, 1, 1) },
                new Item { Id = 3, Price = 3.01m, Made = null }
            };
            Assert.Equal(new[] { 1, 2 }, CriteriaFilter.Apply(items.AsQueryable(), "Format(Price) = '3.1'").Cast<Item>().Select(x => x.Id));
            Assert.Equal(new[] { 2 }, CriteriaFilter.Apply(items.AsQueryable(), "FormatDate(Made, 'yyyy') = '2024'").Cast<Item>().Select(x => x.Id));
        }

        [Fact]
        public void LabelEvaluatorCallsRegisteredFunctionsInsideItsExpressions()
        {
            var row = new BindingRow(new Dictionary<string, object> { ["Price"] = 1.25m, ["Qty"] = 2, ["Made"] = new DateTime(2024, 3, 5), ["Note"] = "it's" })
            {
                Properties = new List<Property> { new Property { Name = "Qty", DBColumnName = "Qty", TypeName = "System.Int32" } }
            };

            Assert.Equal("2.5 / 2024", ExtendedDataSet.Evaluator("Format(Price * Qty) + ' / ' + IIF(Qty > 1, FormatDate(Made, 'yyyy'), 'none')", row));
            Assert.Equal("Format(Price) it's", ExtendedDataSet.Evaluator("'Format(Price) ' + Note", row));
            Assert.Equal(true, ExtendedDataSet.Evaluator("FormatDate(Note, 'yyyy') Is Null And Len(Format(Price)) = 4", row));
            Assert.Equal("2024, 03", ExtendedDataSet.Evaluator("FormatDate(Made, 'yyyy, MM')", row));
        }
    }
}
