/*
 * Tests criteria strings against four in-memory Item rows. Each theory case must select exactly
 * the listed ids, in row order. The static constructor registers a custom IsEven function once,
 * before any test runs, so that criteria can call it. Rewrite is expected to return a query
 * unchanged unless it calls such a function; in that case it reads the rows at once. Unknown
 * property names must throw an error that names them.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using Sydevan.Data;
using Sydevan.Data.Dynamic;
using Xunit;

namespace ASMS2.Tests
{
    public class CriteriaTests
    {
        public class Item
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int? Qty { get; set; }
            public DayOfWeek Day { get; set; }
            public bool IsNew { get; set; }
            public Item Parent { get; set; }
        }

        private class IsEven : ICustomFunctionOperator
        {
            public string Name => "IsEven";

            public object Evaluate(params object[] operands) => (int)operands[0] % 2 == 0;

            public Type ResultType(params Type[] operands) => typeof(bool);
        }

        private static readonly Item mNew = new Item { IsNew = true };

        /// <summary>
        /// Rows 1 and 3 share mNew as their parent, so only they satisfy Parent.IsNew. Row 2 has a
        /// null Qty and row 4 a null Name, which the "?" and Is Null cases depend on.
        /// </summary>
        private static readonly Item[] mRows =
        {
            new Item { Id = 1, Name = "bolt", Qty = 5, Day = DayOfWeek.Monday, Parent = mNew },
            new Item { Id = 2, Name = "nut", Qty = null, Day = DayOfWeek.Tuesday, Parent = new Item() },
            new Item { Id = 3, Name = "o'neil bolt", Qty = 12, Day = DayOfWeek.Friday, Parent = mNew },
            new Item { Id = 4, Name = null, Qty = 0, Day = DayOfWeek.Monday, Parent = new Item() }
        };

        static CriteriaTests()
        {
            CriteriaOperator.RegisterCustomFunction(new IsEven());
        }

        private static int[] Ids(string criteria)
        {
            return CriteriaFilter.Apply(mRows.AsQueryable(), criteria).Cast<Item>().Select(x => x.Id).ToArray();
        }

        /// <summary>
        /// Worked cases: "Not Name Like '%bolt'" keeps 2 and 4, so a null Name counts as not
        /// matching. "Name &gt;= 'nut'" keeps "nut" and "o'neil bolt", and its quote inside the
        /// name is plain data. In the Is Null case, And binds tighter than Or, giving row 4 for its
        /// null Name and row 3 for being Friday with a Qty. The lower-case "iseven" still finds
        /// IsEven.
        /// </summary>
        [Theory]
        [InlineData("Qty <> 5", new[] { 2, 3, 4 })]
        [InlineData("Name >= 'nut'", new[] { 2, 3 })]
        [InlineData("Not Name Like '%bolt'", new[] { 2, 4 })]
        [InlineData("Name Like 'bo%' Or Name Like '%ne%' Or Name Like 'n_t'", new[] { 1, 2, 3 })]
        [InlineData("Id In (1, 4) And Day = 'Monday'", new[] { 1, 4 })]
        [InlineData("Qty = ?", new[] { 2 })]
        [InlineData("Name Is Null Or Qty Is Not Null And Day = 'Friday'", new[] { 3, 4 })]
        [InlineData("(Id = 1 Or Id = 2) And Parent.IsNew = True", new[] { 1 })]
        [InlineData("iseven(Id) = True", new[] { 2, 4 })]
        [InlineData("False", new int[0])]
        public void CriteriaSelectsRowsInQueriesAndInMemory(string criteria, int[] expected)
        {
            Assert.Equal(expected, Ids(criteria));
        }

        [Fact]
        public void RewriteReadsRowsIntoMemoryOnlyForCallsThatRunThere()
        {
            IQueryable plain = mRows.AsQueryable().Where("Qty > 4");
            // A plain comparison needs nothing run in memory, so Rewrite must hand back the very
            // same query object.
            Assert.Same(plain, plain.Rewrite());
            var rows = mRows.ToList();
            IQueryable custom = rows.AsQueryable().Where("iseven(Id) = True").Rewrite();
            // Clearing the source list after Rewrite proves the IsEven query's rows were already
            // read; its result must still be 2 and 4.
            rows.Clear();
            Assert.Equal(new[] { 2, 4 }, custom.Cast<Item>().Select(x => x.Id));
        }

        [Fact]
        public void BadCriteriaIsAnError()
        {
            // An unknown property must throw ArgumentException, and the message must name that
            // property.
            Assert.Contains("Owner", Assert.Throws<ArgumentException>(() => Ids("Owner = 'bob'")).Message);
        }
    }
}
