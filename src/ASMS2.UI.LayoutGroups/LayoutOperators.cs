/*
 * Hosts an editable list of operators in a grid editor built in code. Rows come from the Operator
 * set of this thread's context, and the toolbar offers refresh, delete, apply and a row count.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Mvvm.UI.Interactivity;

namespace ASMS2.UI.LayoutGroups
{
    public class LayoutOperators : System.Windows.Controls.UserControl
    {
        public Sydevan.UI.MultiGridEditor multigrid;

        public LayoutOperators()
        {
            Content = multigrid = new Sydevan.UI.MultiGridEditor();

            multigrid.Factory = () => Sydevan.Asms2.Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Production.Operator>();
            multigrid.SingleGridCaption = Sydevan.Asms2.Localization.Languages.GetLocalizedString("operators", "");
            multigrid.AddRefreshButton();
            multigrid.AddDeleteButton();
            multigrid.AddApplyButton();
            multigrid.AddRowCountLabel();
            multigrid.AllowGridViewsCustomization = true;
            // This key keeps this grid's saved view customizations separate from the other grids.
            multigrid.GridViewLayoutsKey = "GridViews_Operators";
        }
    }
}
