/*
 * Hosts a machine list in a grid editor built in code. Rows come from the Machine set of this
 * thread's context, and the toolbar offers refresh, delete, apply and a row count.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Mvvm.UI.Interactivity;

namespace ASMS2.UI.LayoutGroups
{
    public class LayoutMachines : System.Windows.Controls.UserControl
    {
        public Sydevan.UI.MultiGridEditor multigrid;

        public LayoutMachines()
        {
            Content = multigrid = new Sydevan.UI.MultiGridEditor();

            multigrid.Factory = () => Sydevan.Asms2.Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Production.Machine>();
            multigrid.SingleGridCaption = Sydevan.Asms2.Localization.Languages.GetLocalizedString("machines", "");
            multigrid.AddRefreshButton();
            multigrid.AddDeleteButton();
            // Apply is added here because this grid is editable, unlike the read-only grids.
            multigrid.AddApplyButton();
            multigrid.AddRowCountLabel();
            multigrid.AllowGridViewsCustomization = true;
            multigrid.GridViewLayoutsKey = "GridViews_Machines";
        }
    }
}
