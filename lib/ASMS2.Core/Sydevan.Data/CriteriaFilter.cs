/*
 * Turns a DevExpress criteria tree into a LINQ expression over the query's element type and
 * appends it as a Where call, so the filter runs wherever the query runs. Apply parses the text
 * and hands the tree to Compile, which recurses through the operands. Compare aligns the two
 * sides' types with ToType before it builds the operator, and Like maps a pattern onto string
 * methods where it can.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using DevExpress.Data.Filtering;

namespace Sydevan.Data
{
    /// <summary>
    /// Filters rows by a criteria string (see <see cref="CriteriaOperator.Parse"/>), as a Where that EF6 translates
    /// for comparisons, And/Or/Not, In, Like and Is Null; a custom function call runs in memory.
    /// </summary>
    public static class CriteriaFilter
    {
        /// <summary>
        /// Expression trees have no &lt; or &gt; for strings, so ordered string comparisons become
        /// string.Compare(left, right) against 0.
        /// </summary>
        private static readonly MethodInfo mStringCompare = typeof(string).GetMethod(nameof(string.Compare), new[] { typeof(string), typeof(string) });

        public static IQueryable Apply(IQueryable source, string criteria)
        {
            if (string.IsNullOrWhiteSpace(criteria))
            {
                return source;
            }

            ParameterExpression row = Expression.Parameter(source.ElementType, "row");
            // The parameter is typed by the runtime ElementType, so untyped IQueryable sources
            // work; Quote keeps the lambda as an expression for the provider rather than a
            // delegate.
            LambdaExpression predicate = Expression.Lambda(Compile(CriteriaOperator.Parse(criteria), row), row);
            return source.Provider.CreateQuery(Expression.Call(
                typeof(Queryable), nameof(Queryable.Where), new[] { source.ElementType },
                source.Expression, Expression.Quote(predicate)));
        }

        private static Expression Compile(CriteriaOperator criteria, ParameterExpression row)
        {
            switch (criteria)
            {
                case PropertyCriteria property:
                    // A dotted name walks one property at a time: "Customer.Name" gives
                    // row.Customer.Name.
                    return property.Name.Split('.').Aggregate((Expression)row, Member);
                case ValueCriteria value:
                    return Expression.Constant(value.Value);
                case BinaryCriteria binary:
                    return Compare(binary.Type, Compile(binary.Left, row), Compile(binary.Right, row));
                case GroupCriteria group:
                    // Operands fold left to right with AndAlso or OrElse; an empty group leaves
                    // Aggregate no seed, and it throws InvalidOperationException.
                    return group.Operands.Select(x => Compile(x, row))
                        .Aggregate((x, y) => group.IsAnd ? Expression.AndAlso(x, y) : Expression.OrElse(x, y));
                case NotCriteria not:
                    return Expression.Not(Compile(not.Operand, row));
                case InCriteria list:
                    // The operand is compiled once and compared with each value, joined by OrElse:
                    // "Id In (1, 2)" becomes Id == 1 || Id == 2.
                    Expression operand = Compile(list.Operand, row);
                    return list.Values.Select(x => Compare(BinaryCriteriaType.Equal, operand, Compile(x, row))).Aggregate(Expression.OrElse);
                case IsNullCriteria isNull:
                    return Compare(BinaryCriteriaType.Equal, Compile(isNull.Operand, row), Expression.Constant(null));
            }
            // Any other operator is taken as a custom function call: the operands are boxed into
            // an object array and passed to the registered function's Evaluate, and the result is
            // converted to the type the function reports for those operand types.
            FunctionCriteria call = (FunctionCriteria)criteria;
            ICustomFunctionOperator function = CriteriaOperator.GetCustomFunction(call.Name);
            Expression[] operands = call.Operands.Select(x => Compile(x, row)).ToArray();
            return Expression.Convert(
                Expression.Call(Expression.Constant(function), nameof(ICustomFunctionOperator.Evaluate), null,
                    Expression.NewArrayInit(typeof(object), operands.Select(x => Expression.Convert(x, typeof(object))))),
                function.ResultType(operands.Select(x => x.Type).ToArray()));
        }

        private static Expression Member(Expression target, string name)
        {
            // Names match without regard to case; an unknown name raises ArgumentException naming
            // the type and the field.
            PropertyInfo property = Array.Find(target.Type.GetProperties(), x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                throw new ArgumentException($"{target.Type.Name} has no field {name}", "criteria");
            }
            return Expression.Property(target, property);
        }

        private static Expression Compare(BinaryCriteriaType type, Expression left, Expression right)
        {
            // The common type comes from the non-constant side, so a literal adapts to its column:
            // in "5 < Age", the constant 5 takes the type of Age.
            Type common = left is ConstantExpression ? right.Type : left.Type;
            // A null compared with a plain value type needs nullable on both sides: an int column
            // tested with Is Null becomes int? first.
            if (common.IsValueType && Nullable.GetUnderlyingType(common) == null && (IsNull(left) || IsNull(right)))
            {
                common = typeof(Nullable<>).MakeGenericType(common);
            }
            left = ToType(left, common);
            right = ToType(right, common);

            if (type == BinaryCriteriaType.Like)
            {
                return Like(left, (string)((ConstantExpression)right).Value);
            }
            // Only ordering of strings is rewritten: "Name < 'b'" becomes string.Compare(Name,
            // "b") < 0, while Equal and NotEqual compare strings directly.
            if (common == typeof(string) && type != BinaryCriteriaType.Equal && type != BinaryCriteriaType.NotEqual)
            {
                left = Expression.Call(mStringCompare, left, right);
                right = Expression.Constant(0);
            }
            switch (type)
            {
                case BinaryCriteriaType.Equal:
                    return Expression.Equal(left, right);
                case BinaryCriteriaType.NotEqual:
                    return Expression.NotEqual(left, right);
                case BinaryCriteriaType.Less:
                    return Expression.LessThan(left, right);
                case BinaryCriteriaType.Greater:
                    return Expression.GreaterThan(left, right);
                case BinaryCriteriaType.LessOrEqual:
                    return Expression.LessThanOrEqual(left, right);
                default:
                    return Expression.GreaterThanOrEqual(left, right);
            }
        }

        private static Expression Like(Expression value, string pattern)
        {
            // Only leading and trailing % are stripped; a % or _ left inside means a general
            // pattern, so the whole pattern goes to BinaryCriteria.Like.
            string text = pattern.Trim('%');
            if (text.Contains('%') || text.Contains('_'))
            {
                return Expression.Call(typeof(BinaryCriteria), nameof(BinaryCriteria.Like), null, value, Expression.Constant(pattern));
            }
            bool anyBefore = pattern.StartsWith("%"), anyAfter = pattern.EndsWith("%");
            if (!anyBefore && !anyAfter)
            {
                return Expression.Equal(value, Expression.Constant(text));
            }
            // "%abc%" maps to Contains, "%abc" to EndsWith and "abc%" to StartsWith, each with
            // "abc"; "abc" alone was an equality. The null check keeps null values out of the
            // method call, so they do not match.
            string method = anyBefore && anyAfter ? nameof(string.Contains) : anyBefore ? nameof(string.EndsWith) : nameof(string.StartsWith);
            return Expression.AndAlso(Expression.NotEqual(value, Expression.Constant(null)),
                Expression.Call(value, typeof(string).GetMethod(method, new[] { typeof(string) }), Expression.Constant(text)));
        }

        private static bool IsNull(Expression expression)
        {
            return expression is ConstantExpression constant && constant.Value == null;
        }

        private static Expression ToType(Expression expression, Type type)
        {
            if (expression.Type == type)
            {
                return expression;
            }
            // A non-constant expression, such as a property, is wrapped in Convert; a constant is
            // rebuilt as a value of the target type.
            if (!(expression is ConstantExpression constant))
            {
                return Expression.Convert(expression, type);
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            // A nullable target converts to its underlying type. An enum accepts a name, matched
            // without case, or a number; other types go through ChangeType with the invariant
            // culture, so "1.5" reads the same in every locale.
            object value = constant.Value == null ? null
                : target.IsEnum ? (constant.Value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, constant.Value))
                : Convert.ChangeType(constant.Value, target, CultureInfo.InvariantCulture);
            return Expression.Constant(value, type);
        }
    }
}
