// Stand-in for DevExpress (DevExpress.Xpf.Navigation): a navigation pane that shows its nav buttons in a row.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/navigation", "DevExpress.Xpf.Navigation")]

namespace DevExpress.Xpf.Navigation
{
    public class TileNavPane : ItemsControl
    {
        public TileNavPane()
        {
            ItemsPanel = new ItemsPanelTemplate(new System.Windows.FrameworkElementFactory(typeof(StackPanel)) { });
            ((System.Windows.FrameworkElementFactory)ItemsPanel.VisualTree).SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsSource = NavButtons;
        }

        public ObservableCollection<NavButton> NavButtons { get; } = new ObservableCollection<NavButton>();
    }

    public class NavButton : Button
    {
        public bool IsMain { get; set; }
    }
}
