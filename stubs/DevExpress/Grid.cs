// Stand-in for DevExpress (DevExpress.Xpf.Grid): a grid on WPF's own DataGrid, its table view, and the look-up
// editor, a combo box editor over its items.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Editors;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid.LookUp")]

namespace DevExpress.Xpf.Grid
{
    public partial class GridControl : DataGrid
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            nameof(View), typeof(TableView), typeof(GridControl));

        public TableView View
        {
            get => (TableView)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }
    }

    public partial class TableView : FrameworkContentElement
    {
    }
}

namespace DevExpress.Xpf.Grid.LookUp
{
    public class LookUpEdit : ComboBoxEdit
    {
    }
}
