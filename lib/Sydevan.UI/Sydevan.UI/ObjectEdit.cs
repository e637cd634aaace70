using System;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using Sydevan.Data;

namespace Sydevan.UI
{
    /// <summary>
    /// Edits the object in EditValue (its own DataContext, not inherited: nothing when given nothing) over a bar of
    /// buttons that act on it, beside which printOptions holds the buttons that print it.
    /// </summary>
    public class ObjectEdit : UserControl
    {
        private readonly StatusBarControl mBar = new StatusBarControl();
        private readonly BusinessEntityEditor mEditor = new BusinessEntityEditor();

        public readonly StatusBarControl printOptions = new StatusBarControl();

        /// <summary>The bar of the buttons that act on the edited object.</summary>
        public StatusBarControl statusBar => mBar;

        public ObjectEdit()
        {
            DockPanel.SetDock(mBar, Dock.Bottom);
            DockPanel.SetDock(printOptions, Dock.Bottom);
            var panel = new DockPanel();
            panel.Children.Add(mBar);
            panel.Children.Add(printOptions);
            panel.Children.Add(mEditor);
            Content = panel;
            DataContext = null;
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

        /// <summary>Whether the editors built for an object are kept for the next object of the same type.</summary>
        public bool CacheEditors
        {
            get => mEditor.CacheEditors;
            set => mEditor.CacheEditors = value;
        }

        /// <summary>Whether the object's Translations are shown for editing.</summary>
        public bool TranslationsAllowed
        {
            get => mEditor.TranslationsAllowed;
            set => mEditor.TranslationsAllowed = value;
        }

        /// <summary>Adds a button (at the bar's far end when asked) that runs the action on the edited object and shows the message it gives.</summary>
        public BarButtonItem AddButton(string caption, Func<object, UserMessage> action, string glyph, bool atFarEnd = false)
        {
            BarButtonItem item = CreateButton(caption, action, atFarEnd);
            mBar.Items.Add(item);
            return item;
        }

        /// <summary>Adds a button to printOptions that runs the action on the edited object and shows the message it gives.</summary>
        public BarButtonItem AddPrinterButton(string caption, Func<object, UserMessage> action, string glyph)
        {
            BarButtonItem item = CreateButton(caption, action, false);
            printOptions.Items.Add(item);
            return item;
        }

        private BarButtonItem CreateButton(string caption, Func<object, UserMessage> action, bool atFarEnd)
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
            return item;
        }
    }
}
