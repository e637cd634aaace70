// Stand-in for DevExpress (DevExpress.Xpf.LayoutControl): a group box with a header, on WPF's own GroupBox; a dock
// layout control that docks its items to its sides and fills the rest with its Client item; a layout control that
// stacks its items; layout groups that stack their items under a header, which collapses and expands a collapsible
// group, and layout items that show a label beside their content.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/layoutcontrol", "DevExpress.Xpf.LayoutControl")]

namespace DevExpress.Xpf.LayoutControl
{
    public class GroupBox : System.Windows.Controls.GroupBox
    {
    }

    public enum Dock
    {
        Left,
        Top,
        Right,
        Bottom,
        Client
    }

    public class DockLayoutControl : ItemsControl
    {
        public static readonly DependencyProperty DockProperty = DependencyProperty.RegisterAttached(
            "Dock", typeof(Dock), typeof(DockLayoutControl), new PropertyMetadata(Dock.Client, (d, e) =>
            {
                if ((Dock)e.NewValue != Dock.Client)
                {
                    DockPanel.SetDock((UIElement)d, (System.Windows.Controls.Dock)e.NewValue);
                }
            }));

        static DockLayoutControl()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(DockLayoutControl),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(DockPanel)))));
        }

        public static Dock GetDock(UIElement element)
        {
            return (Dock)element.GetValue(DockProperty);
        }

        public static void SetDock(UIElement element, Dock value)
        {
            element.SetValue(DockProperty, value);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Only the first Client item is moved last, and only once at initialization, so the
            // DockPanel's last child fills the remaining space. Items added later keep their
            // place. DevExpress's DockLayoutControl gives its Client item the remaining space
            // wherever that item stands.
            UIElement client = Items.OfType<UIElement>().FirstOrDefault(x => GetDock(x) == Dock.Client);
            if (client != null)
            {
                Items.Remove(client);
                Items.Add(client);
            }
        }
    }

    public class LayoutControl : StackPanel
    {
    }

    /// <summary>
    /// DevExpress's LayoutGroupView also has a Tabs view, which shows child groups as tabs. That
    /// view is absent here.
    /// </summary>
    public enum LayoutGroupView
    {
        Group,
        GroupBox
    }

    /// <summary>Stacks its children; a GroupBox group shows its header above them, a click on which collapses or expands it.</summary>
    public class LayoutGroup : Panel
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(LayoutGroup),
            new PropertyMetadata((d, e) => ((LayoutGroup)d).mHeader.Content = e.NewValue));

        private readonly ToggleButton mHeader = new ToggleButton { HorizontalContentAlignment = HorizontalAlignment.Left };
        private bool mIsCollapsed;
        private LayoutGroupView mView;

        public LayoutGroup()
        {
            mHeader.Click += (s, e) =>
            {
                if (IsCollapsible)
                {
                    IsCollapsed = !IsCollapsed;
                }
            };
            AddVisualChild(mHeader);
        }

        public event EventHandler Collapsed;

        public event EventHandler Expanded;

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        public LayoutGroupView View
        {
            get => mView;
            set
            {
                mView = value;
                InvalidateMeasure();
            }
        }

        public bool IsCollapsible { get; set; }

        public bool IsCollapsed
        {
            get => mIsCollapsed;
            set
            {
                if (mIsCollapsed != value)
                {
                    mIsCollapsed = value;
                    InvalidateMeasure();
                    (value ? Collapsed : Expanded)?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private bool ShowsHeader => View == LayoutGroupView.GroupBox;

        protected override int VisualChildrenCount => base.VisualChildrenCount + 1;

        protected override Visual GetVisualChild(int index)
        {
            return index == base.VisualChildrenCount ? mHeader : base.GetVisualChild(index);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0;
            double height = 0;
            if (ShowsHeader)
            {
                mHeader.Measure(availableSize);
                width = mHeader.DesiredSize.Width;
                height = mHeader.DesiredSize.Height;
            }
            if (!IsCollapsed)
            {
                bool vertical = Orientation == Orientation.Vertical;
                double across = 0;
                double along = 0;
                foreach (UIElement child in InternalChildren)
                {
                    child.Measure(vertical ? new Size(availableSize.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, availableSize.Height));
                    along += vertical ? child.DesiredSize.Height : child.DesiredSize.Width;
                    across = Math.Max(across, vertical ? child.DesiredSize.Width : child.DesiredSize.Height);
                }
                width = Math.Max(width, vertical ? across : along);
                height += vertical ? along : across;
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double top = 0;
            mHeader.Arrange(ShowsHeader ? new Rect(0, 0, finalSize.Width, mHeader.DesiredSize.Height) : new Rect());
            if (ShowsHeader)
            {
                top = mHeader.DesiredSize.Height;
            }
            double offset = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (IsCollapsed)
                {
                    child.Arrange(new Rect());
                }
                else if (Orientation == Orientation.Vertical)
                {
                    child.Arrange(new Rect(0, top + offset, finalSize.Width, child.DesiredSize.Height));
                    offset += child.DesiredSize.Height;
                }
                else
                {
                    child.Arrange(new Rect(offset, top, child.DesiredSize.Width, finalSize.Height - top));
                    offset += child.DesiredSize.Width;
                }
            }
            return finalSize;
        }
    }

    /// <summary>Shows its label beside its content.</summary>
    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(object), typeof(LayoutItem));

        private static readonly ControlTemplate mTemplate = CreateTemplate();

        public LayoutItem()
        {
            Template = mTemplate;
        }

        public object Label
        {
            get => GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        private static ControlTemplate CreateTemplate()
        {
            var label = new FrameworkElementFactory(typeof(ContentPresenter));
            label.SetValue(DockPanel.DockProperty, System.Windows.Controls.Dock.Left);
            label.SetValue(MarginProperty, new Thickness(0, 2, 6, 2));
            // Every label gets a fixed width of 120 here. DevExpress sizes the labels of a group's
            // items so that they line up with each other.
            label.SetValue(WidthProperty, 120.0);
            label.SetBinding(ContentPresenter.ContentProperty,
                new System.Windows.Data.Binding(nameof(Label)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(label);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            return new ControlTemplate(typeof(LayoutItem)) { VisualTree = root };
        }
    }
}
