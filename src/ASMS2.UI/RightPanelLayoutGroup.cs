using ASMS2.BO;
using ASMS2.Common;
using ASMS2.UI.Controls;
using DevExpress.Xpf.LayoutControl;

namespace ASMS2.UI
{
    /// <summary>A group of field editors of the right panel, over the panel's selected row unless the group has its own work space.</summary>
    internal abstract class RightPanelLayoutGroup
    {
        protected readonly RightPanelDetailsControl panel;

        protected RightPanelLayoutGroup(RightPanelDetailsControl rightPanel)
        {
            panel = rightPanel;
        }

        internal RightPanelDetailsControl Panel => panel;

        internal bool? GroupEditable { get; set; }

        internal WorkSpace GroupWorkSpace { get; set; }

        internal bool Editable => GroupEditable ?? panel.Editable;

        internal WorkSpace WorkSpace => GroupWorkSpace ?? panel.WorkSpace;

        internal BindingRow CurrentObject => WorkSpace?.SelectedData;

        internal LayoutGroup LayoutGroup { get; set; } = new LayoutGroup();

        internal abstract LayoutGroup CreateLayoutGroup(MonitoringScope ms, bool Collapsed = false, bool HideEmptyFields = false);
    }
}
