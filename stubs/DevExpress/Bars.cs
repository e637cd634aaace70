// Stand-in for DevExpress (DevExpress.Xpf.Bars): bar button, edit and sub items and a status bar that shows each item as a WPF
// button (an edit item as a label, with a combo box for combo box settings; a tool bar alike; a sub item as a button
// that opens a menu of its items), a Far or Right item at its right end; bars, which show their items so, stacked by a
// bar manager.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]

namespace DevExpress.Xpf.Bars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public BarItem Item { get; set; }
    }

    public enum BarItemDisplayMode
    {
        Default,
        Content,
        ContentAndGlyph
    }

    public class BarItem : FrameworkContentElement
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(
            nameof(IsVisible), typeof(bool), typeof(BarItem), new PropertyMetadata(true));

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }
    }

    /// <summary>Bar items that a view adds to one of its menus.</summary>
    public class BarManagerActionCollection : ObservableCollection<BarButtonItem>
    {
    }

    public enum BarItemAlignment
    {
        Default,
        Near,
        Far,
        Right
    }

    public class BarButtonItem : BarItem
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(BarButtonItem));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(BarButtonItem));

        public event ItemClickEventHandler ItemClick;

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>Far puts the item at the bar's right end.</summary>
        public BarItemAlignment Alignment { get; set; }

        public ImageSource Glyph { get; set; }

        public Dock GlyphAlignment { get; set; }

        public BarItemDisplayMode BarItemDisplayMode { get; set; }

        /// <summary>Raises ItemClick, then runs the command when it can run.</summary>
        public void PerformClick()
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs { Item = this });
            if (Command?.CanExecute(null) == true)
            {
                Command.Execute(null);
            }
        }
    }

    /// <summary>An item that shows its content; the status bar shows it as a label, followed by a combo box of its
    /// settings' items when it has combo box settings.</summary>
    public class BarEditItem : BarButtonItem
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(BarEditItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((BarEditItem)d).EditValueChanged?.Invoke(d, new EditValueChangedEventArgs(e.OldValue, e.NewValue))));

        public event EditValueChangedEventHandler EditValueChanged;

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        public BaseEditSettings EditSettings { get; set; }

        public double EditWidth { get; set; } = double.NaN;
    }

    /// <summary>An item whose click lists its items, in a menu on the status bar.</summary>
    [ContentProperty(nameof(Items))]
    public class BarSubItem : BarButtonItem
    {
        public List<BarButtonItem> Items { get; } = new List<BarButtonItem>();
    }

    /// <summary>A bar of items shown as the status bar shows them.</summary>
    public class ToolBarControl : StatusBarControl
    {
        public bool AllowCustomizationMenu { get; set; } = true;

        public bool AllowQuickCustomization { get; set; } = true;
    }

    public class StatusBarControl : ItemsControl
    {
        public string Caption { get; set; }

        public double BarItemHorizontalIndent { get; set; }

        static StatusBarControl()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.SetValue(DockPanel.LastChildFillProperty, false);
            ItemsPanelProperty.OverrideMetadata(typeof(StatusBarControl),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }

        public StatusBarControl()
        {
            Items.CollectionChanged += (sender, e) =>
            {
                base.Items.Clear();
                foreach (object item in Items)
                {
                    base.Items.Add(item);
                }
            };
        }

        /// <summary>The bar's items, which it shows in their order.</summary>
        public new ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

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
                button.Click += (sender, e) =>
                {
                    if (barItem is BarSubItem subItem)
                    {
                        ShowMenu(button, subItem);
                    }
                    else
                    {
                        barItem.PerformClick();
                    }
                };
                DockPanel.SetDock(button, barItem.Alignment >= BarItemAlignment.Far ? Dock.Right : Dock.Left);
                if (barItem is BarEditItem editItem && editItem.EditSettings is ComboBoxEditSettings settings)
                {
                    var label = new ContentPresenter { Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
                    label.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(BarButtonItem.Content)) { Source = barItem });
                    var combo = new ComboBox { ItemsSource = settings.Items, Width = editItem.EditWidth };
                    combo.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(BarEditItem.EditValue)) { Source = editItem });
                    var panel = new StackPanel { Orientation = Orientation.Horizontal };
                    panel.Children.Add(label);
                    panel.Children.Add(combo);
                    button.Content = panel;
                    button.Background = null;
                    button.BorderThickness = new Thickness(0);
                }
                else if (barItem is BarEditItem)
                {
                    button.IsHitTestVisible = false;
                    button.Background = null;
                    button.BorderThickness = new Thickness(0);
                }
            }
            else
            {
                base.PrepareContainerForItemOverride(element, item);
            }
        }

        private static void ShowMenu(Button button, BarSubItem subItem)
        {
            var menu = new ContextMenu { PlacementTarget = button, Placement = PlacementMode.Bottom };
            foreach (BarButtonItem item in subItem.Items)
            {
                var menuItem = new MenuItem { Header = item.Content, IsEnabled = item.IsEnabled };
                menuItem.Click += (sender, e) => item.PerformClick();
                menu.Items.Add(menuItem);
            }
            menu.IsOpen = true;
        }
    }

    /// <summary>A bar of a bar manager; it shows its items as the status bar does.</summary>
    public class Bar : StatusBarControl
    {
        public bool IsMainMenu { get; set; }

        public double BarItemHorzIndent { get; set; }

        public BarDockInfo DockInfo { get; set; }
    }

    public enum BarContainerType
    {
        Top,
        Bottom
    }

    public class BarDockInfo
    {
        public BarContainerType ContainerType { get; set; }

        public int Row { get; set; }
    }

    /// <summary>Stacks its bars.</summary>
    [ContentProperty(nameof(Bars))]
    public class BarManager : StackPanel
    {
        public UIElementCollection Bars => Children;

        public bool CreateStandardLayout { get; set; }
    }
}
