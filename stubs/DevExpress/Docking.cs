// Stand-in for DevExpress (DevExpress.Xpf.Docking): a layout manager holding one layout group, that saves and
// restores the heights of its named panels, groups that lay their items out in a row or a column, panels
// with a caption, document panels and a document group that shows its panels as tabs (the selected one active).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml.Linq;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/docking", "DevExpress.Xpf.Docking")]

namespace DevExpress.Xpf.Docking
{
    public class DockLayoutManager : ContentControl
    {
        private static readonly GridLengthConverter mLengthConverter = new GridLengthConverter();

        public LayoutGroup LayoutRoot
        {
            get => Content as LayoutGroup;
            set => Content = value;
        }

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

    public class LayoutGroup : System.Windows.Controls.Grid
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(LayoutGroup),
            new PropertyMetadata(Orientation.Horizontal, (d, e) => ((LayoutGroup)d).PlaceItems()));

        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(
            nameof(ItemWidth), typeof(GridLength), typeof(LayoutGroup),
            new PropertyMetadata(new GridLength(1, GridUnitType.Star), (d, e) => (((LayoutGroup)d).Parent as LayoutGroup)?.PlaceItems()));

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

        public UIElementCollection Items => Children;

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
                    GridLength height = item is LayoutPanel panel ? panel.ItemHeight : new GridLength(1, GridUnitType.Star);
                    RowDefinitions.Add(new RowDefinition { Height = height });
                    SetRow(item, index);
                    SetColumn(item, 0);
                }
                index++;
            }
        }
    }

    public class LayoutPanel : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(object), typeof(LayoutPanel));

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

        public bool AllowClose { get; set; } = true;

        public bool AllowHide { get; set; } = true;

        public bool AllowSizing { get; set; } = true;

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
        public bool AllowDock { get; set; } = true;

        public bool AllowFloat { get; set; } = true;

        public bool AllowDrag { get; set; } = true;

        public bool AllowMove { get; set; } = true;

        /// <summary>Whether it is the selected panel of its document group.</summary>
        public bool IsActive { get; set; }
    }

    public class DocumentGroup : TabControl
    {
        public DocumentGroup()
        {
            ItemsSource = Items;
            ItemContainerStyle = new Style(typeof(TabItem))
            {
                Setters =
                {
                    new Setter(HeaderedContentControl.HeaderProperty, new Binding("Content." + nameof(LayoutPanel.Caption))
                    {
                        RelativeSource = RelativeSource.Self
                    })
                }
            };
            SelectionChanged += (sender, e) =>
            {
                foreach (DocumentPanel panel in Items.OfType<DocumentPanel>())
                {
                    panel.IsActive = panel == SelectedItem;
                }
            };
        }

        public new ObservableCollection<LayoutPanel> Items { get; } = new ObservableCollection<LayoutPanel>();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            foreach (DocumentPanel panel in Items.OfType<DocumentPanel>())
            {
                panel.IsActive = panel == SelectedItem;
            }
        }
    }
}
