using System.Collections.Generic;
using System.Linq;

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
    }
}
