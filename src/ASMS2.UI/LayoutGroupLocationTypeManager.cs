/*
 * Connects a LayoutGroupLocationType view to a WorkSpace and reacts to location-type selection,
 * grid row selection and create commands from menus. The constructor links the group and a new
 * WorkSpace to each other and then builds the group's diagram. Selection changes are passed on to
 * the group, which selects the type and refreshes. Grid row selection fills the details panel for
 * the chosen row. LoadEmptyPropertiesPanelHandler loads server defaults for a location type into
 * the WorkSpace and shows a details panel for a new record, but only while the location count is
 * under a module limit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DevExpress.Xpf.Docking;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Grid;


using Sydevan.Asms2;
using Sydevan.Asms2.DataModelling;
using Sydevan.Asms2.Localization;


using ASMS2.BO;
using ASMS2.UI;
using ASMS2.UI.Controls;
using DevExpress.Xpf.Editors;

using System.Text.Json;


namespace ASMS2.UI
{
    public class LayoutGroupLocationTypeManager : LayoutGroupManagerBase
    {

        public LayoutGroupLocationType LayoutGroupLocationType
        {
            // The base LayoutGroup field holds the group given to the constructor, so this cast
            // gets back its concrete type.
            get { return (LayoutGroupLocationType)LayoutGroup; }
        }

        public LayoutGroupLocationTypeManager(LayoutGroupLocationType LayoutGroup)
        {
            try
            {
                // This must run first, because the LayoutGroupLocationType property used below
                // reads this field.
                this.LayoutGroup = LayoutGroup;
                this.WorkSpace = new WorkSpace();
                this.WorkSpace.Entity = WorkSpace.MetadataLocationTypes.Data;

                // The group gets a reference back to this manager and the same WorkSpace instance
                // before its diagram is created.
                LayoutGroup.layoutmgr = this;
                LayoutGroup.WorkSpace = WorkSpace;
                LayoutGroupLocationType.CreateLocationTypesDiagram();
            }
            catch (Exception ex)
            {
                // Errors are reported here and not rethrown, so the manager is still created,
                // possibly with only some links set.
                ApplicationManager.ManageException(ex);
            }

        }


        private void barManagerParent_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var barButton = e.Item as DevExpress.Xpf.Bars.BarButtonItem;
        }

        /// <summary>
        /// Product group changes have no effect on this manager.
        /// </summary>
        public override void SelectedProductGroupChanged(ProductGroupTable productGroup)
        {
        }

        public override void SelectedLocationTypeChanged(PropertySetTable selectedLocationType)
        {
            // The type is selected first and then the group refreshes its data.
            LayoutGroupLocationType.SelectLocationType(selectedLocationType);
            ((LayoutGroupLocationType)LayoutGroup).RefreshData();
        }

        private void customItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
        }
        private void gridZoom_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            try
            {
                // The WorkSpace comes from the grid's DataContext and can differ from this
                // manager's WorkSpace; if it is not a WorkSpace, nothing happens.
                var WorkSpace = ((sender as DevExpress.Xpf.Grid.GridControl).DataContext as WorkSpace);
                if (WorkSpace != null)
                {
                    var RowSelected = (e as DevExpress.Xpf.Grid.CurrentItemChangedEventArgs).Source.SelectedItem as ASMS2.BO.BindingRow;
                    // Only a selected BindingRow with at least one entry replaces the details
                    // panel.
                    if (RowSelected != null && RowSelected.Count > 0)
                    {
                        WorkSpace.SelectedData = RowSelected;
                        // The detail metadata is set to the same metadata as the main view.
                        WorkSpace.MetaDataDetail = WorkSpace.MetaData;
                        var pnl = ASMS2.UI.Controls.RightPanelDetailsControl.CreateDetailsPanel(WorkSpace, this, false, false);
                        LayoutGroupLocationType.PanelDetails.Content = pnl;
                        // The panel caption is the row's StoragePropertiesName column.
                        LayoutGroupLocationType.PanelDetails.Caption = RowSelected["StoragePropertiesName"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }

        }
        public void LoadEmptyPropertiesPanelHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            
            // If the limit is, say, 10 and 10 locations exist, 10 < 10 is false, so the error is
            // shown and nothing is loaded.
            if(WorkSpace.Locations.Count < ApplicationManager.NofModule("LOC_NOOFLOC"))
            {
                try
                {
                    if (sender == null)
                        throw new ArgumentNullException("sender");

                    // The PropertySet comes from the DataContext of either a WPF MenuItem or a
                    // DevExpress BarItem.
                    PropertySet locationType = null;
                    if (sender is System.Windows.Controls.MenuItem)
                    {
                        locationType = (sender as MenuItem).DataContext as PropertySet;
                    }

                    if (sender is DevExpress.Xpf.Bars.BarItem)
                    {
                        locationType = (sender as DevExpress.Xpf.Bars.BarItem).DataContext as PropertySet;
                    }

                    // Any other sender type leaves this null; the throw is caught and reported
                    // below.
                    if (locationType == null)
                        throw new ArgumentNullException("locationType");

                    using (new WaitCursor())
                    {
                        this.WorkSpace.SelectedData = ASMS2.ClientSVC.ClientServiceManager.GetStorageTypeDefaults(locationType.Id);
                        // The defaults have their Id set to 0 before the panel is built from them.
                        this.WorkSpace.SelectedData["Id"] = 0;
                        // Both metadata slots use the location type merged with its base.
                        this.WorkSpace.MetaData = locationType.MergedWithBase;
                        this.WorkSpace.MetaDataDetail = locationType.MergedWithBase;
                        this.WorkSpace.Entity = WorkSpace.MetadataLocationType; 
                        this.WorkSpace.InltializeSelectedData();

                        var pnlEmptyDetails = ASMS2.UI.Controls.RightPanelDetailsControl.CreateDetailsPanel(this.WorkSpace, this, true, false);
                        // ClearAndAdd replaces whatever the details grid showed before, such as a
                        // panel from an earlier row selection.
                        LayoutGroupLocationType.DetailsGrid.ClearAndAdd(pnlEmptyDetails);
                        LayoutGroupLocationType.PanelDetails.Caption = "Create " + locationType.Name;
                    }
                }
                catch (Exception ex)
                {
                    ApplicationManager.ManageException(ex);
                }
            }
            else
            {
                ApplicationManager.MainWindow.ShowError(Sydevan.Asms2.Localization.Languages.GetLocalizedString("errorMaxAmountOfLocations", ""));
            }
        }

        public override void SelectedLocationTypeChanged(PropertySetTable data, bool leftSide)
        {
            // The leftSide flag is ignored; this does the same as the one-argument overload.
            SelectedLocationTypeChanged(data);
        }
    }
}
