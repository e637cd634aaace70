// Stand-in for DevExpress (DevExpress.Xpf.Grid): the rows of a grid by handle and by visible index, which are the same here
// (a row's index among the grid's rows), with no group rows; and the grid's selection of rows.
namespace DevExpress.Xpf.Grid
{
    public partial class GridControl
    {
        public DataController DataController => new DataController(this);

        public object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < Items.Count ? Items[rowHandle] : null;
        }

        public bool IsGroupRowHandle(int rowHandle)
        {
            return false;
        }

        public int GetRowVisibleIndexByHandle(int rowHandle)
        {
            return rowHandle;
        }

        public int GetRowHandleByVisibleIndex(int visibleIndex)
        {
            return visibleIndex;
        }
    }

    public class DataController
    {
        internal DataController(GridControl grid)
        {
            Selection = new SelectionController(grid);
        }

        public SelectionController Selection { get; }
    }

    public class SelectionController
    {
        private readonly GridControl mGrid;

        internal SelectionController(GridControl grid)
        {
            mGrid = grid;
        }

        /// <summary>The handles of the selected rows.</summary>
        public int[] GetSelectedRows()
        {
            return mGrid.GetSelectedRowHandles();
        }
    }
}
