// Stand-in for DevExpress (DevExpress.Xpf.Grid tree list, DevExpress.Xpf.Grid.DragDrop): a tree of the rows of its
// ItemsSource, each under the row whose KeyFieldName value is its ParentFieldName value, that shows the values of its
// columns side by side under their headers; its drag-drop manager lets a node be dropped before, after or into another
// (by where it is dropped on that node's row) and raises Drop, after which the tree is read again from its rows.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Grid.DragDrop;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid.DragDrop")]

namespace DevExpress.Xpf.Grid
{
    public class TreeListNode
    {
        public object Content { get; internal set; }

        public List<TreeListNode> Nodes { get; } = new List<TreeListNode>();
    }

    public class TreeListColumn : DependencyObject
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(TreeListColumn));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string FieldName { get; set; }
    }

    public class TreeListControl : ContentControl
    {
        private const double ColumnWidth = 220;
        private readonly StackPanel mHeaders = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(20, 2, 0, 2) };
        private IEnumerable mRows;
        private TreeListDragDropManager mDragDropManager;

        public TreeListControl()
        {
            DockPanel.SetDock(mHeaders, Dock.Top);
            var panel = new DockPanel();
            panel.Children.Add(mHeaders);
            panel.Children.Add(Tree);
            Content = panel;
            Columns.CollectionChanged += (sender, e) => RefreshData();
        }

        public ObservableCollection<TreeListColumn> Columns { get; } = new ObservableCollection<TreeListColumn>();

        public string KeyFieldName { get; set; } = "Id";

        public string ParentFieldName { get; set; } = "ParentId";

        /// <summary>
        /// ItemsSource is a plain property in this stub, so it takes no data binding, and the tree
        /// is rebuilt only when it is set, Columns change or RefreshData runs; the DevExpress
        /// control's ItemsSource is a dependency property that follows collection change
        /// notifications.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => mRows;
            set
            {
                mRows = value;
                RefreshData();
            }
        }

        public TreeListDragDropManager DragDropManager
        {
            get => mDragDropManager;
            set
            {
                mDragDropManager = value;
                value.Attach(this);
            }
        }

        internal TreeView Tree { get; } = new TreeView();

        /// <summary>Builds the tree again from the present values of its rows.</summary>
        public void RefreshData()
        {
            mHeaders.Children.Clear();
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            foreach (TreeListColumn column in Columns)
            {
                var header = new TextBlock { Width = ColumnWidth, FontWeight = FontWeights.Bold };
                header.SetBinding(TextBlock.TextProperty, new Binding(nameof(TreeListColumn.Header)) { Source = column });
                mHeaders.Children.Add(header);
                var cell = new FrameworkElementFactory(typeof(TextBlock));
                cell.SetValue(WidthProperty, ColumnWidth);
                cell.SetBinding(TextBlock.TextProperty, new Binding(nameof(TreeListNode.Content) + "." + column.FieldName));
                row.AppendChild(cell);
            }
            Tree.ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding(nameof(TreeListNode.Nodes)), VisualTree = row };
            List<TreeListNode> nodes = (mRows?.Cast<object>() ?? Enumerable.Empty<object>()).Select(x => new TreeListNode { Content = x }).ToList();
            ILookup<object, TreeListNode> children = nodes.ToLookup(x => Value(x, ParentFieldName));
            foreach (TreeListNode node in nodes)
            {
                node.Nodes.AddRange(children[Value(node, KeyFieldName)]);
            }
            HashSet<object> keys = new HashSet<object>(nodes.Select(x => Value(x, KeyFieldName)));
            Tree.ItemsSource = nodes.Where(x => !keys.Contains(Value(x, ParentFieldName))).ToList();
        }

        private static object Value(TreeListNode node, string field)
        {
            return GridControl.GetRowValue(node.Content, field);
        }
    }
}

namespace DevExpress.Xpf.Grid.DragDrop
{
    public enum DropTargetType
    {
        InsertRowsBefore,
        InsertRowsAfter,
        InsertRowsIntoNode
    }

    public delegate void TreeListDropEventHandler(object sender, TreeListDropEventArgs e);

    public class TreeListDropEventArgs : System.EventArgs
    {
        public IList DraggedRows { get; internal set; }

        public TreeListNode TargetNode { get; internal set; }

        public DropTargetType DropTargetType { get; internal set; }

        public bool Handled { get; set; }
    }

    public class TreeListDragDropManager
    {
        private TreeListControl mTreeList;
        private TreeListNode mDragged;
        private Point mStart;

        public event TreeListDropEventHandler Drop;

        internal void Attach(TreeListControl treeList)
        {
            mTreeList = treeList;
            TreeView tree = treeList.Tree;
            tree.AllowDrop = true;
            tree.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                mDragged = NodeItem(e.OriginalSource)?.DataContext as TreeListNode;
                mStart = e.GetPosition(tree);
            };
            tree.PreviewMouseMove += (sender, e) =>
            {
                Vector moved = e.GetPosition(tree) - mStart;
                if (mDragged != null && e.LeftButton == MouseButtonState.Pressed
                    && (System.Math.Abs(moved.X) >= SystemParameters.MinimumHorizontalDragDistance || System.Math.Abs(moved.Y) >= SystemParameters.MinimumVerticalDragDistance))
                {
                    TreeListNode dragged = mDragged;
                    mDragged = null;
                    System.Windows.DragDrop.DoDragDrop(tree, new DataObject(typeof(TreeListNode), dragged), DragDropEffects.Move);
                }
            };
            tree.Drop += OnDrop;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            TreeViewItem target = NodeItem(e.OriginalSource);
            if (!(e.Data.GetData(typeof(TreeListNode)) is TreeListNode dragged) || target == null || target.DataContext == dragged)
            {
                return;
            }
            var header = (FrameworkElement)target.Template.FindName("PART_Header", target);
            double y = e.GetPosition(header).Y;
            // Only the one row pressed on is dragged here, while the DevExpress manager carries
            // every selected row.
            var args = new TreeListDropEventArgs
            {
                DraggedRows = new List<TreeListNode> { dragged },
                TargetNode = (TreeListNode)target.DataContext,
                DropTargetType = y < header.ActualHeight / 4 ? DropTargetType.InsertRowsBefore
                    : y > header.ActualHeight * 3 / 4 ? DropTargetType.InsertRowsAfter : DropTargetType.InsertRowsIntoNode
            };
            Drop?.Invoke(mTreeList, args);
            e.Handled = true;
            // When Drop leaves Handled false, this stub moves nothing and only reads the tree
            // again from its rows, so a handler has to change the rows itself; the DevExpress
            // manager carries out the move itself in that case.
            if (!args.Handled)
            {
                mTreeList.RefreshData();
            }
        }

        private static TreeViewItem NodeItem(object source)
        {
            for (DependencyObject element = source as Visual; element != null; element = VisualTreeHelper.GetParent(element))
            {
                if (element is TreeViewItem item)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
