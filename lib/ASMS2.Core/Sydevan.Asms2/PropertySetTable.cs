using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2
{
    /// <summary>
    /// A stored property set: a user-defined entity type whose properties are the columns of its table.
    /// A set with a parent extends it (a product type extends the product root, and so on).
    /// </summary>
    [Table("PropertySet")]
    public partial class PropertySetTable : BusinessEntity
    {
        /// <summary>The kinds of property set, as Type stores them.</summary>
        public static class propertySetType
        {
            public const int Entity = 0;
            public const int Product = 1;
            public const int Location = 2;
            public const int Component = 6;
        }

        public string Name { get; set; }
        public int? ParentId { get; set; }
        public int Type { get; set; }

        /// <summary>Expression over the set's columns that gives a row its name.</summary>
        public string NameFormula { get; set; }

        /// <summary>Whether the set's rows are known by their name.</summary>
        public bool? HasName { get; set; }

        /// <summary>Whether users, outside the data modelling, may delete the set's rows.</summary>
        public bool AllowUsersToDeleteValues { get; set; }

        /// <summary>Whether a row that references the set may hold its own values instead of one of its named rows.</summary>
        public bool AllowCustomValues { get; set; }

        /// <summary>Whether users, outside the data modelling, may edit the set's rows.</summary>
        public bool AllowUsersToEditValues { get; set; }

        /// <summary>The set's label in the current language; its name when it has none.</summary>
        [NotMapped]
        public string Translation => CacheFactory.Get<Translation>()
            .Where(x => x.LanguageCd == ASMS2.BO.Translation.CURRENT_LANGUAGE && x.FKId == Id && x.Type == "PropertySet")
            .Select(x => x.Label)
            .FirstOrDefault(x => !string.IsNullOrEmpty(x)) ?? Name;

        /// <summary>The property set of that kind (sales orders, reservations, …), of which there is one.</summary>
        public static PropertySetTable GetCustomPropertySet(int type)
        {
            return CacheFactory.Get<PropertySetTable>().Single(x => x.Type == type);
        }

        /// <summary>The ids of the location types allowed within locations of this type.</summary>
        public List<int> GetChildPropertySets()
        {
            return CacheFactory.Get<PropertySetSets>().Where(x => x.Id == Id).Select(x => x.ChildId).ToList();
        }

        /// <summary>The stored properties of a product, which a product group's criteria names.</summary>
        public static IReadOnlyList<PropertyInfo> GetProductProperties()
        {
            return Context.GetRules(typeof(Product)).GetDefinedProperties();
        }

        /// <summary>A new row of this set's entity class (Product, Location, …) of this type, in the current context; added to it when asked.</summary>
        public BusinessEntity CreateEntity(bool addToContext)
        {
            var entity = (BusinessEntity)Activator.CreateInstance(GetEntityType());
            entity.DbContext = DynamicDbContext.GetCurrent();
            entity.GetType().GetProperty("TypeId")?.SetValue(entity, Id);
            if (addToContext)
            {
                entity.DbContext.Set(entity.GetType()).Add(entity);
            }
            return entity;
        }

        /// <summary>
        /// The entity class of the set's rows: Product for a product type, else the model's class named after its root set
        /// (in any namespace); null for a set without one, whose rows are in its own table.
        /// </summary>
        public Type GetEntityType()
        {
            if (Type == propertySetType.Product)
            {
                return typeof(Product);
            }
            string name = GetRoot().Name;
            return Asms2DbContext.EntitySets
                .Select(x => x.PropertyType.GetGenericArguments()[0])
                .FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The table of the set's rows: its entity class's one table, else the table named after its root set.</summary>
        public string GetTableName()
        {
            return GetEntityType()?.GetTableName() ?? GetRoot().Name;
        }

        /// <summary>Saves the set; a set with its own table, saved under a new name, renames its table in the same transaction.</summary>
        public override int Save()
        {
            DynamicDbContext context = DbContext ?? DynamicDbContext.GetCurrent();
            string stored = context.Set<PropertySetTable>().AsNoTracking().Where(x => x.Id == Id).Select(x => x.Name).FirstOrDefault();
            if (stored == null || stored == Name || ParentId.HasValue || GetEntityType() != null)
            {
                return base.Save();
            }
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                int count = base.Save();
                context.Database.ExecuteSqlCommand("EXEC sp_rename @p0, @p1", DynamicDbContext.QuoteName(stored), Name);
                transaction.Commit();
                return count;
            }
        }

        private PropertySetTable GetRoot()
        {
            PropertySetTable root = this;
            while (root.ParentId.HasValue)
            {
                root = CacheFactory.Get<PropertySetTable>(root.ParentId.Value);
            }
            return root;
        }
    }
}
