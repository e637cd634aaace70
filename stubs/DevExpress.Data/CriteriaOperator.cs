// Stand-in for DevExpress's data/filter part (DevExpress.Data.Filtering): a criteria tree, its text and its evaluation over a row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// A function that criteria text calls by name, e.g. "MapValue(Row, 'Code')".
    /// </summary>
    public interface ICustomFunctionOperator
    {
        string Name { get; }

        object Evaluate(params object[] operands);

        Type ResultType(params Type[] operands);
    }

    /// <summary>
    /// A parsed criteria: comparisons, And/Or groups, Not, In, Like, Is Null and function calls over row properties.
    /// </summary>
    public abstract class CriteriaOperator
    {
        private static readonly Dictionary<string, ICustomFunctionOperator> mFunctions =
            new Dictionary<string, ICustomFunctionOperator>(StringComparer.OrdinalIgnoreCase);

        public static CriteriaOperator Parse(string criteria)
        {
            return CriteriaParser.Parse(criteria);
        }

        public static void RegisterCustomFunction(ICustomFunctionOperator function)
        {
            mFunctions[function.Name] = function;
        }

        public static ICustomFunctionOperator GetCustomFunction(string name)
        {
            return mFunctions.TryGetValue(name, out ICustomFunctionOperator function)
                ? function : throw new ArgumentException($"Unknown function {name}", nameof(name));
        }

        public static IEnumerable<ICustomFunctionOperator> GetCustomFunctions()
        {
            return mFunctions.Values;
        }

        /// <summary>
        /// The value of this criteria for a row whose property values (by dotted path) come from <paramref name="getValue"/>.
        /// </summary>
        public abstract object Evaluate(Func<string, object> getValue);

        internal static bool IsTrue(object value)
        {
            return true.Equals(value);
        }

        internal static string Text(CriteriaOperator operand)
        {
            return operand is GroupCriteria ? "(" + operand + ")" : operand.ToString();
        }
    }

    public sealed class PropertyCriteria : CriteriaOperator
    {
        public PropertyCriteria(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The DevExpress counterparts of these classes are OperandProperty, OperandValue,
        /// BinaryOperator, GroupOperator, UnaryOperator (also for Not and Is Null), InOperator and
        /// FunctionOperator, and they do not evaluate themselves; DevExpress evaluates them through
        /// ExpressionEvaluator. In this stub each criteria computes its own value from a getValue
        /// callback.
        /// </summary>
        public override object Evaluate(Func<string, object> getValue)
        {
            object value = getValue(Name);
            return value is DBNull ? null : value;
        }

        public override string ToString()
        {
            return "[" + Name + "]";
        }
    }

    /// <summary>
    /// A constant; null is the parameter "?".
    /// </summary>
    public sealed class ValueCriteria : CriteriaOperator
    {
        public ValueCriteria(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override object Evaluate(Func<string, object> getValue)
        {
            return Value;
        }

        public override string ToString()
        {
            return Value switch
            {
                null => "?",
                string text => "'" + text.Replace("'", "''") + "'",
                DateTime date => "#" + date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#",
                bool boolean => boolean ? "True" : "False",
                _ => Convert.ToString(Value, CultureInfo.InvariantCulture)
            };
        }
    }

    public enum BinaryCriteriaType
    {
        Equal,
        NotEqual,
        Less,
        Greater,
        LessOrEqual,
        GreaterOrEqual,
        Like
    }

    public sealed class BinaryCriteria : CriteriaOperator
    {
        internal static readonly string[] Symbols = { "=", "<>", "<", ">", "<=", ">=", "Like" };

        public BinaryCriteria(BinaryCriteriaType type, CriteriaOperator left, CriteriaOperator right)
        {
            Type = type;
            Left = left;
            Right = right;
        }

        public BinaryCriteriaType Type { get; }

        public CriteriaOperator Left { get; }

        public CriteriaOperator Right { get; }

        /// <summary>
        /// Whether <paramref name="value"/> matches a Like pattern: % is any text, _ any one character.
        /// </summary>
        public static bool Like(string value, string pattern)
        {
            return value != null && pattern != null && Regex.IsMatch(value,
                "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.Singleline);
        }

        public override object Evaluate(Func<string, object> getValue)
        {
            object left = Left.Evaluate(getValue);
            object right = Right.Evaluate(getValue);
            switch (Type)
            {
                case BinaryCriteriaType.Like:
                    return Like(left as string, right as string);
                case BinaryCriteriaType.Equal:
                    return AreEqual(left, right);
                case BinaryCriteriaType.NotEqual:
                    return !AreEqual(left, right);
            }
            if (left == null || right == null)
            {
                return false;
            }
            int order = Compare(left, right);
            return Type == BinaryCriteriaType.Less ? order < 0 : Type == BinaryCriteriaType.Greater ? order > 0
                : Type == BinaryCriteriaType.LessOrEqual ? order <= 0 : order >= 0;
        }

        internal static bool AreEqual(object left, object right)
        {
            return left == null || right == null ? left == right : Compare(left, right) == 0;
        }

        private static int Compare(object left, object right)
        {
            if (left.GetType() == right.GetType())
            {
                return Comparer.Default.Compare(left, right);
            }
            if (left is string || right is string)
            {
                return string.Compare(left.ToString(), right.ToString(), StringComparison.CurrentCulture);
            }
            return Convert.ToDecimal(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(right, CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return Left + " " + Symbols[(int)Type] + " " + Right;
        }
    }

    public sealed class GroupCriteria : CriteriaOperator
    {
        public GroupCriteria(bool isAnd, IReadOnlyList<CriteriaOperator> operands)
        {
            IsAnd = isAnd;
            Operands = operands;
        }

        public bool IsAnd { get; }

        public IReadOnlyList<CriteriaOperator> Operands { get; }

        public override object Evaluate(Func<string, object> getValue)
        {
            return IsAnd ? Operands.All(x => IsTrue(x.Evaluate(getValue))) : Operands.Any(x => IsTrue(x.Evaluate(getValue)));
        }

        public override string ToString()
        {
            return string.Join(IsAnd ? " And " : " Or ", Operands.Select(Text));
        }
    }

    public sealed class NotCriteria : CriteriaOperator
    {
        public NotCriteria(CriteriaOperator operand)
        {
            Operand = operand;
        }

        public CriteriaOperator Operand { get; }

        public override object Evaluate(Func<string, object> getValue)
        {
            return !IsTrue(Operand.Evaluate(getValue));
        }

        public override string ToString()
        {
            return "Not " + Text(Operand);
        }
    }

    public sealed class InCriteria : CriteriaOperator
    {
        public InCriteria(CriteriaOperator operand, IReadOnlyList<CriteriaOperator> values)
        {
            Operand = operand;
            Values = values;
        }

        public CriteriaOperator Operand { get; }

        public IReadOnlyList<CriteriaOperator> Values { get; }

        public override object Evaluate(Func<string, object> getValue)
        {
            object value = Operand.Evaluate(getValue);
            return Values.Any(x => BinaryCriteria.AreEqual(value, x.Evaluate(getValue)));
        }

        public override string ToString()
        {
            return Operand + " In (" + string.Join(", ", Values) + ")";
        }
    }

    public sealed class IsNullCriteria : CriteriaOperator
    {
        public IsNullCriteria(CriteriaOperator operand)
        {
            Operand = operand;
        }

        public CriteriaOperator Operand { get; }

        public override object Evaluate(Func<string, object> getValue)
        {
            return Operand.Evaluate(getValue) == null;
        }

        public override string ToString()
        {
            return Operand + " Is Null";
        }
    }

    /// <summary>
    /// A call of a function registered through <see cref="CriteriaOperator.RegisterCustomFunction"/>.
    /// </summary>
    public sealed class FunctionCriteria : CriteriaOperator
    {
        public FunctionCriteria(string name, IReadOnlyList<CriteriaOperator> operands)
        {
            Name = name;
            Operands = operands;
        }

        public string Name { get; }

        public IReadOnlyList<CriteriaOperator> Operands { get; }

        public override object Evaluate(Func<string, object> getValue)
        {
            // Only functions registered through RegisterCustomFunction can run here. DevExpress's
            // built-in criteria functions such as Iif, Upper or Len are parsed into this class but
            // are unknown, so evaluating them throws the ArgumentException from GetCustomFunction.
            return GetCustomFunction(Name).Evaluate(Operands.Select(x => x.Evaluate(getValue)).ToArray());
        }

        public override string ToString()
        {
            return Name + "(" + string.Join(", ", Operands) + ")";
        }
    }
}
