/*
 * Shows operation states in a read-only grid editor built in code. Rows come from an
 * OperationStateView custom view in this thread's context, and only refresh and a row count are
 * offered, with no delete or apply.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Mvvm.UI.Interactivity;
using Sydevan.UI;
using Sydevan.Asms2;
using Sydevan.Asms2.Production;
using Sydevan.Data;
using Sydevan.Data.Dynamic;
using Sydevan.Data.Business;
using Sydevan.Asms2.Localization;
using System.Linq.Expressions;

namespace ASMS2.UI.LayoutGroups
{
    public class LayoutOperationStates : System.Windows.Controls.UserControl
    {
        public Sydevan.UI.MultiGridEditor multigrid;

        public LayoutOperationStates()
        {
            Content = multigrid = new Sydevan.UI.MultiGridEditor();

            multigrid.IsReadOnly = true;
            // The factory runs again on each refresh, so every refresh queries the thread's
            // current context.
            multigrid.Factory = () => Asms2DbContext.GetThreadContext().CustomView<OperationStateView>();
            multigrid.SingleGridCaption = Languages.GetLocalizedString("operationStates", "");
            multigrid.AddRefreshButton();
            multigrid.AddRowCountLabel();
            multigrid.AllowGridViewsCustomization = true;
            multigrid.GridViewLayoutsKey = "GridViews_OperationStates";
        }
    }
}
