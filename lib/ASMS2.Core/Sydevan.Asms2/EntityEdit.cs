using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using ASMS2.Licensing;
using Sydevan.Asms2.Localization;
using Sydevan.Data.Business;

namespace Sydevan.Asms2
{
    /// <summary>
    /// Edits a stored TEntity through properties of the same names: with RulesEnabled, setting Id loads the row's values;
    /// Save writes them to that row, or to a new one when Id is 0; Delete removes the row.
    /// </summary>
    public abstract class EntityEdit<TEntity> : Asms2PersistentEntity where TEntity : BusinessEntity, new()
    {
        [Key]
        public override int Id
        {
            get => base.Id;
            set
            {
                base.Id = value;
                // RulesEnabled is off during Load, so the Id that Copy sets does not trigger
                // another load.
                if (RulesEnabled)
                {
                    // Find gives null for 0 or a missing row, and the current values are then
                    // kept.
                    Load(Entities.Find(value));
                }
            }
        }

        protected static DbSet<TEntity> Entities => Asms2DbContext.GetThreadContext().Set<TEntity>();

        public override int Save()
        {
            // A vanished row throws instead of being quietly created again.
            TEntity entity = Id == 0 ? new TEntity() : Entities.Find(Id) ?? throw new InvalidOperationException($"{typeof(TEntity).Name} {Id} no longer exists");
            Copy(this, entity);
            return entity.Save();
        }

        public override void Delete()
        {
            TEntity entity = Entities.Find(Id);
            if (entity != null)
            {
                Entities.Remove(entity);
                // Deleting a row that no longer exists does nothing.
                entity.DbContext.SaveChanges();
            }
        }

        /// <summary>Takes the row's values, the key among them; nothing when there is no row.</summary>
        protected void Load(TEntity entity)
        {
            if (entity != null)
            {
                RulesEnabled = false;
                Copy(entity, this);
                RulesEnabled = true;
            }
        }

        /// <summary>A refusal of a new row beyond the number of them that the licence module grants (none without a licence).</summary>
        protected IEnumerable<ValidationResult> ValidateLicensedCount(string module, string message)
        {
            int granted = ALX_Validator.NofModule(module);
            // Only new rows are checked. With 5 granted and 5 stored, a sixth is refused. With 0
            // or fewer granted, every new row is refused.
            if (Id == 0 && (granted <= 0 || Entities.Count() >= granted))
            {
                yield return new ValidationResult(Languages.GetLocalizedString(message));
            }
        }

        private static void Copy(object source, object target)
        {
            // The target's defined properties decide what is copied.
            foreach (PropertyInfo property in Context.GetRules(target.GetType()).GetDefinedProperties())
            {
                PropertyInfo value = source.GetType().GetProperty(property.Name);
                // Types must match exactly, so int is not copied to int?. A property missing on
                // the source is skipped.
                if (value?.PropertyType == property.PropertyType)
                {
                    property.SetValue(target, value.GetValue(source));
                }
            }
        }
    }
}
