/*
 * Wraps a lookup box of Location objects. Assigning Locations copies the items into a new list and
 * binds it to the lookup. After that, the selection can be read or set as a Location or by its Id.
 * Each index change that yields a Location is raised again as SelectionChanged, with the new
 * Location and a null old value.
 */
using Sydevan.Asms2;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid.LookUp;
using System.Collections.Generic;
using System.Runtime.Intrinsics.X86;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ASMS2.UI.Controls
{
    /// <summary>
    /// Interaction logic for LocationSelector.xaml
    /// </summary>
    public partial class LocationSelector : UserControl
    {

        /// <summary>
        /// Holds the copy made by the Locations setter and stays null until that setter runs.
        /// </summary>
        List<Location> locations=null;
        public List<Location> Locations
        {
            get
            {
                return locations;
            }

            set
            {
                // A fresh list is filled from the items, so later adds or removes on the caller's
                // collection don't reach the bound list.
                locations = new List<Location>();
                foreach (Location dep in value)
                {
                    locations.Add(dep);
                }

                LookUpLocations.ItemsSource = locations;

            }
        }

        public LocationSelector()
        {
            InitializeComponent();
            LookUpLocations.SelectedIndexChanged += LookUpLocations_SelectedIndexChanged;
        }

        public event RoutedPropertyChangedEventHandler<Location> SelectionChanged;
        /// <summary>
        /// Changes that leave no Location selected, such as a cleared selection, are not forwarded.
        /// </summary>
        private void LookUpLocations_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            var loc = this.SelectedLocation;
            if (loc != null && SelectionChanged != null)
            {
                SelectionChanged(this, new RoutedPropertyChangedEventArgs<Location>(null, loc));
            }
        }

        public int SelectedLocationId
        {

            get
            {
                var loc = SelectedLocation;
                if (loc == null)
                {
                    Common.Logger.Error("Selected item is not a Location");
                    // -1 is the no-selection result, returned after an error is logged.
                    return -1;
                }
                return loc.Id;
            }
            set
            {

                // The loop never stops early, so if several locations share the Id the last one is
                // selected; with no match the current selection stays as it is.
                foreach (var loc in Locations)
                {
                    if(loc.Id==value) 
                    LookUpLocations.SelectedItem = loc;
                }

            }

        }

        public Location SelectedLocation
        {
            get
            {

                if (LookUpLocations.SelectedItem == null)
                    return null;

                var loc = LookUpLocations.SelectedItem as Location;

                if (loc == null)
                {
                    Common.Logger.Error("Selected item is not a Location");
                    return null;
                }

                return loc;
            }
        }
    }
}
