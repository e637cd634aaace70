// Stand-in for DevExpress (DevExpress.Xpf.PropertyGrid): a property grid that shows one row per property definition, the
// property's path beside an editor bound to it in the grid's data context (a combo box of the settings' items, the editor
// made for the settings, else a text box; read-only definitions bind one way).
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/propertygrid", "DevExpress.Xpf.PropertyGrid")]

namespace DevExpress.Xpf.PropertyGrid
{
    public enum ShowPropertiesMode
    {
        All,
        WithPropertyDefinitions
    }

    public class PropertyGridControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGridControl));

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        /// <summary>
        /// ShowProperties is stored but never read in this stub, and SelectedObject builds no rows,
        /// so only the definitions placed in the grid appear, bound to its data context; the
        /// DevExpress grid reads the selected object and, with All, also lists its other
        /// properties.
        /// </summary>
        public ShowPropertiesMode ShowProperties { get; set; }
    }

    public class PropertyDefinition : ContentControl
    {
        public string Path { get; set; }

        public bool IsReadOnly { get; set; }

        public BaseEditSettings EditSettings { get; set; }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            var binding = new Binding(Path) { Mode = IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
            FrameworkElement editor;
            if (EditSettings is ComboBoxEditSettings settings)
            {
                var combo = new ComboBox { IsEditable = true, IsReadOnly = !settings.IsTextEditable, IsEnabled = !IsReadOnly };
                combo.DropDownOpened += (sender, args) => combo.ItemsSource = settings.ItemsSource as IEnumerable ?? settings.Items;
                combo.SetBinding(ComboBox.TextProperty, binding);
                editor = combo;
            }
            else if (EditSettings != null && EditorSettingsProvider.Default.CreateEditor(EditSettings) is BaseEdit edit)
            {
                edit.SetBinding(BaseEdit.EditValueProperty, binding);
                editor = edit;
            }
            else
            {
                var text = new TextBox { IsReadOnly = IsReadOnly };
                text.SetBinding(TextBox.TextProperty, binding);
                editor = text;
            }
            var label = new TextBlock { Text = Path, Width = 120, Margin = new Thickness(2) };
            DockPanel.SetDock(label, Dock.Left);
            var row = new DockPanel { Margin = new Thickness(2) };
            row.Children.Add(label);
            row.Children.Add(editor);
            Content = row;
        }
    }
}
