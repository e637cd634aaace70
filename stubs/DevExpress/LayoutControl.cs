// Stand-in for DevExpress (DevExpress.Xpf.LayoutControl): a group box with a header, on WPF's own GroupBox; a dock
// layout control that docks its items to its sides and fills the rest with its Client item; a layout control that
// stacks its items.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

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
}
