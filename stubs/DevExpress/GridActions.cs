// Stand-in for DevExpress (DevExpress.Xpf.Grid): refreshing a grid and cancelling the edit of its current row.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public partial class GridControl
    {
        public void RefreshData()
        {
            Items.Refresh();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ViewProperty && e.NewValue is TableView view)
            {
                view.Grid = this;
            }
        }
    }

    public partial class TableView
    {
        internal GridControl Grid { get; set; }

        public void CancelRowEdit()
        {
            Grid?.CancelEdit(DataGridEditingUnit.Row);
        }
    }
}
