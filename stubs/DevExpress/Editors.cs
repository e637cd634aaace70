// Stand-in for DevExpress (DevExpress.Xpf.Editors): editors with an EditValue, each a WPF control that hosts
// one of WPF's own editors and keeps it in step with EditValue.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Editors
{
    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class EditValueChangedEventArgs : EventArgs
    {
        public EditValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    public interface IBaseEdit
    {
        object EditValue { get; set; }
    }

    public enum EditorPlacement
    {
        None,
        EditBox,
        Popup
    }

    public enum PostMode
    {
        Default,
        Immediate,
        Delayed
    }

    /// <summary>How an editor shows: on its own, or within a grid cell (inactive: shown as its text).</summary>
    public enum EditMode
    {
        Standalone,
        InplaceActive,
        InplaceInactive
    }

    public enum GlyphKind
    {
        None,
        Edit
    }

    /// <summary>A button beside an editor's box, showing its glyph.</summary>
    public class ButtonInfo : Button
    {
        private GlyphKind mGlyphKind;

        public ButtonInfo()
        {
            Padding = new Thickness(6, 0, 6, 0);
        }

        public GlyphKind GlyphKind
        {
            get => mGlyphKind;
            set
            {
                mGlyphKind = value;
                Content = value == GlyphKind.Edit ? "\u270E" : null;
            }
        }
    }

    public class BaseEdit : Control, IBaseEdit
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue)));

        private FrameworkElement mEditor;
        private bool mSyncing;

        static BaseEdit()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseEdit), new FrameworkPropertyMetadata(typeof(BaseEdit)));
            FocusableProperty.OverrideMetadata(typeof(BaseEdit), new FrameworkPropertyMetadata(false));
        }

        public event EditValueChangedEventHandler EditValueChanged;

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        protected override int VisualChildrenCount => mEditor == null ? 0 : 1;

        /// <summary>Whether the user cannot change the value: the hosted editor takes no input.</summary>
        public virtual bool IsReadOnly
        {
            get => mEditor != null && !mEditor.IsHitTestVisible;
            set
            {
                mEditor.IsHitTestVisible = !value;
                mEditor.Focusable = !value;
            }
        }

        /// <summary>
        /// EditMode is only stored in this stub, and the editor shows the same way in every mode.
        /// In DevExpress the mode changes how the editor is shown.
        /// </summary>
        public EditMode EditMode { get; set; }

        // True while EditValue and the hosted editor are being brought in step.
        protected bool IsSyncing => mSyncing;

        protected override Visual GetVisualChild(int index)
        {
            return mEditor;
        }

        protected void SetEditor(FrameworkElement editor)
        {
            if (mEditor != null)
            {
                RemoveVisualChild(mEditor);
            }
            mEditor = editor;
            AddVisualChild(editor);
            InvalidateMeasure();
        }

        protected void Forward(FrameworkElement target, DependencyProperty targetProperty, DependencyProperty sourceProperty)
        {
            target.SetBinding(targetProperty, new Binding { Source = this, Path = new PropertyPath(sourceProperty) });
        }

        // Sets EditValue from the hosted editor's input.
        protected void CommitEditValue(object value)
        {
            mSyncing = true;
            try
            {
                SetCurrentValue(EditValueProperty, value);
            }
            finally
            {
                mSyncing = false;
            }
        }

        // Shows a new EditValue in the hosted editor.
        protected virtual void ShowEditValue(object value)
        {
        }

        private void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!mSyncing)
            {
                mSyncing = true;
                try
                {
                    ShowEditValue(newValue);
                }
                finally
                {
                    mSyncing = false;
                }
            }
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, newValue));
        }
    }

    public class TextEditBase : BaseEdit
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TextEditBase),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TextEditBase)d).ShowText((string)e.NewValue)));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        // Shows a new Text in the hosted editor.
        protected virtual void ShowText(string text)
        {
        }
    }

    public class TextEdit : TextEditBase
    {
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register(
            nameof(AcceptsReturn), typeof(bool), typeof(TextEdit));

        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(
            nameof(TextWrapping), typeof(TextWrapping), typeof(TextEdit), new PropertyMetadata(TextWrapping.NoWrap));

        private Type mEditValueType;

        public TextEdit()
        {
            EditBox = new TextBox();
            Forward(EditBox, TextBoxBase.AcceptsReturnProperty, AcceptsReturnProperty);
            Forward(EditBox, TextBox.TextWrappingProperty, TextWrappingProperty);
            Forward(EditBox, VerticalContentAlignmentProperty, VerticalContentAlignmentProperty);
            EditBox.TextChanged += (sender, e) =>
            {
                SetCurrentValue(TextProperty, EditBox.Text);
                if (!IsSyncing)
                {
                    CommitText();
                }
            };
            SetEditor(EditBox);
        }

        public Type EditValueType
        {
            get => mEditValueType;
            set
            {
                mEditValueType = value;
                CommitText();
            }
        }

        public bool AcceptsReturn
        {
            get => (bool)GetValue(AcceptsReturnProperty);
            set => SetValue(AcceptsReturnProperty, value);
        }

        public bool AcceptsTab
        {
            get => EditBox.AcceptsTab;
            set => EditBox.AcceptsTab = value;
        }

        public override bool IsReadOnly
        {
            get => EditBox.IsReadOnly;
            set => EditBox.IsReadOnly = value;
        }

        public TextWrapping TextWrapping
        {
            get => (TextWrapping)GetValue(TextWrappingProperty);
            set => SetValue(TextWrappingProperty, value);
        }

        protected TextBox EditBox { get; }

        protected override void ShowEditValue(object value)
        {
            EditBox.Text = Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        protected override void ShowText(string text)
        {
            if (EditBox.Text != text)
            {
                EditBox.Text = text ?? string.Empty;
            }
        }

        // Text that does not convert to EditValueType leaves EditValue as it was.
        private void CommitText()
        {
            string text = EditBox.Text;
            if (mEditValueType == null || mEditValueType == typeof(string))
            {
                CommitEditValue(text);
                return;
            }
            if (text.Length == 0)
            {
                CommitEditValue(null);
                return;
            }
            try
            {
                CommitEditValue(TypeDescriptor.GetConverter(mEditValueType).ConvertFromString(null, CultureInfo.CurrentCulture, text));
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException)
            {
            }
        }
    }

    public class ButtonEdit : TextEdit
    {
        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(
            nameof(IsTextEditable), typeof(bool), typeof(ButtonEdit),
            new PropertyMetadata(true, (d, e) => ((ButtonEdit)d).EditBox.IsReadOnly = !(bool)e.NewValue));

        public static readonly RoutedEvent DefaultButtonClickEvent = EventManager.RegisterRoutedEvent(
            nameof(DefaultButtonClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonEdit));

        private readonly Button mButton = new Button { Content = "...", Padding = new Thickness(6, 0, 6, 0) };

        public ButtonEdit()
        {
            mButton.Click += (sender, e) =>
            {
                e.Handled = true;
                RaiseEvent(new RoutedEventArgs(DefaultButtonClickEvent, this));
            };
            DockPanel.SetDock(mButton, Dock.Right);
            var panel = new DockPanel();
            SetEditor(panel);
            panel.Children.Add(mButton);
            panel.Children.Add(EditBox);
        }

        public event RoutedEventHandler DefaultButtonClick
        {
            add => AddHandler(DefaultButtonClickEvent, value);
            remove => RemoveHandler(DefaultButtonClickEvent, value);
        }

        public bool IsTextEditable
        {
            get => (bool)GetValue(IsTextEditableProperty);
            set => SetValue(IsTextEditableProperty, value);
        }

        /// <summary>Whether the editor shows its default button.</summary>
        public bool AllowDefaultButton
        {
            get => mButton.Visibility == Visibility.Visible;
            set => mButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class CheckEdit : BaseEdit
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(CheckEdit));

        private readonly CheckBox mCheckBox = new CheckBox();

        public CheckEdit()
        {
            Forward(mCheckBox, ContentControl.ContentProperty, ContentProperty);
            mCheckBox.Checked += OnCheckBoxChanged;
            mCheckBox.Unchecked += OnCheckBoxChanged;
            mCheckBox.Indeterminate += OnCheckBoxChanged;
            SetEditor(mCheckBox);
        }

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool? IsChecked
        {
            get => mCheckBox.IsChecked;
            set => mCheckBox.IsChecked = value;
        }

        protected override void ShowEditValue(object value)
        {
            mCheckBox.IsChecked = value as bool?;
        }

        private void OnCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            if (!IsSyncing)
            {
                CommitEditValue(mCheckBox.IsChecked);
            }
        }
    }

    public class ComboBoxEdit : BaseEdit
    {
        public static readonly DependencyProperty AutoCompleteProperty = DependencyProperty.Register(
            nameof(AutoComplete), typeof(bool), typeof(ComboBoxEdit), new PropertyMetadata(true));

        public static readonly DependencyProperty ImmediatePopupProperty = DependencyProperty.Register(
            nameof(ImmediatePopup), typeof(bool), typeof(ComboBoxEdit));

        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(
            nameof(IsTextEditable), typeof(bool), typeof(ComboBoxEdit), new PropertyMetadata(true));

        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(
            nameof(DisplayMember), typeof(string), typeof(ComboBoxEdit));

        public static readonly DependencyProperty ValueMemberProperty = DependencyProperty.Register(
            nameof(ValueMember), typeof(string), typeof(ComboBoxEdit));

        private readonly ComboBox mComboBox = new ComboBox();
        private IEnumerable mItemsSource;

        public ComboBoxEdit()
        {
            Items = new ObservableCollection<object>();
            mComboBox.ItemsSource = Items;
            Forward(mComboBox, ComboBox.IsEditableProperty, IsTextEditableProperty);
            Forward(mComboBox, ItemsControl.IsTextSearchEnabledProperty, AutoCompleteProperty);
            Forward(mComboBox, ItemsControl.DisplayMemberPathProperty, DisplayMemberProperty);
            mComboBox.SelectionChanged += OnSelectionChanged;
            mComboBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged), true);
            var panel = new DockPanel();
            Buttons = new ObservableCollection<ButtonInfo>();
            Buttons.CollectionChanged += (sender, e) =>
            {
                foreach (ButtonInfo button in e.NewItems ?? new ButtonInfo[0])
                {
                    DockPanel.SetDock(button, Dock.Right);
                    panel.Children.Insert(0, button);
                }
            };
            panel.Children.Add(mComboBox);
            SetEditor(panel);
        }

        public ObservableCollection<object> Items { get; }

        /// <summary>Buttons shown beside the box.</summary>
        public ObservableCollection<ButtonInfo> Buttons { get; }

        /// <summary>Text shown for an empty value.</summary>
        public string NullText { get; set; }

        /// <summary>Where a button that clears the value shows; null for none.</summary>
        public EditorPlacement? NullValueButtonPlacement { get; set; }

        /// <summary>
        /// AllowSpinOnMouseWheel, ShowEditorButtons, NullText and NullValueButtonPlacement are only
        /// stored in this stub and change nothing. In DevExpress they govern wheel spinning, the
        /// editor's buttons, the text shown for an empty value and the button that clears it.
        /// </summary>
        public bool AllowSpinOnMouseWheel { get; set; } = true;

        public bool ShowEditorButtons { get; set; } = true;

        public void ShowPopup()
        {
            mComboBox.IsDropDownOpen = true;
        }

        public IEnumerable ItemsSource
        {
            get => mItemsSource;
            set
            {
                mItemsSource = value;
                mComboBox.ItemsSource = value ?? Items;
            }
        }

        public object SelectedItem
        {
            get => mComboBox.SelectedItem;
            set => mComboBox.SelectedItem = value;
        }

        public object SelectedItemValue => ValueOf(mComboBox.SelectedItem);

        public event RoutedEventHandler SelectedIndexChanged;

        // The text of the selected item; setting it selects the item shown with that text, or none.
        public string SelectedText
        {
            get
            {
                if (mComboBox.SelectedItem != null)
                {
                    return DisplayOf(mComboBox.SelectedItem);
                }
                return IsTextEditable ? mComboBox.Text : string.Empty;
            }
            set => mComboBox.SelectedItem = mComboBox.Items.Cast<object>().FirstOrDefault(item => DisplayOf(item) == value);
        }

        public bool AutoComplete
        {
            get => (bool)GetValue(AutoCompleteProperty);
            set => SetValue(AutoCompleteProperty, value);
        }

        public bool ImmediatePopup
        {
            get => (bool)GetValue(ImmediatePopupProperty);
            set => SetValue(ImmediatePopupProperty, value);
        }

        public bool IsTextEditable
        {
            get => (bool)GetValue(IsTextEditableProperty);
            set => SetValue(IsTextEditableProperty, value);
        }

        public string DisplayMember
        {
            get => (string)GetValue(DisplayMemberProperty);
            set => SetValue(DisplayMemberProperty, value);
        }

        public string ValueMember
        {
            get => (string)GetValue(ValueMemberProperty);
            set => SetValue(ValueMemberProperty, value);
        }

        protected override void ShowEditValue(object value)
        {
            mComboBox.SelectedItem = mComboBox.Items.Cast<object>().FirstOrDefault(item => Equals(ValueOf(item), value));
            if (mComboBox.SelectedItem == null && IsTextEditable)
            {
                mComboBox.Text = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        private static object MemberOf(object item, string member)
        {
            if (item == null || string.IsNullOrEmpty(member))
            {
                return item;
            }
            return Grid.GridControl.GetRowValue(item, member);
        }

        private object ValueOf(object item)
        {
            return MemberOf(item, ValueMember);
        }

        private string DisplayOf(object item)
        {
            return Convert.ToString(MemberOf(item, DisplayMember), CultureInfo.CurrentCulture);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedIndexChanged?.Invoke(this, new RoutedEventArgs());
            if (!IsSyncing && (mComboBox.SelectedItem != null || !IsTextEditable))
            {
                CommitEditValue(ValueOf(mComboBox.SelectedItem));
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            string text = ((TextBox)e.OriginalSource).Text;
            if (IsSyncing || (mComboBox.SelectedItem != null && DisplayOf(mComboBox.SelectedItem) == text))
            {
                return;
            }
            CommitEditValue(text);
            if (ImmediatePopup && mComboBox.IsKeyboardFocusWithin)
            {
                mComboBox.IsDropDownOpen = true;
            }
        }
    }

    public class ListBoxEdit : BaseEdit
    {
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(
            nameof(SelectionMode), typeof(SelectionMode), typeof(ListBoxEdit), new PropertyMetadata(SelectionMode.Single));

        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(
            nameof(DisplayMember), typeof(string), typeof(ListBoxEdit));

        private readonly ListBox mListBox = new ListBox();

        /// <summary>
        /// The list's selection is never written to EditValue in this stub, and setting EditValue
        /// selects nothing. In DevExpress, EditValue holds the selected value.
        /// </summary>
        public ListBoxEdit()
        {
            Forward(mListBox, ListBox.SelectionModeProperty, SelectionModeProperty);
            Forward(mListBox, ItemsControl.DisplayMemberPathProperty, DisplayMemberProperty);
            SetEditor(mListBox);
        }

        public IEnumerable ItemsSource
        {
            get => mListBox.ItemsSource;
            set => mListBox.ItemsSource = value;
        }

        public IList SelectedItems => mListBox.SelectedItems;

        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public string DisplayMember
        {
            get => (string)GetValue(DisplayMemberProperty);
            set => SetValue(DisplayMemberProperty, value);
        }
    }
}
