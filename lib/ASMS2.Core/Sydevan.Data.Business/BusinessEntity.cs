using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Sydevan.Data.Dynamic;

namespace Sydevan.Data.Business
{
    /// <summary>
    /// Base of every entity of the data layer: it knows the context it came from and saves itself.
    /// </summary>
    public abstract class BusinessEntity
    {
        [Key]
        public virtual int Id { get; set; }

        [NotMapped]
        [JsonIgnore]
        [Browsable(false)]
        public DynamicDbContext DbContext { get; set; }

        /// <summary>What tells the row apart among the cached rows of its type: its Id, unless rows share one.</summary>
        [NotMapped]
        [JsonIgnore]
        [Browsable(false)]
        public virtual int CacheKey => Id;

        /// <summary>Saves through its context; a detached entity is added when new, else attached as modified.</summary>
        public virtual int Save()
        {
            DynamicDbContext context = DbContext ?? DynamicDbContext.GetCurrent();
            DbContext = context;
            DbEntityEntry entry = context.Entry(this);
            if (entry.State == EntityState.Detached)
            {
                entry.State = Id == 0 ? EntityState.Added : EntityState.Modified;
            }
            return context.SaveChanges();
        }

        /// <summary>Takes the entity's present values as its stored ones: Save then writes what changes after.</summary>
        public void SaveState()
        {
            DynamicDbContext context = DbContext ?? DynamicDbContext.GetCurrent();
            DbContext = context;
            DbEntityEntry entry = context.Entry(this);
            if (entry.State == EntityState.Detached)
            {
                context.Set(GetType()).Attach(this);
            }
            else if (entry.State == EntityState.Modified)
            {
                entry.State = EntityState.Unchanged;
            }
        }

        /// <summary>A new entity of the same type with this one's stored values, added to the context when saved.</summary>
        public BusinessEntity Copy()
        {
            var copy = (BusinessEntity)Activator.CreateInstance(GetType());
            foreach (PropertyInfo property in Context.GetRules(GetType()).GetDefinedProperties())
            {
                property.SetValue(copy, property.GetValue(this));
            }
            copy.Id = 0;
            copy.DbContext = DbContext;
            return copy;
        }

        public T GetValue<T>(string name)
        {
            var property = GetType().GetProperty(name);
            if (property == null)
            {
                throw new ArgumentException($"{GetType().Name} has no property {name}", nameof(name));
            }
            object value = property.GetValue(this, null);
            if (value == null)
            {
                return default(T);
            }
            if (value is T typed)
            {
                return typed;
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, target);
        }

        public virtual IDictionary<string, object> ToDictionary()
        {
            return Context.GetRules(GetType())
                .GetDefinedProperties()
                .Where(p => !typeof(BusinessEntity).IsAssignableFrom(p.PropertyType))
                .ToDictionary(p => p.Name, p => p.GetValue(this, null));
        }
    }
}
