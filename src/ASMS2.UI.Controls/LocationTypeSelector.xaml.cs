/*
 * Shows location types (PropertySetTable rows) in a lookup box and reports the chosen type's Id.
 * Assigning LocationTypes binds the list, hiding container types unless the LOC_ALLOWCONTAINER
 * module is present. The same setter attaches the index-change handler, so SelectionChanged can
 * fire only after types are assigned. Each change that yields a type is raised with its Id as the
 * new value and 0 as the old one.
 */
using Sydevan.Asms2;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ASMS2.UI.Controls
{
    /// <summary>
    /// Interaction logic for LocationTypeSelector.xaml
    /// </summary>
    public partial class LocationTypeSelector : UserControl
    {


        List<PropertySetTable> loctypes;
        public List<PropertySetTable> LocationTypes
        {
            get { return loctypes; }
            set
            {
                // The full, unfiltered list is kept here; it is what LocationTypes returns and
                // what SelectedLocationTypeId searches.
                loctypes = value;
                if (!ApplicationManager.HasModule("LOC_ALLOWCONTAINER"))
                {
                    // Drops types named Container and those whose ParentId is 6. The Where query
                    // is deferred, so the lookup evaluates it against this same list.
                    LookUpLocationTypes.ItemsSource = loctypes.Where(x => x.Name != "Container" && x.ParentId != 6);
                }
                else
                {
                    LookUpLocationTypes.ItemsSource = loctypes; 
                }
                // Removing before adding keeps a single subscription however many times the list
                // is assigned.
                LookUpLocationTypes.SelectedIndexChanged -= LookUpLocationTypes_SelectedIndexChanged;
                LookUpLocationTypes.SelectedIndexChanged += LookUpLocationTypes_SelectedIndexChanged;
            }
        }





        public LocationTypeSelector()
        {
            InitializeComponent();
        }

        public event RoutedPropertyChangedEventHandler<int> SelectionChanged;

        private void LookUpLocationTypes_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            var locType = this.SelectedLocationType;
            if (locType != null && SelectionChanged != null)
            {
                SelectionChanged(this, new RoutedPropertyChangedEventArgs<int>(0, locType.Id));
            }
        }


        public int SelectedLocationTypeId
        {

            get
            {
                var loctype  = SelectedLocationType;
                if (loctype == null)
                {
                    // -1 stands for no selection.
                    return -1;
                }
                return loctype.Id;
            }
            set
            {

                // The last matching Id wins, and no match leaves the selection unchanged.
                foreach (var locType in LocationTypes)
                {
                    if(locType.Id==value) 
                    LookUpLocationTypes.SelectedItem = locType;
                }

            }

        }

        public PropertySetTable SelectedLocationType
        {
            get
            {

                if (LookUpLocationTypes.SelectedItem == null)
                    return null;

                var locType = LookUpLocationTypes.SelectedItem as PropertySetTable;

                if (locType == null)
                {
                    Common.Logger.Error("Selected item is not a LocationType");
                    return null;
                }

                return locType;
            }
        }
    }

}
