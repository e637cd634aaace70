using System;
using System.Data;

namespace ASMS2.BO.Generic
{
    public class ExtendedDataRow : DataRow
    {
        protected internal ExtendedDataRow(DataRowBuilder builder) : base(builder)
        {
        }

        /// <summary>The row's Id column; 0 for a row that has none yet.</summary>
        public int Id => Table.Columns.Contains("Id") && !IsNull("Id") ? Convert.ToInt32(this["Id"]) : 0;

        /// <summary>Runs the default action that its table gives its rows, if any.</summary>
        public void DoDefaultAction()
        {
            (Table as ExtendedDataTable)?.DefaultAction?.Invoke(this);
        }
    }
}
