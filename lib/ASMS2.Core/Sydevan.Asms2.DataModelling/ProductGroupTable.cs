using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Sydevan.Data.Cache;

namespace Sydevan.Asms2.DataModelling
{
    /// <summary>
    /// A stored product group. Its place in the tree (parent, order, criteria) is its ProductGroupTreeTable row:
    /// the root (Id 1) has none. The products of a group are those that meet its criteria and its ancestors'.
    /// </summary>
    [Table("ProductGroup")]
    public class ProductGroupTable : Asms2PersistentEntity
    {
        private string mCriteria;

        public string Name { get; set; }

        public string Label => Name;

        /// <summary>The tree row that places the group under its parent; null for the root.</summary>
        [NotMapped]
        public ProductGroupTreeTable Parent => CacheFactory.Get<ProductGroupTreeTable>().FirstOrDefault(x => x.ChildId == Id);

        /// <summary>The parent group's id; 0 for the root.</summary>
        public int ParentId => Parent?.Id ?? 0;

        /// <summary>The groups directly under this one, in their order.</summary>
        public IEnumerable<ProductGroupTable> Children => CacheFactory.Get<ProductGroupTreeTable>()
            .Where(x => x.Id == Id)
            .OrderBy(x => x.SeqNb)
            .Select(x => CacheFactory.Get<ProductGroupTable>(x.ChildId))
            .ToList();

        /// <summary>The group's own condition on products (criteria language).</summary>
        public string Criteria => mCriteria ?? Parent?.Criteria;

        /// <summary>The group's own condition as a T-SQL WHERE condition.</summary>
        public string SqlWhere => Parent?.SqlWhere;

        /// <summary>The same group with another condition, unsaved: to try the condition.</summary>
        public ProductGroupTable SetCriteria(string criteria)
        {
            return new ProductGroupTable { Id = Id, Name = Name, mCriteria = criteria };
        }

        /// <summary>Deletes the group with its subgroups and their places in the tree.</summary>
        public override void Delete()
        {
            foreach (ProductGroupTable child in Children)
            {
                child.Delete();
            }
            Parent?.Delete();
            base.Delete();
        }
    }
}
