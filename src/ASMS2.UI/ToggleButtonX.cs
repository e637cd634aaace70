/*
 * Button subclass with plain auto-properties for a location row and two flags; nothing here ties
 * them to its behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace ASMS2.UI
{
    public class ToggleButtonX : Button
    {
        public bool IsToggleForLocationTo { get; set; }
        public ASMS2.BO.BindingRow Location { get; set; }
        public bool IsChecked { get; set; }
    }
}
