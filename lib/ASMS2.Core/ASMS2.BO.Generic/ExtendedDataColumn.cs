using System;
using System.Data;

namespace ASMS2.BO.Generic
{
    public class ExtendedDataColumn : DataColumn
    {
        /// <summary>For the copies of a table (GetChanges, Clone).</summary>
        public ExtendedDataColumn()
        {
        }

        public ExtendedDataColumn(string columnName, Type dataType) : base(columnName, dataType)
        {
        }

        /// <summary>True for the column that holds a row's name.</summary>
        public bool IsNameColumn => string.Equals(ColumnName, "Name", StringComparison.OrdinalIgnoreCase);

        public DataColumn Column => this;

        public string Name => ColumnName;

        public bool IsReadOnly => ReadOnly;

        /// <summary>The table of the data set, named after the column, that holds the rows the column references; else null.</summary>
        public ExtendedDataTable ReferencedTable
        {
            get
            {
                var table = Table?.DataSet?.Tables[ColumnName] as ExtendedDataTable;
                return table == Table ? null : table;
            }
        }

        public bool IsForeignKey => ReferencedTable != null;

        public DataView CreateReferencedView()
        {
            return new DataView(ReferencedTable);
        }

        /// <summary>Whether the column's value may be edited on the row: a column that is not read only, of a row not deleted.</summary>
        public bool CanEdit(ExtendedDataRow row)
        {
            return !ReadOnly && row.RowState != DataRowState.Deleted;
        }
    }
}
