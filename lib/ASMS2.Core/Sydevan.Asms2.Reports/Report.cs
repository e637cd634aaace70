using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Reports
{
    /// <summary>
    /// A report of a property set's data, printed on Printer (empty: the default printer); ReportSource
    /// names the property or parameterless method of the set's entity whose rows the report shows, when it shows
    /// related rows.
    /// </summary>
    [Table("Report")]
    public class Report : BusinessEntity
    {
        public string Name { get; set; }
        public string Printer { get; set; }
        public int? PropSetId { get; set; }
        public string ReportSource { get; set; }

        /// <summary>The type of the rows that ReportSource names on entities of the type.</summary>
        public Type GetSourceType(Type entityType)
        {
            MemberInfo member = GetSourceMember(entityType);
            Type type = member is PropertyInfo property ? property.PropertyType : ((MethodInfo)member).ReturnType;
            return type.GetInterfaces().Append(type)
                .First(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .GetGenericArguments()[0];
        }

        /// <summary>The rows that ReportSource names on the entity.</summary>
        public IQueryable GetSourceRows(object entity)
        {
            MemberInfo member = GetSourceMember(entity.GetType());
            object rows = member is PropertyInfo property ? property.GetValue(entity) : ((MethodInfo)member).Invoke(entity, null);
            return rows as IQueryable ?? ((IEnumerable)rows).AsQueryable();
        }

        private MemberInfo GetSourceMember(Type entityType)
        {
            return entityType
                .GetMember(ReportSource, MemberTypes.Property | MemberTypes.Method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                .FirstOrDefault(x => !(x is MethodInfo method) || method.GetParameters().Length == 0)
                ?? throw new InvalidOperationException($"{entityType.Name} has no report source {ReportSource}");
        }
    }
}
