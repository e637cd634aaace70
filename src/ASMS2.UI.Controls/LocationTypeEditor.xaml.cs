/*
 * Lets the user swap a location type for another. The caller loads the choices with
 * SetLocationTypes, marks the present type with SetCurrentLocationType and listens to ApplyChange.
 * Clicking the apply button raises ApplyChange with the type chosen in the embedded selector,
 * unless nothing is selected.
 */
using Sydevan.Asms2;
using DevExpress.Xpf.Bars;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ASMS2.UI.Controls
{
    /// <summary>
    /// Interaction logic for LocationTypeEditor.xaml
    /// </summary>
    public partial class LocationTypeEditor : UserControl
    {
        private readonly WorkSpace workSpace;
        public WorkSpace WorkSpace { get { return workSpace; }}

        

        public LocationTypeEditor(WorkSpace workspace) 
        {
            // A workspace is required, and the check runs before any setup, so a null argument
            // fails before the control is built.
            if (workspace == null) throw new ArgumentNullException(nameof(workspace));

            InitializeComponent();
            this.ButtonApplyChange.ItemClick += ButtonApplyChange_ItemClick;
            this.workSpace = workspace;
        }

        private void ButtonApplyChange_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var locType = this.LocTypeSelector.SelectedLocationType;

            if (locType != null && ApplyChange!=null)
            {
                ApplyChange(this, new RoutedPropertyChangedEventArgs<PropertySetTable>(null,locType));
            }
        }

        public event RoutedPropertyChangedEventHandler<PropertySetTable> ApplyChange;
        public void SetLocationTypes(List<PropertySetTable> LocTypes)
        {
            // ToList gives the selector its own copy of the caller's list.
            this.LocTypeSelector.LocationTypes = LocTypes.ToList();
        }

        public void SetCurrentLocationType(int LocTypeId)
        {
            // The label reflects whatever the selector holds after the Id is set, so it shows the
            // no-type text only when nothing ends up selected.
            this.LocTypeSelector.SelectedLocationTypeId  = LocTypeId;
            if(this.LocTypeSelector.SelectedLocationType !=null)
                this.Current.Content = $"Change location type from {this.LocTypeSelector.SelectedLocationType.Name}:";
            else
                this.Current.Content = "No current location type specified";
        }



    }
}
