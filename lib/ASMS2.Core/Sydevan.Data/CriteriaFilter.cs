using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Sydevan.Data
{
    /// <summary>
    /// Filters rows by a criteria string of clauses "Field = 'value'", "Field = 12" or "Field = ?" (a parameter
    /// without value, which matches null) joined by And; a quote inside a value is written ''.
    /// </summary>
    public static class CriteriaFilter
    {
        private const string Clause = @"(?<field>\w+)\s*=\s*(?<value>'(?:[^']|'')*'|-?\d+(?:\.\d+)?|\?)";

        private static readonly Regex mCriteria = new Regex(
            @"^\s*" + Clause + @"(?:\s+And\s+" + Clause + @")*\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static IQueryable Apply(IQueryable source, string criteria)
        {
            if (string.IsNullOrWhiteSpace(criteria))
            {
                return source;
            }

            Match match = mCriteria.Match(criteria);
            if (!match.Success)
            {
                throw new FormatException($"Unsupported criteria: {criteria}");
            }

            ParameterExpression row = Expression.Parameter(source.ElementType, "row");
            Expression body = null;
            for (int i = 0; i < match.Groups["field"].Captures.Count; i++)
            {
                string field = match.Groups["field"].Captures[i].Value;
                PropertyInfo property = source.ElementType.GetProperty(field);
                if (property == null)
                {
                    throw new ArgumentException($"{source.ElementType.Name} has no field {field}", nameof(criteria));
                }
                object value = ToValue(match.Groups["value"].Captures[i].Value, property.PropertyType);
                Expression test = Expression.Equal(Expression.Property(row, property), Expression.Constant(value, property.PropertyType));
                body = body == null ? test : Expression.AndAlso(body, test);
            }

            LambdaExpression predicate = Expression.Lambda(body, row);
            return source.Provider.CreateQuery(Expression.Call(
                typeof(Queryable), nameof(Queryable.Where), new[] { source.ElementType },
                source.Expression, Expression.Quote(predicate)));
        }

        private static object ToValue(string token, Type type)
        {
            if (token == "?")
            {
                return null;
            }
            string text = token.StartsWith("'") ? token.Substring(1, token.Length - 2).Replace("''", "'") : token;
            return Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
