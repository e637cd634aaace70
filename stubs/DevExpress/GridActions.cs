// Stand-in for DevExpress (DevExpress.Xpf.Grid): refreshing a grid, adding a row and editing, committing or cancelling the edit
// of its current row.
using System.ComponentModel;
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
        /// <summary>Adds a new row and makes it the current one, ready to be edited.</summary>
        public void AddNewRow()
        {
            object row = ((IEditableCollectionView)Grid.Items).AddNew();
            Grid.CurrentItem = row;
            Grid.SelectedItem = row;
            Grid.ScrollIntoView(row);
        }

        public void ShowEditor()
        {
            Grid.BeginEdit();
        }

        /// <summary>Ends the edit of the current row, keeping its values; false when they are not valid.</summary>
        public bool CommitEditing()
        {
            bool committed = Grid.CommitEdit(DataGridEditingUnit.Row, true);
            var rows = (IEditableCollectionView)Grid.Items;
            if (committed && rows.IsAddingNew)
            {
                rows.CommitNew();
            }
            return committed;
        }

        /// <summary>
        /// Both arguments are ignored in this stub; in DevExpress, forceCommit commits the row even
        /// when its values fail validation.
        /// </summary>
        public bool CommitEditing(bool forceCommit, bool cleanHasValidationErrors)
        {
            return CommitEditing();
        }

        /// <summary>Ends the edit of the current row, dropping the values typed; a row being added is dropped.</summary>
        public void CancelRowEdit()
        {
            Grid.CancelEdit(DataGridEditingUnit.Row);
            var rows = (IEditableCollectionView)Grid.Items;
            if (rows.IsAddingNew)
            {
                rows.CancelNew();
            }
        }
    }
}
