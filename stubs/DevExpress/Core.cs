// Stand-in for DevExpress (DevExpress.Xpf.Core): a plain WPF window, a dialog window with buttons, a message box
// that hands on to WPF's own, and WPF's tab control and tab item.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window
    {
    }

    public class DXDialog : DXWindow
    {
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

    public class DXTabControl : TabControl
    {
    }

    public class DXTabItem : TabItem
    {
    }

    public static class DXMessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            if (owner == null)
            {
                return MessageBox.Show(messageBoxText, caption, button, icon);
            }
            return MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }
}
