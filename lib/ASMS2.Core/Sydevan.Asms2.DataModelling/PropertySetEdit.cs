using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using ASMS2.BO.Generic;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2.DataModelling
{
    /// <summary>
    /// Edits a property set's own data; with forceSaveName, saving also gives each row of the set
    /// the name its NameFormula makes of the row's values.
    /// </summary>
    public class PropertySetEdit : EntityEdit<PropertySetTable>
    {
        public bool forceSaveName;

        [Required]
        public string Name { get; set; }

        [Browsable(false)]
        public int Type { get; set; }

        public bool? HasName { get; set; }

        public string NameFormula { get; set; }

        public bool AllowUsersToDeleteValues { get; set; }

        public static PropertySetEdit Get(int id)
        {
            return new PropertySetEdit { RulesEnabled = true, Id = id };
        }

        public override int Save()
        {
            int count = base.Save();
            CacheFactory.Invalidate<PropertySetTable>();
            if (forceSaveName && !string.IsNullOrWhiteSpace(NameFormula))
            {
                PropertySetTable set = CacheFactory.Get<PropertySetTable>(Id);
                foreach (Asms2PropertySet row in CacheFactory.GetCache(set.Name).EnsureAll().OfType<Asms2PropertySet>().Where(x => x is PropertySetRow || x.GetValue<int>("TypeId") == Id))
                {
                    row.Name = ExtendedDataSet.Evaluator(NameFormula, row.ToDictionary())?.ToString();
                    row.Save();
                }
            }
            return count;
        }
    }

    /// <summary>A new property set (a user-defined entity type) of the given kind.</summary>
    public class CreatePropertySet : BusinessEntity
    {
        [Required]
        public string Name { get; set; }

        [Browsable(false)]
        public int Type { get; set; }

        /// <summary>Saves the set, with its own table [Name] (Id, Name) when no entity class holds its rows, and gives its id.</summary>
        public override int Save()
        {
            var set = new PropertySetTable { Name = Name.Trim(), Type = Type };
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                context.PropertySetTables.Add(set);
                context.SaveChanges();
                if (set.GetEntityType() == null)
                {
                    context.Database.ExecuteSqlCommand($"CREATE TABLE {DynamicDbContext.QuoteName(set.Name)} ([Id] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY, [Name] NVARCHAR(MAX) NULL)");
                }
                transaction.Commit();
            }
            CacheFactory.Invalidate<PropertySetTable>();
            return set.Id;
        }
    }

    /// <summary>A new product type under the product type ProductId.</summary>
    public class CreateProductType : BusinessEntity
    {
        [Required]
        public string Name { get; set; }

        public int? ProductId { get; set; }

        /// <summary>Saves the type and gives its id.</summary>
        public override int Save()
        {
            var set = new PropertySetTable { Name = Name.Trim(), Type = PropertySetType.ProductForm, ParentId = ProductId };
            set.Save();
            CacheFactory.Invalidate<PropertySetTable>();
            return set.Id;
        }
    }

    /// <summary>A new container type: a location type under the Container type.</summary>
    public class CreateLocationType : BusinessEntity
    {
        [Required]
        public string Name { get; set; }

        /// <summary>Saves the type and gives its id.</summary>
        public override int Save()
        {
            int containerId = CacheFactory.Get<PropertySetTable>().Single(x => x.Type == PropertySetType.Location && x.Name == "Container").Id;
            var set = new PropertySetTable { Name = Name.Trim(), Type = PropertySetType.Location, ParentId = containerId };
            set.Save();
            CacheFactory.Invalidate<PropertySetTable>();
            return set.Id;
        }
    }

    /// <summary>A label of a property or property set in one language.</summary>
    public class LabelTranslation
    {
        public string Language { get; set; }

        public string Label { get; set; }
    }

    /// <summary>The labels of a property set in each language the application uses.</summary>
    public class PropertySetTranslations
    {
        [Browsable(false)]
        public int Id { get; set; }

        public List<LabelTranslation> Translations { get; set; }

        public static PropertySetTranslations Get(int id)
        {
            List<Translation> stored = CacheFactory.Get<Translation>().Where(x => x.FKId == id && x.Type == "PropertySet").ToList();
            return new PropertySetTranslations
            {
                Id = id,
                Translations = (ASMS2.BO.Translation.USED_LANGUAGES ?? ASMS2.BO.Translation.APP_LANGUAGES)
                    .Select(l => new LabelTranslation { Language = l.ShortName, Label = stored.FirstOrDefault(x => x.LanguageCd == l.ShortName)?.Label })
                    .ToList()
            };
        }

        public void Save()
        {
            Translation.SaveLabels(Id, "PropertySet", Translations.Select(x => new KeyValuePair<string, string>(x.Language, x.Label)));
        }
    }
}
