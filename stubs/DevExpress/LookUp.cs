// Stand-in for DevExpress (look-up editor): a text box showing the display member of the item of its value, and a
// popup listing its items in a grid (the PART_GridControl of its popup content template, else a plain grid); a row
// clicked there becomes its value. Also its edit settings, the popup and the helper that finds an element in a popup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Editors
{
    public class PopupBase : Popup
    {
        public object PopupContent
        {
            get => Child;
            set => Child = (UIElement)value;
        }
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static class LayoutHelper
    {
        /// <summary>The first element under the root, the root included, that meets the predicate; null when none does.</summary>
        public static FrameworkElement FindElement(FrameworkElement root, Func<FrameworkElement, bool> predicate)
        {
            if (root == null)
            {
                return null;
            }
            if (predicate(root))
            {
                return root;
            }
            root.ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                FrameworkElement found = FindElement(VisualTreeHelper.GetChild(root, i) as FrameworkElement, predicate);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>The nearest element of that type above the element (visual, else logical parents), stopping at stopElement; null when none.</summary>
        public static T FindElementByTypeInParents<T>(this DependencyObject element, DependencyObject stopElement) where T : DependencyObject
        {
            for (DependencyObject parent = Parent(element); parent != null && parent != stopElement; parent = Parent(parent))
            {
                if (parent is T found)
                {
                    return found;
                }
            }
            return null;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            return (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
        }
    }
}

namespace DevExpress.Xpf.Grid.LookUp
{
    /// <summary>The look of a look-up editor whose popup searches its items.</summary>
    public class SearchLookUpEditStyleSettings
    {
    }

    public class LookUpEditSettings : ComboBoxEditSettings
    {
        protected override void AssignToEditCore(IBaseEdit edit)
        {
            if (edit is LookUpEdit lookUp)
            {
                lookUp.ItemsSource = ItemsSource as IEnumerable;
                lookUp.DisplayMember = DisplayMember ?? lookUp.DisplayMember;
                lookUp.ValueMember = ValueMember ?? lookUp.ValueMember;
            }
        }
    }

    public class LookUpEdit : BaseEdit
    {
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(
            nameof(DisplayMember), typeof(string), typeof(LookUpEdit), new PropertyMetadata((d, e) => ((LookUpEdit)d).ShowEditValue(((LookUpEdit)d).EditValue)));

        public static readonly DependencyProperty ValueMemberProperty = DependencyProperty.Register(
            nameof(ValueMember), typeof(string), typeof(LookUpEdit), new PropertyMetadata((d, e) => ((LookUpEdit)d).ShowEditValue(((LookUpEdit)d).EditValue)));

        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(
            nameof(IsTextEditable), typeof(bool), typeof(LookUpEdit),
            new PropertyMetadata(true, (d, e) => ((LookUpEdit)d).mText.IsReadOnly = !(bool)e.NewValue));

        public static readonly DependencyProperty ImmediatePopupProperty = DependencyProperty.Register(
            nameof(ImmediatePopup), typeof(bool), typeof(LookUpEdit));

        public static readonly DependencyProperty AutoPopulateColumnsProperty = DependencyProperty.Register(
            nameof(AutoPopulateColumns), typeof(bool), typeof(LookUpEdit), new PropertyMetadata(true));

        public static readonly DependencyProperty PopupContentTemplateProperty = DependencyProperty.Register(
            nameof(PopupContentTemplate), typeof(ControlTemplate), typeof(LookUpEdit));

        private readonly TextBox mText = new TextBox();
        private IEnumerable mItemsSource;
        private CriteriaOperator mFilterCriteria;
        private GridControl mGrid;

        public LookUpEdit()
        {
            var button = new Button { Content = "\u25BE", Padding = new Thickness(4, 0, 4, 0), Focusable = false };
            button.Click += (sender, e) => TogglePopup();
            mText.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                if (!IsTextEditable)
                {
                    TogglePopup();
                }
            };
            mText.TextChanged += (sender, e) => OnTextChanged();
            EditValueChanged += (sender, e) => SelectedIndexChanged?.Invoke(this, new RoutedEventArgs());
            DockPanel.SetDock(button, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(button);
            panel.Children.Add(mText);
            SetEditor(panel);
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

        public bool IsTextEditable
        {
            get => (bool)GetValue(IsTextEditableProperty);
            set => SetValue(IsTextEditableProperty, value);
        }

        /// <summary>Whether typing opens the popup.</summary>
        public bool ImmediatePopup
        {
            get => (bool)GetValue(ImmediatePopupProperty);
            set => SetValue(ImmediatePopupProperty, value);
        }

        /// <summary>Whether the popup's grid makes a column for each field of the items.</summary>
        public bool AutoPopulateColumns
        {
            get => (bool)GetValue(AutoPopulateColumnsProperty);
            set => SetValue(AutoPopulateColumnsProperty, value);
        }

        public ControlTemplate PopupContentTemplate
        {
            get => (ControlTemplate)GetValue(PopupContentTemplateProperty);
            set => SetValue(PopupContentTemplateProperty, value);
        }

        /// <summary>Whether the mouse wheel moves the value to the next or previous item.</summary>
        public bool AllowSpinOnMouseWheel { get; set; } = true;

        /// <summary>Whether Delete clears the value.</summary>
        public bool AllowNullInput { get; set; }

        /// <summary>
        /// Never read in this stub, so each value chosen or matched by typed text is committed at
        /// once; in DevExpress, PostMode.Delayed holds back posting the edit value while the user
        /// is still typing.
        /// </summary>
        public PostMode EditValuePostMode { get; set; }

        /// <summary>
        /// Only stored in this stub and never read, so the popup is always the same grid with no
        /// search panel, whatever settings object is assigned; in DevExpress, the style settings
        /// (such as SearchLookUpEditStyleSettings) decide what the editor's popup looks like and
        /// how it behaves.
        /// </summary>
        public object StyleSettings { get; set; }

        public IEnumerable ItemsSource
        {
            get => mItemsSource;
            set
            {
                mItemsSource = value;
                ShowItems();
            }
        }

        /// <summary>Leaves out the items for which it is not true.</summary>
        public CriteriaOperator FilterCriteria
        {
            get => mFilterCriteria;
            set
            {
                mFilterCriteria = value;
                ShowItems();
            }
        }

        /// <summary>The item whose value is the edit value.</summary>
        public object SelectedItem
        {
            get => Items().FirstOrDefault(x => Equals(ValueOf(x), EditValue));
            set => EditValue = value == null ? null : ValueOf(value);
        }

        /// <summary>Raised when the edit value, and so the selected item, changes.</summary>
        public event RoutedEventHandler SelectedIndexChanged;

        /// <summary>The popup, once it has been shown.</summary>
        public PopupBase Popup { get; private set; }

        /// <summary>The grid of the popup.</summary>
        public GridControl GetGridControl()
        {
            EnsurePopup();
            return mGrid;
        }

        public void ShowPopup()
        {
            EnsurePopup();
            Popup.IsOpen = true;
        }

        public void ClosePopup()
        {
            if (Popup != null)
            {
                Popup.IsOpen = false;
            }
        }

        protected virtual void OnPopupOpened()
        {
        }

        protected virtual void OnPopupClosed()
        {
        }

        protected override void ShowEditValue(object value)
        {
            object item = Items().FirstOrDefault(x => Equals(ValueOf(x), value));
            mText.Text = item != null ? DisplayOf(item) : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            if (!AllowSpinOnMouseWheel || e.Handled)
            {
                return;
            }
            var items = Items().ToList();
            int index = items.FindIndex(x => Equals(ValueOf(x), EditValue)) + (e.Delta < 0 ? 1 : -1);
            if (index >= 0 && index < items.Count)
            {
                EditValue = ValueOf(items[index]);
            }
            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Delete && AllowNullInput)
            {
                EditValue = null;
                e.Handled = true;
            }
        }

        private void TogglePopup()
        {
            if (Popup?.IsOpen == true)
            {
                ClosePopup();
            }
            else
            {
                ShowPopup();
            }
        }

        private void EnsurePopup()
        {
            if (Popup != null)
            {
                return;
            }
            FrameworkElement content = null;
            if (PopupContentTemplate != null)
            {
                var host = new Control { Template = PopupContentTemplate };
                host.ApplyTemplate();
                mGrid = PopupContentTemplate.FindName("PART_GridControl", host) as GridControl;
                content = host;
            }
            if (mGrid == null)
            {
                mGrid = new GridControl();
                content = mGrid;
            }
            mGrid.View = mGrid.View ?? new TableView();
            mGrid.IsReadOnly = true;
            mGrid.CanUserAddRows = false;
            mGrid.AutoGenerateColumns = AutoPopulateColumns ? AutoGenerateColumnsMode.AddNew : AutoGenerateColumnsMode.None;
            mGrid.MaxHeight = 300;
            mGrid.MouseLeftButtonUp += (sender, e) =>
            {
                for (var element = e.OriginalSource as DependencyObject; element != null; element = VisualTreeHelper.GetParent(element))
                {
                    if (element is DataGridRow row)
                    {
                        Choose(row.Item);
                        return;
                    }
                }
            };
            mGrid.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter && mGrid.CurrentItem != null)
                {
                    Choose(mGrid.CurrentItem);
                    e.Handled = true;
                }
            };
            Popup = new PopupBase
            {
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                PopupContent = new Border
                {
                    Child = content,
                    Background = SystemColors.WindowBrush,
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    BorderThickness = new Thickness(1)
                }
            };
            Popup.Opened += (sender, e) =>
            {
                ((Border)Popup.PopupContent).MinWidth = ActualWidth;
                OnPopupOpened();
            };
            Popup.Closed += (sender, e) => OnPopupClosed();
            ShowItems();
        }

        private void Choose(object item)
        {
            CommitEditValue(ValueOf(item));
            mText.Text = DisplayOf(item);
            ClosePopup();
        }

        private void OnTextChanged()
        {
            if (IsSyncing || !IsTextEditable || !mText.IsKeyboardFocusWithin)
            {
                return;
            }
            object item = Items().FirstOrDefault(x => DisplayOf(x) == mText.Text);
            if (item != null)
            {
                CommitEditValue(ValueOf(item));
            }
            if (ImmediatePopup)
            {
                ShowPopup();
            }
        }

        /// <summary>The items that meet the filter criteria: all of them as given when there is none.</summary>
        private IEnumerable FilteredItems()
        {
            CriteriaOperator criteria = mFilterCriteria;
            if (criteria is null || mItemsSource == null)
            {
                return mItemsSource;
            }
            return mItemsSource.Cast<object>().Where(x => true.Equals(criteria.Evaluate(path => GridControl.GetRowValue(x, path)))).ToList();
        }

        private IEnumerable<object> Items()
        {
            return FilteredItems()?.Cast<object>() ?? Enumerable.Empty<object>();
        }

        private void ShowItems()
        {
            if (mGrid != null)
            {
                mGrid.ItemsSource = FilteredItems();
            }
            ShowEditValue(EditValue);
        }

        private object ValueOf(object item)
        {
            return string.IsNullOrEmpty(ValueMember) ? item : GridControl.GetRowValue(item, ValueMember);
        }

        private string DisplayOf(object item)
        {
            object display = string.IsNullOrEmpty(DisplayMember) ? item : GridControl.GetRowValue(item, DisplayMember);
            return Convert.ToString(display, CultureInfo.CurrentCulture);
        }
    }
}
