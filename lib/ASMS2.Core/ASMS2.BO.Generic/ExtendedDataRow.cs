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

        /// <summary>Whether the row was added since the table's changes were last accepted.</summary>
        public bool IsNew => DataUtils.IsNew(this);

        public bool IsDirty => DataUtils.IsDirty(this);

        public bool IsDeleted => DataUtils.IsDeleted(this);

        /// <summary>Runs the default action that its table gives its rows, if any.</summary>
        public void DoDefaultAction()
        {
            (Table as ExtendedDataTable)?.DefaultAction?.Invoke(this);
        }
    }
}
