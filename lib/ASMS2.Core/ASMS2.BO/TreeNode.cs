using System;
using System.Collections.Generic;
using System.Linq;
using Sydevan.Asms2;
using Sydevan.Data.Cache;

namespace ASMS2.BO
{
    public class TreeNode<T>
    {
        public TreeNode(T data, IEnumerable<TreeNode<T>> children)
        {
            Data = data;
            Children = children.ToList();
        }

        public T Data { get; }

        public List<TreeNode<T>> Children { get; }

        /// <summary>The first node, this one or one below it, that meets the condition; null when none does.</summary>
        public TreeNode<T> Find(Predicate<TreeNode<T>> match)
        {
            return match(this) ? this : Children.Select(x => x.Find(match)).FirstOrDefault(x => x != null);
        }
    }

    public static class TreeNodeExtensions
    {
        extension(TreeNode<PropertySet> node)
        {
            /// <summary>The id of the node's property set.</summary>
            public int Key => node.Data.Id;
        }

        /// <summary>The node's property set and every set below it, each as a choice of its id and name.</summary>
        public static List<Code> GetListCodeOfChildren(this TreeNode<PropertySet> tree, TreeNode<PropertySet> node)
        {
            return tree.GetListNodeIdOfChildren(node).Select(id => new Code(new BindingRow(new Dictionary<string, object>
            {
                ["Id"] = id,
                ["Name"] = CacheFactory.Get<PropertySetTable>(id)?.Translation
            }))).ToList();
        }

        /// <summary>The ids of the node's property set and of every set below it.</summary>
        public static List<int> GetListNodeIdOfChildren(this TreeNode<PropertySet> tree, TreeNode<PropertySet> node)
        {
            return new[] { node.Data.Id }.Concat(node.Children.SelectMany(x => tree.GetListNodeIdOfChildren(x))).ToList();
        }
    }
}
