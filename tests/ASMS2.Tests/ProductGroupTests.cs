/*
 * Checks how product groups take their place in the tree from ProductGroupTreeTable rows in the
 * shared cache, and how deleting a group removes the groups below it. Each placement row gives the
 * parent Id, the ChildId, the SeqNb order among siblings and the child's Criteria. Putting a new
 * set of placements into the cache moves groups that were fetched earlier. The delete test copies
 * the cached rows into a Store so it can check what removal leaves behind.
 */
using System.Linq;
using Sydevan.Asms2.DataModelling;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    public class ProductGroupTests
    {
        /// <summary>
        /// The criteria belong to the child, and SeqNb orders the children of the same parent.
        /// </summary>
        private static ProductGroupTreeTable Place(int parent, int child, int seqNb, string criteria)
        {
            return new ProductGroupTreeTable { Id = parent, ChildId = child, SeqNb = seqNb, Criteria = criteria };
        }

        [Fact]
        public void GroupsFollowTheirPlacesInTheTreeAndKeepTheirOwnCriteria()
        {
            CacheFactory.Put(new[] { "All", "Bolts", "Steel bolts", "Nuts" }.Select((x, i) => new ProductGroupTable { Id = i + 1, Name = x }));
            CacheFactory.Put(new[] { Place(1, 2, 2, "[Name] Like 'Bolt%'"), Place(1, 4, 1, "[Name] Like 'Nut%'"), Place(2, 3, 0, "[TypeId] In (3, 4)") });
            ProductGroupTable root = CacheFactory.Get<ProductGroupTable>(1);
            ProductGroupTable steel = CacheFactory.Get<ProductGroupTable>(3);

            // Children are ordered by SeqNb: Nuts (1) comes before Bolts (2), giving 4 then 2.
            Assert.Equal(new[] { 4, 2 }, root.Children.Select(x => x.Id));
            // The root has no placement of its own, so its ParentId is 0 and its Parent is null.
            Assert.Equal((0, null), (root.ParentId, root.Parent));
            Assert.Equal((2, "[TypeId] In (3, 4)"), (steel.ParentId, steel.Criteria));
            // SetCriteria leaves steel's own Criteria as they were, and the group it returns keeps
            // parent 2.
            ProductGroupTable tried = steel.SetCriteria("[Name] Like 'M8%' And [TypeId] In (3, 4)");
            Assert.Equal((2, "[TypeId] In (3, 4)"), (tried.ParentId, steel.Criteria));

            // Dropped into Nuts, first among its children: the group takes its new parent and keeps its own criteria.
            CacheFactory.Put(new[] { Place(1, 2, 2, null), Place(1, 4, 1, null), Place(4, 3, 0, "[TypeId] In (3, 4)") });
            // steel was fetched before the new placements, yet it already shows parent 4 and the
            // criteria from its new placement row.
            Assert.Equal((4, "[TypeId] In (3, 4)"), (steel.ParentId, steel.Criteria));
            Assert.Equal(new[] { 3 }, CacheFactory.Get<ProductGroupTable>(4).Children.Select(x => x.Id));
            Assert.Empty(CacheFactory.Get<ProductGroupTable>(2).Children);
        }

        [Fact]
        public void ADeletedGroupTakesItsSubgroupsAndTheirPlacesInTheTreeWithIt()
        {
            var groups = new[] { "All", "Bolts", "Steel bolts", "Nuts" }.Select((x, i) => new ProductGroupTable { Id = i + 1, Name = x }).ToList();
            var places = new[] { Place(1, 2, 2, null), Place(1, 4, 1, null), Place(2, 3, 0, null) };
            CacheFactory.Put(groups);
            CacheFactory.Put(places);
            using (var store = new Store())
            {
                groups.ForEach(x => store.Add("ProductGroup", new { x.Id, x.Name }));
                // The store gets the same groups and placements as the cache, so the delete can
                // remove matching rows.
                places.ToList().ForEach(x => store.Add("ProductGroupTree", new { x.Id, x.ChildId, x.SeqNb, x.Criteria, x.SqlWhere }));

                // Deleting Bolts (2) also removes Steel bolts (3) below it and the placements 1→2
                // and 2→3, leaving groups 1 and 4 and the single placement 1→4.
                CacheFactory.Get<ProductGroupTable>(2).Delete();

                Assert.Equal(new[] { 1, 4 }, store.Rows("ProductGroup").Select(x => (int)x["Id"]));
                Assert.Equal(new[] { (1, 4) }, store.Rows("ProductGroupTree").Select(x => ((int)x["Id"], (int)x["ChildId"])));
            }
        }
    }
}
