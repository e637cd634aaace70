using System.Data;
using System.Linq;

namespace ASMS2.BO
{
    /// <summary>The change state of a data row.</summary>
    public static class DataUtils
    {
        /// <summary>A kept row with a value other than its original one.</summary>
        public static bool IsDirty(DataRow row)
        {
            return row.RowState == DataRowState.Modified && row.Table.Columns.Cast<DataColumn>()
                .Any(x => !Equals(row[x, DataRowVersion.Original], row[x, DataRowVersion.Current]));
        }

        public static bool IsNew(DataRow row)
        {
            return row.RowState == DataRowState.Added;
        }

        public static bool IsDeleted(DataRow row)
        {
            return row.RowState == DataRowState.Deleted;
        }
    }
}
