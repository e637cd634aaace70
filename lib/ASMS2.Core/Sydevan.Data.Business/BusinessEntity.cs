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

        /// <summary>
        /// Saves through its context; a detached entity is added when new, else its values go onto the context's entity of
        /// the same key when the context holds one, else it is attached as modified.
        /// </summary>
        public virtual int Save()
        {
            DynamicDbContext context = DbContext ?? DynamicDbContext.GetCurrent();
            DbContext = context;
            DbEntityEntry entry = context.Entry(this);
            if (entry.State == EntityState.Detached)
            {
                DbEntityEntry tracked = Id == 0 ? null : context.ChangeTracker.Entries()
                    .FirstOrDefault(x => x.Entity is BusinessEntity other && other.GetType() == GetType() && other.Id == Id);
                if (tracked != null)
                {
                    tracked.CurrentValues.SetValues(this);
                }
                else
                {
                    entry.State = Id == 0 ? EntityState.Added : EntityState.Modified;
                }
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

        /// <summary>The value of the property, or of a property of a property's value along a dotted path ("P14.P9_CanContainProducts").</summary>
        public T GetValue<T>(string name)
        {
            object value = this;
            foreach (string part in name.Split('.'))
            {
                PropertyInfo property = value.GetType().GetProperty(part);
                if (property == null)
                {
                    throw new ArgumentException($"{value.GetType().Name} has no property {part}", nameof(name));
                }
                value = property.GetValue(value, null);
                if (value == null)
                {
                    return default(T);
                }
            }
            if (value is T typed)
            {
                return typed;
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, target);
        }

        public void SetValue(string name, object value)
        {
            PropertyInfo property = GetType().GetProperty(name) ?? throw new ArgumentException($"{GetType().Name} has no property {name}", nameof(name));
            property.SetValue(this, value);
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
