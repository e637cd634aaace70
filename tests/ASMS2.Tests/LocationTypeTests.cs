using ASMS2.BO;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    public class LocationTypeTests
    {
        private static TreeNode<PropertySet> Node(int id, params TreeNode<PropertySet>[] children)
        {
            return new TreeNode<PropertySet>(new PropertySet(new PropertySetTable { Id = id }, new Property[0], null), children);
        }

        [Fact]
        public void AllowedChildTypesAreTheTypesRowsAndATypeComesWithItsSubtypes()
        {
            CacheFactory.Put(new[]
            {
                new PropertySetSets { Id = 1, ChildId = 3 },
                new PropertySetSets { Id = 1, ChildId = 4 },
                new PropertySetSets { Id = 3, ChildId = 5 }
            });

            Assert.Equal(new[] { 3, 4 }, new PropertySetTable { Id = 1 }.GetChildPropertySets());
            Assert.Equal(new[] { 5 }, new PropertySetTable { Id = 3 }.GetChildPropertySets());
            Assert.Empty(new PropertySetTable { Id = 5 }.GetChildPropertySets());

            TreeNode<PropertySet> tree = Node(1, Node(2, Node(6, Node(7))), Node(8));
            Assert.Equal(new[] { 6, 7 }, tree.GetListNodeIdOfChildren(tree.Find(x => x.Data.Id == 6)));
            Assert.Equal(new[] { 1, 2, 6, 7, 8 }, tree.GetListNodeIdOfChildren(tree));
            Assert.Null(tree.Find(x => x.Data.Id == 9));
        }
    }
}
