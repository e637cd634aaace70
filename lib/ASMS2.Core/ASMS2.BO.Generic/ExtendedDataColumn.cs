using System;
using System.Data;

namespace ASMS2.BO.Generic
{
    public class ExtendedDataColumn : DataColumn
    {
        public ExtendedDataColumn(string columnName, Type dataType) : base(columnName, dataType)
        {
        }

        /// <summary>True for the column that holds a row's name.</summary>
        public bool IsNameColumn => string.Equals(ColumnName, "Name", StringComparison.OrdinalIgnoreCase);
    }
}
