using DevExpress.Xpf.Grid.LookUp;

namespace ASMS2.UI
{
    public partial class LayoutLookupTables
    {
        /// <summary>The items' editor settings, a resource of the items grid's panel (a resource gets no field of its name).</summary>
        private LookUpEditSettings itemsEditorSettings => (LookUpEditSettings)grid.FindResource("itemsEditorSettings");
    }
}
