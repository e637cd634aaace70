using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using Sydevan.Data.Dynamic;

namespace Sydevan.Data.Business
{
    /// <summary>
    /// Makes business objects and knows the rules of their types.
    /// </summary>
    public static class Context
    {
        private static readonly ConcurrentDictionary<Type, BusinessRules> mRules = new ConcurrentDictionary<Type, BusinessRules>();

        /// <summary>A new business object; an entity gets the current thread's context, without being added to it.</summary>
        public static T Create<T>() where T : new()
        {
            T created = new T();
            if (created is BusinessEntity entity)
            {
                entity.DbContext = DynamicDbContext.GetCurrent();
            }
            return created;
        }

        public static BusinessRules GetRules(Type type)
        {
            return mRules.GetOrAdd(type, t => new BusinessRules(t));
        }
    }

    /// <summary>
    /// What the data layer knows of a business type.
    /// </summary>
    public class BusinessRules
    {
        private readonly IReadOnlyList<PropertyInfo> mDefinedProperties;

        public BusinessRules(Type type)
        {
            mDefinedProperties = type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p => !p.IsDefined(typeof(NotMappedAttribute), true))
                .ToList();
        }

        /// <summary>The public properties that hold the type's data: readable, writable and stored.</summary>
        public IReadOnlyList<PropertyInfo> GetDefinedProperties()
        {
            return mDefinedProperties;
        }
    }
}
