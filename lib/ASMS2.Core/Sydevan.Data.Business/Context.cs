using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Castle.DynamicProxy;
using Newtonsoft.Json;
using Sydevan.Data.Dynamic;

namespace Sydevan.Data.Business
{
    /// <summary>
    /// Makes business objects and knows the rules of their types.
    /// </summary>
    public static class Context
    {
        private static readonly ConcurrentDictionary<Type, BusinessRules> mRules = new ConcurrentDictionary<Type, BusinessRules>();

        /// <summary>
        /// A new business object: of an abstract type, its proxy, which runs the type's triggers.
        /// An entity of a concrete type gets the current thread's context, without being added to it.
        /// </summary>
        public static T Create<T>()
        {
            T created = (T)GetRules(typeof(T)).CreateInstance();
            if (created is BusinessEntity entity && !typeof(T).IsAbstract)
            {
                entity.DbContext = DynamicDbContext.GetCurrent();
            }
            return created;
        }

        /// <summary>The class that the data layer stores T's rows as: T itself, whose columns beyond its own properties are values.</summary>
        public static Type GetPersistentType<T>()
        {
            return typeof(T);
        }

        /// <summary>The entity of that id in the current thread's context; null when there is none.</summary>
        public static T Find<T>(int id) where T : class
        {
            return DynamicDbContext.GetCurrent().Find<T>(id);
        }

        /// <summary>The entities of type T in the current thread's context, as views of type TView.</summary>
        public static IQueryable<TView> CreateQuery<T, TView>() where T : class where TView : new()
        {
            return DynamicDbContext.GetCurrent().Set<T>().CreateProjection<TView>();
        }

        /// <summary>The object as a T once its data annotations and its IDataErrorInfo find no error; else the errors.</summary>
        public static T Validate<T>(object entity)
        {
            if (entity == null)
            {
                throw new BusinessException("Nothing is chosen");
            }
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(entity, new ValidationContext(entity), results, true);
            string errors = string.Join(Environment.NewLine, results.Select(r => r.ErrorMessage)
                .Append((entity as IDataErrorInfo)?.Error)
                .Where(e => !string.IsNullOrEmpty(e)));
            if (errors.Length > 0)
            {
                throw new BusinessException(errors);
            }
            return (T)entity;
        }

        public static object Validate(object entity)
        {
            return Validate<object>(entity);
        }

        /// <summary>The rules of the type; a proxy has those of the type it derives from.</summary>
        public static BusinessRules GetRules(Type type)
        {
            return mRules.GetOrAdd(ProxyUtil.IsProxyType(type) ? type.BaseType : type, t => new BusinessRules(t));
        }

        public static BusinessRules GetRules(object entity)
        {
            return GetRules(entity.GetType());
        }

        public static BusinessRules GetRules<T>()
        {
            return GetRules(typeof(T));
        }

        /// <summary>Makes the property read-only (in editors) while the condition holds; the message says why.</summary>
        public static void AddReadOnlyRule<T>(Expression<Func<T, object>> property, Func<T, bool> condition, string message = null)
        {
            Expression body = property.Body is UnaryExpression convert ? convert.Operand : property.Body;
            string name = ((MemberExpression)body).Member.Name;
            GetRules<T>().ReadOnlyRules.Add((name, x => condition((T)x), message));
        }

        /// <summary>Runs the action when the condition becomes true after a property of a proxy of T is set.</summary>
        public static void AddTrigger<T>(Func<T, bool> condition, Action<T> action)
        {
            GetRules<T>().Triggers.Add((x => condition((T)x), x => action((T)x)));
        }
    }

    /// <summary>
    /// What the data layer knows of a business type.
    /// </summary>
    public class BusinessRules
    {
        private static readonly ProxyGenerator mGenerator = new ProxyGenerator();
        private static readonly ProxyGenerationOptions mProxyOptions = CreateProxyOptions();

        private readonly Type mType;
        private readonly IReadOnlyList<PropertyInfo> mDefinedProperties;
        private Type mProxyType;

        public BusinessRules(Type type)
        {
            mType = type;
            mDefinedProperties = type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p => !p.IsDefined(typeof(NotMappedAttribute), true))
                .ToList();
        }

        /// <summary>
        /// The concrete type of the objects Context.Create makes: for an abstract type a proxy that derives from it,
        /// which Newtonsoft.Json fills (made with its triggers) when asked for that type; else the type itself.
        /// </summary>
        public Type ProxyType => mType.IsAbstract
            ? mProxyType ?? (mProxyType = mGenerator.ProxyBuilder.CreateClassProxyType(mType, Type.EmptyTypes, mProxyOptions))
            : mType;

        internal List<(string Property, Func<object, bool> Condition, string Message)> ReadOnlyRules { get; } = new List<(string, Func<object, bool>, string)>();

        internal List<(Func<object, bool> Condition, Action<object> Action)> Triggers { get; } = new List<(Func<object, bool>, Action<object>)>();

        /// <summary>The public properties that hold the type's data: readable, writable and stored.</summary>
        public IReadOnlyList<PropertyInfo> GetDefinedProperties()
        {
            return mDefinedProperties;
        }

        /// <summary>Whether a read-only rule of the property holds for the object; the message is the rule's.</summary>
        public bool IsReadOnly(object entity, string propertyName, out string message)
        {
            var holding = ReadOnlyRules.Where(r => r.Property == propertyName && r.Condition(entity)).ToList();
            message = holding.Select(r => r.Message).FirstOrDefault(m => m != null);
            return holding.Count > 0;
        }

        internal object CreateInstance()
        {
            return mType.IsAbstract
                ? Activator.CreateInstance(ProxyType, new object[] { new IInterceptor[] { new TriggerInterceptor(this) } })
                : Activator.CreateInstance(mType);
        }

        private static ProxyGenerationOptions CreateProxyOptions()
        {
            var options = new ProxyGenerationOptions();
            options.AdditionalAttributes.Add(CustomAttributeInfo.FromExpression(() => new JsonConverterAttribute(typeof(ProxyJsonConverter))));
            return options;
        }

        /// <summary>After a property is set, runs each trigger whose condition was false before and is true now.</summary>
        private class TriggerInterceptor : IInterceptor
        {
            private readonly BusinessRules mRules;

            public TriggerInterceptor(BusinessRules rules)
            {
                mRules = rules;
            }

            public void Intercept(IInvocation invocation)
            {
                if (!invocation.Method.IsSpecialName || !invocation.Method.Name.StartsWith("set_", StringComparison.Ordinal))
                {
                    invocation.Proceed();
                    return;
                }
                object entity = invocation.Proxy;
                var waiting = mRules.Triggers.Where(t => !t.Condition(entity)).ToList();
                invocation.Proceed();
                foreach (var trigger in waiting.Where(t => t.Condition(entity)))
                {
                    trigger.Action(entity);
                }
            }
        }

        /// <summary>Reads a proxy as one made by its rules, so that it runs its triggers, then fills it.</summary>
        private class ProxyJsonConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return true;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                object entity = Context.GetRules(objectType).CreateInstance();
                serializer.Populate(reader, entity);
                return entity;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
