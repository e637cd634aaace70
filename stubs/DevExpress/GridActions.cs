// Stand-in for DevExpress (DevExpress.Xpf.Grid): refreshing a grid and cancelling the edit of its current row.
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public partial class GridControl
    {
        public void RefreshData()
        {
            Items.Refresh();
        }
    }

    public partial class TableView
    {
        public void CancelRowEdit()
        {
            Grid?.CancelEdit(DataGridEditingUnit.Row);
        }
    }
}
