using System.Collections.Generic;
using System.Windows.Input;
using DevExpress.Xpf.Editors;

namespace Sydevan.UI
{
    /// <summary>Chooses the Id of one of the rows of its data source, shown by DisplayMember (Name unless told otherwise).</summary>
    public class QueryEdit : ComboBoxEdit
    {
        private QueryDataSource mDataSource;

        public QueryEdit()
        {
            DisplayMember = "Name";
            ValueMember = "Id";
        }

        public QueryDataSource DataSource
        {
            get => mDataSource;
            set
            {
                mDataSource = value;
                ItemsSource = value?.Rows;
            }
        }

        /// <summary>Whether the Delete key clears the value.</summary>
        public bool AllowNullInput { get; set; } = true;

        /// <summary>The columns of the popup's grid.</summary>
        public List<string> GridColumns { get; set; }

        /// <summary>The column that holds a row's parent row, when the rows form a tree.</summary>
        public string TreeParentColumn { get; set; }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Delete && AllowNullInput)
            {
                EditValue = null;
                e.Handled = true;
            }
        }
    }
}
