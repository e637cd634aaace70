using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;

namespace ASMS2
{
    public static class CommonExtensions
    {
        private static readonly ConcurrentDictionary<(Type, string), PropertyInfo> mProperties = new ConcurrentDictionary<(Type, string), PropertyInfo>();

        /// <summary>Equal ignoring case; two nulls are equal, a null equals no string.</summary>
        public static bool Eq(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EqualsNoCase(this string value, string other)
        {
            return value.Eq(other);
        }

        public static string ToStringInvariant(this object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The public property of that name, looked up once per type.</summary>
        public static PropertyInfo GetCachedProperty(this Type type, string name)
        {
            return mProperties.GetOrAdd((type, name), key => key.Item1.GetProperty(key.Item2));
        }

        /// <summary>The type a value of the type has: the underlying type of a Nullable, else the type itself.</summary>
        public static Type GetValueType(this Type type)
        {
            return Nullable.GetUnderlyingType(type) ?? type;
        }
    }
}
