/*
 * Shows the rows of a data set, looked up by view name from the thread's Asms2DbContext, in a
 * read-only grid with refresh and row-count controls.
 */
using Sydevan.Asms2;
using Sydevan.UI;
using System.Windows.Controls;

namespace ASMS2.UI.Custom
{
    public class ReadOnlyGridViewControl : UserControl
    {
        MultiGridEditor grid;
        public ReadOnlyGridViewControl(string viewname)
        {
            Content = grid = new MultiGridEditor();
            grid.SingleGridCaption = viewname;
            grid.IsReadOnly = true;
            grid.AllowGridViewsCustomization = true;
            // Saved layouts are keyed by view name, so each view keeps its own grid layout.
            grid.GridViewLayoutsKey = "GridViews_Custom_" + viewname;
            grid.Filter = "";

            grid.Factory = () => (Asms2DbContext.GetThreadContext().Set(viewname));
            grid.AddRefreshButton();
            grid.AddRowCountLabel();
        }
    }
}
