// Stand-in for DevExpress (DevExpress.Xpf.Navigation): a pane that shows its nav buttons in a row (those aligned right
// at its right end), and a tile bar that lists its items in a row; a selected tile with a flyout shows its flyout
// content below it.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/navigation", "DevExpress.Xpf.Navigation")]

namespace DevExpress.Xpf.Navigation
{
    public class NavButton : Button
    {
        public bool IsMain { get; set; }
    }

    public class TileNavPane : ContentControl
    {
        public TileNavPane()
        {
            var panel = new DockPanel { LastChildFill = false };
            Content = panel;
            NavButtons.CollectionChanged += (sender, e) =>
            {
                panel.Children.Clear();
                foreach (NavButton button in NavButtons)
                {
                    DockPanel.SetDock(button, button.HorizontalAlignment == HorizontalAlignment.Right ? Dock.Right : Dock.Left);
                    panel.Children.Add(button);
                }
            };
        }

        public ObservableCollection<NavButton> NavButtons { get; } = new ObservableCollection<NavButton>();
    }

    public class TileBar : ListBox
    {
        static TileBar()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(TileBar), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TileBarItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TileBarItem;
        }
    }

    public class TileBarItem : ListBoxItem
    {
        public static readonly DependencyProperty TileGlyphProperty = DependencyProperty.Register(
            nameof(TileGlyph), typeof(object), typeof(TileBarItem));

        public static readonly DependencyProperty ShowFlyoutButtonProperty = DependencyProperty.Register(
            nameof(ShowFlyoutButton), typeof(bool), typeof(TileBarItem));

        public static readonly DependencyProperty FlyoutContentProperty = DependencyProperty.Register(
            nameof(FlyoutContent), typeof(object), typeof(TileBarItem));

        public static readonly DependencyProperty FlyoutContentTemplateProperty = DependencyProperty.Register(
            nameof(FlyoutContentTemplate), typeof(DataTemplate), typeof(TileBarItem));

        /// <summary>
        /// TileGlyph is stored but never shown in this stub, unlike DevExpress, where the tile
        /// displays it as its image.
        /// </summary>
        public object TileGlyph
        {
            get => GetValue(TileGlyphProperty);
            set => SetValue(TileGlyphProperty, value);
        }

        public bool ShowFlyoutButton
        {
            get => (bool)GetValue(ShowFlyoutButtonProperty);
            set => SetValue(ShowFlyoutButtonProperty, value);
        }

        public object FlyoutContent
        {
            get => GetValue(FlyoutContentProperty);
            set => SetValue(FlyoutContentProperty, value);
        }

        public DataTemplate FlyoutContentTemplate
        {
            get => (DataTemplate)GetValue(FlyoutContentTemplateProperty);
            set => SetValue(FlyoutContentTemplateProperty, value);
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            if (ShowFlyoutButton)
            {
                new Popup
                {
                    PlacementTarget = this,
                    Placement = PlacementMode.Bottom,
                    StaysOpen = false,
                    Child = new Border
                    {
                        Background = SystemColors.WindowBrush,
                        BorderBrush = SystemColors.ActiveBorderBrush,
                        BorderThickness = new Thickness(1),
                        Child = new ContentPresenter { Content = FlyoutContent, ContentTemplate = FlyoutContentTemplate }
                    },
                    IsOpen = true
                };
            }
        }
    }
}
