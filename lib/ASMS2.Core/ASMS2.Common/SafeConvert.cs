using System;
using System.Globalization;

namespace ASMS2.Common
{
    /// <summary>Safe conversions of column values, where null and DBNull are empty.</summary>
    public static class SafeConvert
    {
        /// <summary>The value as an int; 0 when empty or not a number.</summary>
        public static int Int(object value)
        {
            if (IsEmpty(value))
            {
                return 0;
            }
            if (value is string text)
            {
                // Text is parsed in the invariant culture: "12" gives 12, while "1.5" or "abc"
                // gives 0.
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number : 0;
            }
            // Other values go through Convert, which rounds a double 2.5 to 2 and throws for
            // values it cannot convert.
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Whether both values are empty (null, DBNull or empty text) or equal.</summary>
        public static bool EqualValueOrBothEmpty(object a, object b)
        {
            if (IsEmpty(a) || IsEmpty(b))
            {
                // An empty value equals only another empty one: null, DBNull and "" all equal each
                // other.
                return IsEmpty(a) && IsEmpty(b);
            }
            // Values that differ in type are compared by their invariant text too, so 5 and "5"
            // are equal.
            return Equals(a, b) || Convert.ToString(a, CultureInfo.InvariantCulture) == Convert.ToString(b, CultureInfo.InvariantCulture);
        }

        private static bool IsEmpty(object value)
        {
            return value == null || value is DBNull || (value is string text && text.Length == 0);
        }
    }
}
