// Stand-in for DevExpress (DevExpress.Xpf.Docking): a layout manager holding one layout group, that saves and
// restores the heights of its named panels, groups that lay their items out in a row or a column, panels
// with a caption, document panels and a document group that shows its panels as tabs (the selected one active); the
// manager's dock controller hides a panel (collapsed) and restores it, raising the manager's events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using DevExpress.Xpf.Docking.Base;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/docking", "DevExpress.Xpf.Docking")]

namespace DevExpress.Xpf.Docking
{
    public enum ClosingBehavior
    {
        Default,
        RemoveWithLastTab
    }

    public enum ClosePageButtonShowMode
    {
        Default,
        InAllTabPageHeaders
    }

    public class DockLayoutManager : ContentControl
    {
        private static readonly GridLengthConverter mLengthConverter = new GridLengthConverter();

        public DockLayoutManager()
        {
            DockController = new DockController(this);
        }

        /// <summary>
        /// DockItemExpanded, DockItemActivating and DockItemCollapsed are never raised in this
        /// stub. DevExpress raises them as panels are expanded, activated and collapsed.
        /// </summary>
        public event EventHandler<DockItemExpandedEventArgs> DockItemExpanded;

        public event EventHandler<ItemCancelEventArgs> DockItemRestoring;

        public event EventHandler<ItemCancelEventArgs> DockItemActivating;

        public event EventHandler<DockItemCollapsedEventArgs> DockItemCollapsed;

        public event EventHandler<ItemEventArgs> DockItemHidden;

        public DockController DockController { get; }

        /// <summary>
        /// ClosingBehavior is only stored in this stub and changes nothing. In DevExpress it
        /// decides what closing a panel does.
        /// </summary>
        public ClosingBehavior ClosingBehavior { get; set; }

        internal void OnHidden(BaseLayoutItem item)
        {
            DockItemHidden?.Invoke(this, new ItemEventArgs { Item = item });
        }

        internal bool OnRestoring(BaseLayoutItem item)
        {
            var e = new ItemCancelEventArgs { Item = item };
            DockItemRestoring?.Invoke(this, e);
            return !e.Cancel;
        }

        public LayoutGroup LayoutRoot
        {
            get => Content as LayoutGroup;
            set => Content = value;
        }

        /// <summary>
        /// Only the ItemHeight of each named LayoutPanel is written here, and
        /// RestoreLayoutFromStream reads back only those heights. DevExpress saves and restores the
        /// whole layout.
        /// </summary>
        public void SaveLayoutToStream(Stream stream)
        {
            new XElement("Layout", Panels().Select(p => new XElement("Panel",
                new XAttribute("Name", p.Name),
                new XAttribute("ItemHeight", mLengthConverter.ConvertToInvariantString(p.ItemHeight))))).Save(stream);
        }

        public void RestoreLayoutFromStream(Stream stream)
        {
            Dictionary<string, LayoutPanel> panels = Panels().ToDictionary(p => p.Name);
            foreach (XElement saved in XElement.Load(stream).Elements("Panel"))
            {
                if (panels.TryGetValue((string)saved.Attribute("Name"), out LayoutPanel panel))
                {
                    panel.ItemHeight = (GridLength)mLengthConverter.ConvertFromInvariantString((string)saved.Attribute("ItemHeight"));
                }
            }
        }

        private IEnumerable<LayoutPanel> Panels()
        {
            return Descendants(this).OfType<LayoutPanel>().Where(p => !string.IsNullOrEmpty(p.Name));
        }

        private static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
        {
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                yield return child;
                foreach (DependencyObject descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }

    /// <summary>Hides a panel (collapses it) and restores it.</summary>
    public class DockController
    {
        private readonly DockLayoutManager mManager;

        internal DockController(DockLayoutManager manager)
        {
            mManager = manager;
        }

        /// <summary>
        /// The side is ignored and the item is only collapsed in this stub. DevExpress auto-hides
        /// the item at that side of the layout.
        /// </summary>
        public void Hide(BaseLayoutItem item, Dock side)
        {
            item.Visibility = Visibility.Collapsed;
            mManager.OnHidden(item);
        }

        public void Restore(BaseLayoutItem item)
        {
            if (mManager.OnRestoring(item))
            {
                item.Visibility = Visibility.Visible;
            }
        }
    }

    public class LayoutGroup : System.Windows.Controls.Grid
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(object), typeof(LayoutGroup));

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(
            nameof(ItemHeight), typeof(GridLength), typeof(LayoutGroup),
            new PropertyMetadata(new GridLength(1, GridUnitType.Star),
                (d, e) => (((LayoutGroup)d).Parent as LayoutGroup)?.PlaceItems()));

        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(
            nameof(ItemWidth), typeof(GridLength), typeof(LayoutGroup),
            new PropertyMetadata(new GridLength(1, GridUnitType.Star),
                (d, e) => (((LayoutGroup)d).Parent as LayoutGroup)?.PlaceItems()));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(LayoutGroup),
            new PropertyMetadata(Orientation.Horizontal, (d, e) => ((LayoutGroup)d).PlaceItems()));

        public GridLength ItemWidth
        {
            get => (GridLength)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public object Caption
        {
            get => GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public GridLength ItemHeight
        {
            get => (GridLength)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        public string MaximizeElementName { get; set; }

        public UIElementCollection Items => Children;

        public void Add(UIElement item)
        {
            Children.Add(item);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            PlaceItems();
        }

        internal void PlaceItems()
        {
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            int index = 0;
            foreach (UIElement item in Children)
            {
                if (Orientation == Orientation.Horizontal)
                {
                    GridLength width = item is LayoutPanel panel ? panel.ItemWidth
                        : item is LayoutGroup group ? group.ItemWidth : new GridLength(1, GridUnitType.Star);
                    ColumnDefinitions.Add(new ColumnDefinition { Width = width });
                    SetRow(item, 0);
                    SetColumn(item, index);
                }
                else
                {
                    GridLength height = item is LayoutPanel panel ? panel.ItemHeight
                        : item is LayoutGroup group ? group.ItemHeight : new GridLength(1, GridUnitType.Star);
                    RowDefinitions.Add(new RowDefinition { Height = height });
                    SetRow(item, index);
                    SetColumn(item, 0);
                }
                index++;
            }
        }
    }

    public class BaseLayoutItem : ContentControl
    {
    }

    public class LayoutPanel : BaseLayoutItem
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(object), typeof(LayoutPanel));

        public static readonly DependencyProperty CaptionImageProperty = DependencyProperty.Register(
            nameof(CaptionImage), typeof(ImageSource), typeof(LayoutPanel));

        public static readonly DependencyProperty ShowCaptionProperty = DependencyProperty.Register(
            nameof(ShowCaption), typeof(bool), typeof(LayoutPanel), new PropertyMetadata(true));

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(
            nameof(ItemHeight), typeof(GridLength), typeof(LayoutPanel),
            new PropertyMetadata(new GridLength(1, GridUnitType.Star),
                (d, e) => (((LayoutPanel)d).Parent as LayoutGroup)?.PlaceItems()));

        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(
            nameof(ItemWidth), typeof(GridLength), typeof(LayoutPanel),
            new PropertyMetadata(new GridLength(1, GridUnitType.Star),
                (d, e) => (((LayoutPanel)d).Parent as LayoutGroup)?.PlaceItems()));

        private static readonly ControlTemplate mTemplate = CreateTemplate();

        public LayoutPanel()
        {
            Template = mTemplate;
        }

        public object Caption
        {
            get => GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public ImageSource CaptionImage
        {
            get => (ImageSource)GetValue(CaptionImageProperty);
            set => SetValue(CaptionImageProperty, value);
        }

        public bool ShowCaption
        {
            get => (bool)GetValue(ShowCaptionProperty);
            set => SetValue(ShowCaptionProperty, value);
        }

        public GridLength ItemHeight
        {
            get => (GridLength)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        public GridLength ItemWidth
        {
            get => (GridLength)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        /// <summary>
        /// These Allow and Show flags, like AutoHidden, are only stored in this stub and change
        /// nothing. In DevExpress they govern what the user may do with the panel and which buttons
        /// it shows.
        /// </summary>
        public bool AllowClose { get; set; } = true;

        /// <summary>Whether the panel is hidden to the side of its window.</summary>
        public bool AutoHidden { get; set; }

        public bool AllowHide { get; set; } = true;

        public bool AllowSizing { get; set; } = true;

        public bool AllowDock { get; set; } = true;

        public bool AllowFloat { get; set; } = true;

        public bool AllowDrag { get; set; } = true;

        public bool AllowMove { get; set; } = true;

        public bool AllowMaximize { get; set; } = true;

        public bool AllowMinimize { get; set; } = true;

        public bool AllowRestore { get; set; } = true;

        public bool AllowActivate { get; set; } = true;

        public bool ShowCloseButton { get; set; } = true;

        public bool ShowMaximizeButton { get; set; } = true;

        private static ControlTemplate CreateTemplate()
        {
            var caption = new FrameworkElementFactory(typeof(ContentPresenter));
            caption.SetValue(DockPanel.DockProperty, Dock.Top);
            caption.SetValue(MarginProperty, new Thickness(4, 2, 4, 2));
            caption.SetValue(TextElement.FontWeightProperty, FontWeights.Bold);
            caption.SetBinding(ContentPresenter.ContentProperty,
                new Binding(nameof(Caption)) { RelativeSource = RelativeSource.TemplatedParent });
            caption.SetBinding(VisibilityProperty, new Binding(nameof(ShowCaption))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });

            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(caption);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            return new ControlTemplate(typeof(LayoutPanel)) { VisualTree = root };
        }
    }

    public class DocumentPanel : LayoutPanel
    {
        /// <summary>Whether it is the selected panel of its document group.</summary>
        public bool IsActive { get; set; }
    }

    /// <summary>A group that shows its panels as tabs.</summary>
    public class DocumentGroup : LayoutGroup
    {
        private readonly TabControl mTabs = new TabControl();

        public DocumentGroup()
        {
            mTabs.ItemsSource = Items;
            mTabs.ItemContainerStyle = new Style(typeof(TabItem))
            {
                Setters =
                {
                    new Setter(HeaderedContentControl.HeaderProperty, new Binding("Content." + nameof(LayoutPanel.Caption))
                    {
                        RelativeSource = RelativeSource.Self
                    })
                }
            };
            mTabs.SelectionChanged += (sender, e) =>
            {
                if (e.OriginalSource != mTabs)
                {
                    return;
                }
                foreach (DocumentPanel panel in Items.OfType<DocumentPanel>())
                {
                    panel.IsActive = panel == SelectedItem;
                }
                SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs { Item = SelectedItem });
            };
            Children.Add(mTabs);
        }

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        public new ObservableCollection<LayoutPanel> Items { get; } = new ObservableCollection<LayoutPanel>();

        public LayoutPanel SelectedItem
        {
            get => mTabs.SelectedItem as LayoutPanel;
            set => mTabs.SelectedItem = value;
        }

        /// <summary>
        /// ShowTabForSinglePage and ClosePageButtonShowMode are only stored in this stub and change
        /// nothing. DevExpress uses them to decide whether a lone page shows a tab and where close
        /// buttons show.
        /// </summary>
        public bool ShowTabForSinglePage { get; set; } = true;

        public ClosePageButtonShowMode ClosePageButtonShowMode { get; set; }

        public void Add(LayoutPanel panel)
        {
            Items.Add(panel);
            SelectedItem ??= panel;
        }

        public void Clear()
        {
            Items.Clear();
        }

        public int GetChildrenCount()
        {
            return Items.Count;
        }
    }
}

namespace DevExpress.Xpf.Docking.Base
{
    public class ItemEventArgs : EventArgs
    {
        public BaseLayoutItem Item { get; set; }
    }

    public class ItemCancelEventArgs : ItemEventArgs
    {
        public bool Cancel { get; set; }
    }

    public class DockItemExpandedEventArgs : ItemEventArgs
    {
    }

    public class DockItemCollapsedEventArgs : ItemEventArgs
    {
    }

    public class SelectedItemChangedEventArgs : ItemEventArgs
    {
    }
}
