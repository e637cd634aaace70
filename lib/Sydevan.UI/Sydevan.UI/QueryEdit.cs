using DevExpress.Xpf.Editors;

namespace Sydevan.UI
{
    /// <summary>A combo box over the rows of a query: shows their Name (unless told otherwise) and takes their Id as its value.</summary>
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
    }
}
