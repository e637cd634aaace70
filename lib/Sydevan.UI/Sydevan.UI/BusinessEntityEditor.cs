/*
 * Rebuilds a two-column grid of label and editor rows whenever DataContext changes, one row for
 * each property the rules define. Keys, non-browsable properties, a hidden Translations property
 * and types that cannot be converted from a string are skipped. Each editor is bound by name to
 * its property and recorded in mEditors together with its target dependency property. ShowValues
 * walks that list to refresh the values and set read-only state and tooltips. It runs after a
 * build, when IsReadOnly changes, and whenever a binding writes a value back to the object. The
 * rules come from CreateEditor, or else from Context for the object's type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;
using Sydevan.Data.Metadata;

namespace Sydevan.UI
{
    /// <summary>
    /// Edits the stored properties of the object in its DataContext, a label and an editor each (for a lookup
    /// property, a choice among its rows by name, the empty one too when it accepts null); a property is
    /// read-only while a read-only rule of the object's type holds. After each edit every editor shows the
    /// object's values again, which its triggers may have changed. A list property shows its items in a grid.
    /// </summary>
    public class BusinessEntityEditor : UserControl
    {
        private readonly Grid mRows = new Grid { Margin = new Thickness(4) };
        /// <summary>
        /// Each entry links a property name to its editor and bound dependency property, so
        /// ShowValues can reach the binding expressions without walking the visual tree.
        /// </summary>
        private readonly List<(string Property, FrameworkElement Editor, DependencyProperty Target)> mEditors = new List<(string, FrameworkElement, DependencyProperty)>();
        private bool mIsReadOnly;
        private BusinessRules mRules;
        private bool mShowErrors;
        /// <summary>
        /// The type the current rows were built for; CacheEditors compares against it to skip
        /// rebuilding.
        /// </summary>
        private Type mBuiltType;

        public BusinessEntityEditor()
        {
            mRows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mRows.ColumnDefinitions.Add(new ColumnDefinition());
            Content = new ScrollViewer { Content = mRows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            // This also runs when DataContext becomes null, which clears every row.
            DataContextChanged += (s, e) => Build();
            // SourceUpdated bubbles up from the editors because every binding sets
            // NotifyOnSourceUpdated. After any edit, all editors are refreshed so changes made by
            // triggers to other properties appear.
            AddHandler(Binding.SourceUpdatedEvent, new EventHandler<DataTransferEventArgs>((s, e) => ShowValues()));
        }

        /// <summary>An editor of objects with these rules; with showErrors each editor shows the error the object gives for its property.</summary>
        public static BusinessEntityEditor CreateEditor(BusinessRules rules, bool isReadOnly, bool showErrors)
        {
            // The IsReadOnly setter runs ShowValues here, but with no DataContext yet it returns
            // at once.
            return new BusinessEntityEditor { mRules = rules, IsReadOnly = isReadOnly, mShowErrors = showErrors };
        }

        /// <summary>Whether the editors are kept when the next object is of the same type.</summary>
        public bool CacheEditors { get; set; }

        /// <summary>Whether a property named Translations is shown.</summary>
        public bool TranslationsAllowed { get; set; } = true;

        public bool IsReadOnly
        {
            get => mIsReadOnly;
            set
            {
                mIsReadOnly = value;
                // The editors' enabled state depends on this flag, so they are refreshed at once.
                ShowValues();
            }
        }

        private void Build()
        {
            // The bindings have no explicit source and so follow the new DataContext; only the
            // values and the read-only state need refreshing.
            if (CacheEditors && DataContext != null && DataContext.GetType() == mBuiltType)
            {
                ShowValues();
                return;
            }
            // Set to null for a null DataContext, so the next object always gets a full build.
            mBuiltType = DataContext?.GetType();
            mRows.Children.Clear();
            mRows.RowDefinitions.Clear();
            mEditors.Clear();
            if (DataContext == null)
            {
                return;
            }
            foreach (PropertyInfo property in (mRules ?? Context.GetRules(DataContext.GetType())).GetDefinedProperties())
            {
                // Arrays are not treated as lists; they pass only if a string converter exists for
                // them.
                bool isList = typeof(IList).IsAssignableFrom(property.PropertyType) && !property.PropertyType.IsArray;
                if (property.IsDefined(typeof(KeyAttribute), true)
                    || property.GetCustomAttribute<BrowsableAttribute>(true)?.Browsable == false
                    || (property.Name == "Translations" && !TranslationsAllowed)
                    || (!isList && !TypeDescriptor.GetConverter(property.PropertyType).CanConvertFrom(typeof(string))))
                {
                    continue;
                }
                bool isBool = property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?);
                LookupAttribute lookup = property.GetCustomAttribute<LookupAttribute>(true);
                // Editors are chosen in this order: a list gets a read-only grid, a lookup a combo
                // box, bool or bool? a check box, and anything else a text box.
                FrameworkElement editor = isList ? new DataGrid { CanUserAddRows = false, CanUserDeleteRows = false }
                    : lookup != null ? CreateLookupEditor(lookup, property.IsDefined(typeof(AcceptNullAttribute), true))
                    : isBool ? new CheckBox() : (FrameworkElement)new TextBox();
                DependencyProperty target = isList ? ItemsControl.ItemsSourceProperty
                    : lookup != null ? Selector.SelectedValueProperty
                    : isBool ? ToggleButton.IsCheckedProperty : TextBox.TextProperty;
                var binding = new Binding(property.Name)
                {
                    Mode = isList ? BindingMode.OneWay : BindingMode.TwoWay,
                    ValidatesOnExceptions = true,
                    ValidatesOnDataErrors = mShowErrors,
                    NotifyOnSourceUpdated = true
                };
                if (lookup == null && !isList)
                {
                    // A null value shows as empty text. Lookups are left out here because null
                    // selects the empty choice, and lists because they show no text.
                    binding.TargetNullValue = string.Empty;
                }
                editor.SetBinding(target, binding);
                editor.Margin = new Thickness(4);
                // Keeps the read-only reason visible as a tooltip even though the editor is
                // disabled.
                ToolTipService.SetShowOnDisabled(editor, true);
                var label = new TextBlock
                {
                    Text = property.GetCustomAttribute<DisplayAttribute>(true)?.GetName() ?? property.Name,
                    Margin = new Thickness(4),
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Each property adds an auto-height row, with the label in column 0 and the editor
                // in column 1.
                mRows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(label, mRows.RowDefinitions.Count - 1);
                Grid.SetRow(editor, mRows.RowDefinitions.Count - 1);
                Grid.SetColumn(editor, 1);
                mRows.Children.Add(label);
                mRows.Children.Add(editor);
                mEditors.Add((property.Name, editor, target));
            }
            ShowValues();
        }

        /// <summary>
        /// The empty choice goes first so it appears at the top. Selection matches the property
        /// value against each choice's Key, the row id, and the entry shows the row's Name.
        /// </summary>
        private static ComboBox CreateLookupEditor(LookupAttribute lookup, bool acceptNull)
        {
            var choices = new List<KeyValuePair<int?, BusinessEntity>>();
            if (acceptNull)
            {
                choices.Add(new KeyValuePair<int?, BusinessEntity>(null, null));
            }
            foreach (BusinessEntity row in lookup.GetRows())
            {
                choices.Add(new KeyValuePair<int?, BusinessEntity>(row.Id, row));
            }
            return new ComboBox { ItemsSource = choices, SelectedValuePath = "Key", DisplayMemberPath = "Value.Name" };
        }

        private void ShowValues()
        {
            if (DataContext == null)
            {
                return;
            }
            BusinessRules rules = mRules ?? Context.GetRules(DataContext.GetType());
            foreach ((string property, FrameworkElement editor, DependencyProperty target) in mEditors)
            {
                // UpdateTarget reads the value from the object again, so values that triggers
                // changed behind the binding become visible.
                BindingOperations.GetBindingExpression(editor, target)?.UpdateTarget();
                // An editor is disabled when the whole editor is read-only or a rule marks this
                // property read-only; only the rule's message becomes the tooltip.
                bool readOnly = rules.IsReadOnly(DataContext, property, out string message);
                editor.IsEnabled = !mIsReadOnly && !readOnly;
                editor.ToolTip = readOnly ? message : null;
            }
        }
    }
}
