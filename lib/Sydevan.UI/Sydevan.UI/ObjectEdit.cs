using System;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;

namespace Sydevan.UI
{
    /// <summary>
    /// Edits the object in EditValue (its DataContext) over a bar of buttons that act on it.
    /// </summary>
    public class ObjectEdit : UserControl
    {
        private readonly StatusBarControl mBar = new StatusBarControl();
        private readonly BusinessEntityEditor mEditor = new BusinessEntityEditor();

        public ObjectEdit()
        {
            DockPanel.SetDock(mBar, Dock.Bottom);
            var panel = new DockPanel();
            panel.Children.Add(mBar);
            panel.Children.Add(mEditor);
            Content = panel;
        }

        public object EditValue
        {
            get => DataContext;
            set => DataContext = value;
        }

        public bool IsReadOnly
        {
            get => mEditor.IsReadOnly;
            set => mEditor.IsReadOnly = value;
        }

        /// <summary>Adds a button (at the bar's far end when asked) that runs the action on the edited object and shows the message it gives.</summary>
        public BarButtonItem AddButton(string caption, Func<object, UserMessage> action, string glyph, bool atFarEnd = false)
        {
            var item = new BarButtonItem { Content = caption, Alignment = atFarEnd ? BarItemAlignment.Far : BarItemAlignment.Default };
            item.ItemClick += (sender, e) =>
            {
                try
                {
                    WpfHelpers.ProcessMessage(action(EditValue));
                }
                catch (Exception ex)
                {
                    WpfHelpers.ProcessException(ex);
                }
            };
            mBar.Items.Add(item);
            return item;
        }
    }
}
