// Stand-in for DevExpress (DevExpress.Xpf.Core): a plain WPF window, a dialog window with buttons, a message box
// that hands on to WPF's own, a tab control, a wait indicator and an image helper.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Utils.Design;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]

namespace DevExpress.Utils.Design
{
    public enum ImageSize
    {
        Size16x16,
        Size32x32
    }

    public enum ImageType
    {
        Colored
    }
}

namespace DevExpress.Xpf.Core
{
    /// <summary>DevExpress's own images, by name; no image set ships with the program, so it finds none.</summary>
    public static class DXImageHelper
    {
        public static ImageSource GetImageSource(string name, ImageSize size)
        {
            return null;
        }

        public static ImageSource GetImageSource(string name, ImageSize size, ImageType type)
        {
            return GetImageSource(name, size);
        }
    }

    public class DXWindow : Window
    {
    }

    public enum DialogButtons
    {
        Ok
    }

    public class DXDialog : DXWindow
    {
        private MessageBoxButton? mButtons;

        public DXDialog()
        {
        }

        public DXDialog(string title, DialogButtons buttons, bool setButtonHandlers)
        {
            Title = title;
            mButtons = MessageBoxButton.OK;
        }

        /// <summary>Shows the window modally; one made with buttons shows them under its content (set on the first show).</summary>
        public new bool? ShowDialog()
        {
            if (mButtons is MessageBoxButton buttons)
            {
                mButtons = null;
                return ShowDialog(buttons) == MessageBoxResult.OK;
            }
            return base.ShowDialog();
        }

        /// <summary>Shows the content above the buttons asked, modally; the result is the button clicked, None when closed otherwise.</summary>
        public MessageBoxResult ShowDialog(MessageBoxButton buttons)
        {
            MessageBoxResult result = MessageBoxResult.None;
            var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            MessageBoxResult[] choices = buttons switch
            {
                MessageBoxButton.OKCancel => new[] { MessageBoxResult.OK, MessageBoxResult.Cancel },
                MessageBoxButton.YesNo => new[] { MessageBoxResult.Yes, MessageBoxResult.No },
                MessageBoxButton.YesNoCancel => new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel },
                _ => new[] { MessageBoxResult.OK }
            };
            foreach (MessageBoxResult choice in choices)
            {
                var button = new Button { Content = choice.ToString(), MinWidth = 80, Margin = new Thickness(4) };
                button.Click += (s, e) =>
                {
                    result = choice;
                    DialogResult = choice == MessageBoxResult.OK || choice == MessageBoxResult.Yes;
                };
                bar.Children.Add(button);
            }
            object content = Content;
            Content = null;
            var panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Bottom);
            panel.Children.Add(bar);
            panel.Children.Add(new ContentPresenter { Content = content });
            Content = panel;
            ShowDialog();
            return result;
        }
    }

    public static class DXMessageBox
    {
        /// <summary>Shows the message over the window of the owner (a window, or an element in one).</summary>
        public static MessageBoxResult Show(DependencyObject owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Window window = owner == null ? null : Window.GetWindow(owner);
            if (window == null)
            {
                return MessageBox.Show(messageBoxText, caption, button, icon);
            }
            return MessageBox.Show(window, messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(messageBoxText, caption, button);
        }
    }

    public class TabControlSelectionChangedEventArgs : EventArgs
    {
        public TabControlSelectionChangedEventArgs(object oldSelectedItem, object newSelectedItem)
        {
            OldSelectedItem = oldSelectedItem;
            NewSelectedItem = newSelectedItem;
        }

        public object OldSelectedItem { get; }

        public object NewSelectedItem { get; }
    }

    /// <summary>A tab control whose SelectionChanged is raised for its own selection only, not for that of the controls in its tabs.</summary>
    public class DXTabControl : TabControl
    {
        public new event EventHandler<TabControlSelectionChangedEventArgs> SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new TabControlSelectionChangedEventArgs(
                e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null, e.AddedItems.Count > 0 ? e.AddedItems[0] : null));
        }
    }

    public class DXTabItem : TabItem
    {
    }

    /// <summary>Shows its content over what lies below it while DeferedVisibility is true.</summary>
    public class WaitIndicator : ContentControl
    {
        public static readonly DependencyProperty DeferedVisibilityProperty = DependencyProperty.Register(
            nameof(DeferedVisibility), typeof(bool), typeof(WaitIndicator),
            new PropertyMetadata(false, (d, e) => ((WaitIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public WaitIndicator()
        {
            Visibility = Visibility.Collapsed;
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }

        public bool DeferedVisibility
        {
            get => (bool)GetValue(DeferedVisibilityProperty);
            set => SetValue(DeferedVisibilityProperty, value);
        }
    }
}
