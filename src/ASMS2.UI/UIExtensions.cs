/*
 * Two container helpers: one removes every item from a docking DocumentGroup, the other replaces a
 * Grid's children with a single element.
 */
using DevExpress.Xpf.Docking;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ASMS2.UI
{
    public static class UIExtensions
    {
        public static void RemoveAllItems(this DocumentGroup docgroup)
        {
            // remove all items
            foreach (var layoutitem in docgroup.Items.ToList())
            {
                // Items are copied with ToList first because removing from a collection while
                // enumerating it throws.
                docgroup.Items.Remove(layoutitem);
            }
        }

        public static void ClearAndAdd(this Grid grid, UIElement control)
        {
            grid.Children.Clear();
            // A null control just leaves the grid empty.
            if (control != null)
            {
                grid.Children.Add(control);
            }
        }
    }
}
