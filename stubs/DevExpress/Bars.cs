// Stand-in for DevExpress (DevExpress.Xpf.Bars): bar button and sub items and a status bar that shows each item as a WPF button.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]

namespace DevExpress.Xpf.Bars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
    }

    public class BarButtonItem : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(BarButtonItem));

        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(
            nameof(IsVisible), typeof(bool), typeof(BarButtonItem), new PropertyMetadata(true));

        public event ItemClickEventHandler ItemClick;

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public void PerformClick()
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs());
        }
    }

    public class BarSubItem : BarButtonItem
    {
    }

    public class StatusBarControl : ItemsControl
    {
        static StatusBarControl()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(StatusBarControl),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new Button { Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element is Button button && item is BarButtonItem barItem)
            {
                button.SetBinding(ContentControl.ContentProperty, new Binding(nameof(BarButtonItem.Content)) { Source = barItem });
                button.SetBinding(IsEnabledProperty, new Binding(nameof(BarButtonItem.IsEnabled)) { Source = barItem });
                button.SetBinding(VisibilityProperty, new Binding(nameof(BarButtonItem.IsVisible))
                {
                    Source = barItem,
                    Converter = new BooleanToVisibilityConverter()
                });
                button.Click += (sender, e) => barItem.PerformClick();
            }
            else
            {
                base.PrepareContainerForItemOverride(element, item);
            }
        }
    }
}
