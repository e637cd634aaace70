using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;

namespace Sydevan.Data.Dynamic
{
    public static class TypeExtensions
    {
        /// <summary>The table of an entity type: its Table attribute's name, else the type's name.</summary>
        public static string GetTableName(this Type type)
        {
            return type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name;
        }
    }
}
