/*
 * Builds grid panels for locations: one lists every location whose type falls under a chosen
 * location type, and one lists container locations that the caller supplies. Both find the type
 * node in WorkSpace.MetadataLocationTypes. Both then bind the matching rows through a new
 * WorkSpace and ASMS2DatagridManager, add a label-preview item to the row cell menu, and may add
 * an add-new action. When no rows match, the placeholders from GetEmptyLocationsPanel or
 * GetEmptyContainersPanel take the grid's place. The preview handler reads the grid back from the
 * menu item's Tag, takes the selected row and opens its type's default label.
 */
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.ClientSVC;
using ASMS2.Common;
using ASMS2.UI.Controls;
using ASMS2.UI.Reports;
using Sydevan.Asms2;
using Sydevan.Asms2.Localization;
using Sydevan.Data.Cache;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace ASMS2.UI
{
    class PanelLocations
    {
        WorkSpace WorkSpace { get; set; }
        LayoutGroupManagerBase LayoutManager { get; set; }

        public PanelLocations(WorkSpace workSpace, LayoutGroupManagerBase layoutGroupManagerBase)
        {
            WorkSpace = workSpace;
            LayoutManager = layoutGroupManagerBase;
        }

        /// <summary>
        /// Placeholder for a type with no locations. The message is the localized prefix followed
        /// directly by the type name, with no separator added.
        /// </summary>
        public GridContainerControl GetEmptyLocationsPanel(int locationTypeId, string locationTypeName)
        {
            var widget = new GridContainerControl { IsEmpty = true, LocationTypeId = locationTypeId };
            widget.SetContent(Languages.GetLocalizedString("noLocationForType", "") + locationTypeName);
            widget.Caption = locationTypeName;
            return widget;
        }

        /// <summary>
        /// Only the type named exactly "Container" gets a placeholder. Any other name returns null,
        /// so the caller must be ready for a missing panel.
        /// </summary>
        public GridContainerControl GetEmptyContainersPanel(string locationTypeName)
        {
            if (locationTypeName.Equals("Container"))
            {
                var widget = new GridContainerControl { IsEmpty = true };
                widget.SetContent(Languages.GetLocalizedString("noContainerOfType", "") + locationTypeName);
                widget.Caption = locationTypeName;
                return widget;
            }
            return null;
        }

        /// <summary>
        /// Builds the panel for a location type and its descendants. It filters WorkSpace.Locations
        /// against the ids from GetListNodeIdOfChildren and binds the result, or uses the
        /// placeholder when nothing matches. An unknown type returns null. Any exception is logged
        /// and then rethrown to the caller.
        /// </summary>
        public GridContainerControl CreateDocPanel_LocationsInLocationType(int locationTypeId)
        {
            try
            {
                TreeNode<PropertySet>? locationType = WorkSpace.MetadataLocationTypes.Find(p => { return (p.Key == locationTypeId); });
                if (locationType == null)
                {
                    Logger.Error("locationType missing");
                    return null;
                }

                List<int> subLocationTypeIds = locationType.GetListNodeIdOfChildren(locationType);
                BindingList dataforthisgrid = new BindingList();
                // Each row is wrapped in a BO Location to read LocationTypeId. For example, with
                // ids [4, 9], a location of type 9 is kept and one of type 2 is not.
                foreach (BindingRow itemrow in WorkSpace.Locations)
                {
                    var l = new ASMS2.BO.Location(itemrow);
                    int pid = l.LocationTypeId;
                    if (subLocationTypeIds.Contains(pid))
                    {
                        dataforthisgrid.Add(itemrow);
                    }
                }

                string locationTypeName = locationType.Data.Name;

                WorkSpace ws = new WorkSpace();
                ws.Entity = WorkSpace.MetadataLocationTypes.Data;
                // Metadata comes from the type's property set merged with its base, so it does not
                // depend on a first row as the container panel's metadata does.
                PropertySet ps = PropertySets.Get(locationTypeId);
                ws.MetaData = ps.MergedWithBase;
                ws.Data = dataforthisgrid;

                GridContainerControl ContainerTablePanel = null;
                // Adding the widget if there's any rows
                if (dataforthisgrid == null || dataforthisgrid.Count == 0)
                {
                    ContainerTablePanel = GetEmptyLocationsPanel(locationTypeId, locationType.Data.Name);
                }
                else
                {
                    ContainerTablePanel = new GridContainerControl();

                    ContainerTablePanel.LocationTypeId = locationTypeId;
                    ContainerTablePanel.Caption = locationType.Data.Name;

                    var manager = new ASMS2DatagridManager(ws);
                    // The grid filters on TypeId with the same descendant ids, and Id is passed as
                    // the following column name.
                    ASMS2DataGrid dataGridIn = manager.CreateGridControlWithFilters(ContainerTablePanel.Grid, "TypeId", subLocationTypeIds, "Id");
                    dataGridIn.DataContext = ws;

                    // The preview item goes into the per-row cell context menu. The grid is stored
                    // in Tag so that the shared handler knows whose selection to read.
                    BarManagerActionCollection customitem = ContainerTablePanel.TableView.RowCellMenuCustomizations;

                    BarButtonItem btnPreviewLabel = new DevExpress.Xpf.Bars.BarButtonItem();
                    btnPreviewLabel.Name = "btnPreviewLabel";
                    btnPreviewLabel.Content = Languages.GetLocalizedString("previewLabelButton", "");
                    btnPreviewLabel.ItemClick += new ItemClickEventHandler(btnPreviewLabel_LocationClick);
                    btnPreviewLabel.Tag = dataGridIn;

                    customitem.Add(btnPreviewLabel);

                }

                // Container types get no add-new action here. Other types get it only while the
                // total number of locations, counted across all types, is below the LOC_NOOFLOC
                // module value; for example, a value of 50 hides it once there are 50 locations.
                if (locationTypeName.Eq("Container") == false)
                {
                    if(WorkSpace.Locations.Count < ApplicationManager.NofModule("LOC_NOOFLOC"))
                    {
                        BarButtonItem bt = ContainerTablePanel.AddAction(
                            Languages.GetLocalizedString("addNew", "") + " "
                            + locationType.Data.Name);
                        bt.Glyph = DXImageHelper.GetImageSource("Add", DevExpress.Utils.Design.ImageSize.Size16x16, DevExpress.Utils.Design.ImageType.Colored);
                        // The click goes to the layout manager, which must be a
                        // LayoutGroupLocationTypeManager or the cast throws InvalidCastException.
                        // The type node is attached as DataContext for that click.
                        bt.ItemClick += new ItemClickEventHandler(((LayoutGroupLocationTypeManager)LayoutManager).LoadEmptyPropertiesPanelHandler);
                        bt.DataContext = locationType.Data;
                    }
                }
                return ContainerTablePanel;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }


        /// <summary>
        /// Builds the container panel from the caller's childrencontainers. A child is kept when
        /// its type equals locationTypeId, or every child is kept when the type is named
        /// "Container". The grid then filters on the containertypes list rather than on the type
        /// tree. Exceptions are logged and rethrown.
        /// </summary>
        public GridContainerControl CreateDocPanel_ContainersInLocation(int locationTypeId, List<int> containertypes, List<ASMS2.BO.Location> childrencontainers, bool ShowAddNew = true)
        {
            try
            {
                TreeNode<PropertySet>? locationType = WorkSpace.MetadataLocationTypes.Find(p => { return (p.Key == locationTypeId); });
                if (locationType == null)
                {
                    Logger.Error("locationType missing");
                    return null;
                }

                BindingList dataforgrid = new BindingList();
                foreach (var child in childrencontainers)
                {
                    if (child.LocationTypeId == locationTypeId ||
                        locationType.Data.Name.Equals("Container"))
                        dataforgrid.Add(child.BindingRow);
                }

                string locationTypeName = locationType.Data.Name;

                GridContainerControl ContainerTablePanel = null;

                PropertySetTable locationTObj = CacheFactory.Get<PropertySetTable>(locationTypeId, false);

                // ADD COLS AND INFO TO TABLE IF THERE IS ANY ROWS
                if (dataforgrid == null || dataforgrid.Count == 0)
                {
                    // This can be null for types not named "Container"; the add-new check below
                    // tests for that.
                    ContainerTablePanel = GetEmptyContainersPanel(locationTypeName);
                }
                else
                {
                    WorkSpace ws = new WorkSpace();
                    ws.Entity = WorkSpace.MetadataLocationTypes.Data;
                    // Metadata is inferred from the first row together with the type id. That row
                    // exists because this branch needs a non-empty list.
                    PropertySet meta = ClientServiceManager.GetMetaDataFromData(dataforgrid[0], locationTypeId);
                    ws.MetaData = meta;
                    ws.Data = dataforgrid;

                    // Caption uses the cached PropertySetTable translation fetched above, unlike
                    // the location-type panel, which uses the node name.
                    ContainerTablePanel = new GridContainerControl(true, true);

                    ContainerTablePanel.LocationTypeId = locationTypeId;
                    ContainerTablePanel.Caption = locationTObj.Translation;

                    ASMS2DatagridManager manager = new ASMS2DatagridManager(ws);
                    manager.CheckColumnsAgainstFirstRow = false;
                    manager.ShowEditingColumn = false;
                    // X and Y are passed as extra column names after Id, as in the item location
                    // grid.
                    ASMS2DataGrid dataGridInASMS2 = manager.CreateGridControlWithFilters(ContainerTablePanel.Grid, "TypeId", containertypes, "Id", "X", "Y");
                    dataGridInASMS2.DataContext = ws;

                    BarManagerActionCollection customitem = ContainerTablePanel.TableView.RowCellMenuCustomizations;

                    BarButtonItem btnPreviewLabel = new DevExpress.Xpf.Bars.BarButtonItem();
                    btnPreviewLabel.Name = "btnPreviewLabel";
                    btnPreviewLabel.Content = Languages.GetLocalizedString("previewLabelButton", "");
                    btnPreviewLabel.ItemClick += new ItemClickEventHandler(btnPreviewLabel_LocationClick);
                    btnPreviewLabel.Tag = dataGridInASMS2;

                    customitem.Add(btnPreviewLabel);

                }

                //Load Add New button
                if (ShowAddNew && ContainerTablePanel != null)
                {
                    // Added whenever ShowAddNew is true and a panel exists, with no check against
                    // the module location count. The button carries the type node as DataContext.
                    BarButtonItem bt = ContainerTablePanel.AddAction(
                        Languages.GetLocalizedString("addNew", "") + " "
                        + locationType.Data.Name);
                    bt.Glyph = DXImageHelper.GetImageSource("Add", DevExpress.Utils.Design.ImageSize.Size16x16, DevExpress.Utils.Design.ImageType.Colored);

                    bt.DataContext = locationType.Data;
                }

                return ContainerTablePanel;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Launches the Preview Created Label window
        /// 
        /// Pressing this button will launch the print preview window that will
        /// allow you to see the default label of the selected location
        /// </summary>
        void btnPreviewLabel_LocationClick(object sender, ItemClickEventArgs e)
        {
            try
            {

                // Tag holds the grid stored when the menu item was created. A preview needs a
                // selected row, otherwise a warning is shown and nothing opens.
                var dataGrid = (((sender as BarButtonItem).Tag) as ASMS2DataGrid);
                var selectedRow = dataGrid.SelectedItem as BindingRow;

                if (selectedRow == null)
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectLocation", ""));
                    return;
                }

                ASMS2.BO.Location loc = new ASMS2.BO.Location(selectedRow);

                // Label settings are fetched for the selected location's own type. An empty or
                // null list and a list without a Default entry both end in the same warning.
                List<LabelSetting> Labels = ReportsLogic.GetLabelSettings(loc.LocationTypeId, true);
                if (Labels == null || Labels.Count == 0)
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningNoLabelFoundForRecord", ""));
                    return;
                }

                LabelSetting label = null;
                // Takes the first setting flagged Default; any later defaults are ignored.
                foreach (var l in Labels)
                {
                    if (l.Default)
                    {
                        label = l;
                        break;
                    }
                }

                if (label == null)
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningNoLabelFoundForRecord", ""));
                    return;
                }

                ReportManager manager = new ReportManager(label);

                // Opens the print preview for the selected row, using its type id and the chosen
                // label setting.
                manager.LaunchLabelInPrintPreview(loc.LocationTypeId, selectedRow, 1);
            }
            catch (Exception ex)
            {
                // Any failure in the handler is shown as an error message built from the exception
                // text and does not propagate past the handler.
                ApplicationManager.MainWindow.ShowError(ex.Message);
            }

        }

    }
}
