/*
 * Extension helpers for a grid: one returns the data row behind the focused row, the other builds
 * a discard-confirmation prompt that counts changed, new and deleted rows in the bound table.
 */
using DevExpress.Xpf.Grid;
using System.Data;
using System.Linq;

namespace ASMS2.UI
{
  public static class GridUtils
  {
    public static DataRow GetFocusedDataRow(this GridControl grid)
    {
      // Returns null whenever the focused item is not a DataRowView, including when nothing is
      // focused.
      if (grid.GetFocusedRow() is DataRowView dtv)
        return dtv.Row;
      else
        return null;
    }
    public static string GetChangesSummary(this GridControl grid)
    {
      var sb = new System.Text.StringBuilder();
      // Without a DataView source the summary stays empty, so only the prompt line is returned.
      var tbl = ((grid.ItemsSource as DataView)?.Table);
      if (tbl != null)
      {
        var changed = tbl.Rows.Cast<DataRow>().Count(x => BO.DataUtils.IsDirty(x));
        if (changed > 0)
          sb.AppendFormat("Changed rows: {0}", changed);
        var nw = tbl.Rows.Cast<DataRow>().Count(x => BO.DataUtils.IsNew(x));
        if (nw > 0)
        {
          if (sb.Length > 0)
            sb.Append("; ");
          sb.AppendFormat("New rows: {0}", nw);
        }
        var delete = tbl.Rows.Cast<DataRow>().Count(x => BO.DataUtils.IsDeleted(x));
        if (delete > 0)
        {
          if (sb.Length > 0)
            sb.Append("; ");
          sb.AppendFormat("Deleted rows: {0}", delete);
        }
      }
      return "Are you sure you want to lose these changes:\r\n" + sb.ToString();
    }

  }
}
