using System;
using System.Collections;
using System.Reflection;

namespace Sydevan.Data.Metadata
{
    /// <summary>
    /// Marks a property that holds the id of a row chosen among those a public static method of the type gives.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LookupAttribute : Attribute
    {
        public LookupAttribute(Type type, string method)
        {
            Type = type;
            Method = method;
        }

        public Type Type { get; }

        public string Method { get; }

        /// <summary>The rows to choose from: what the method gives.</summary>
        public IEnumerable GetRows()
        {
            return (IEnumerable)Type.GetMethod(Method, BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
        }
    }
}
