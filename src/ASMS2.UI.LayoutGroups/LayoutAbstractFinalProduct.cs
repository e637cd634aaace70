/*
 * Resets product grids to their default columns: TypeId is hidden, Id, Name, TypeName and Quantity
 * come first, and sorting is cleared.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using Sydevan.UI;

namespace ASMS2.UI.LayoutGroups
{
    /// <summary>The layout of grids of products with their type and stock (ProductView).</summary>
    public static class LayoutAbstractFinalProduct
    {
        public static void ResetGridLayout(MultiGridControl grids)
        {
            // Each document item must be a layout panel whose content is a grid, or the casts
            // throw.
            foreach (LayoutPanel panel in grids.documentGroup.Items)
            {
                ResetGridLayout((GridControl)panel.Content);
            }
        }

        public static void ResetGridLayout(GridControl grid)
        {
            UIConfigurationOptions.ResetGridLayout(grid, new[] { "TypeId" }, new[] { "Id", "Name", "TypeName", "Quantity" });
        }
    }
}
