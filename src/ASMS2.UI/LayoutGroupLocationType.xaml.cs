/*
 * A WPF user control for browsing and editing the locations under a chosen location type.
 * SelectLocationType builds one document tab per child type id, each holding a grid created by
 * PanelLocations, and subscribes every grid to grid_SelectedItemChanged. Picking a row fills the
 * right-hand details panel from the entity context and attaches an editor for changing the
 * location's type. RefreshData reloads the shared location list into layoutmgr.WorkSpace, rebinds
 * the existing grids and adds tabs for types that are still missing. Save-all and delete-chosen
 * toolbar actions, the F2 edit dialog and the Apply button all end by reloading through
 * RefreshData or by clearing LayoutLocations.LocationsUpToDate, and the whole control is enabled
 * only while the location license allows it.
 */
using ASMS2.BO;
using ASMS2.BL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Bars;
using Sydevan.SydevanLibrary.SydevanInfo;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Docking;
using DevExpress.XtraReports.UI;
using Application = System.Windows.Application;
using PropertySetTable = Sydevan.Asms2.PropertySetTable;
using DevExpress.Xpf.Core;

namespace ASMS2.UI
{
    /// <summary>
    /// Interaction logic for LayoutGroupLocationType.xaml
    /// </summary>
    public partial class LayoutGroupLocationType : UserControl
    {
        /// <summary>
        /// Public field assigned from outside; IsDirty treats a null value as having no data, and
        /// ValidateAmountOfLocations reads WorkSpace.Locations to compare the count with the
        /// license limit.
        /// </summary>
        public WorkSpace WorkSpace;
        /// <summary>
        /// Its WorkSpace holds the loaded location list and the chosen location type. It must be
        /// assigned before SelectLocationType, RefreshData or either toolbar action runs, because
        /// those dereference it without a null check.
        /// </summary>
        public LayoutGroupLocationTypeManager layoutmgr;
        public LayoutGroupLocationType()
        {
            // Must run before the following lines, which use the dock manager and panels declared
            // in the XAML.
            InitializeComponent();

            CustomViewStorageType.Caption = Sydevan.Asms2.Localization.Languages.GetLocalizedString("storage", "");
            this.DockManagerLayoutGroupStorage.DockItemActivating += DockMgr_DockItemActivating;
            this.DockManagerLayoutGroupStorage.DockItemCollapsed += DockMgr_DockItemCollapsed;
            this.DockManagerLayoutGroupStorage.DockItemHidden += DockMgr_DockItemHidden;
            Sydevan.UI.UIConfigurationOptions.InitializeLayoutManager(this.DockManagerLayoutGroupStorage);

            // Dispatcher.Invoke runs ApplyLicense on the thread that owns this control, since a
            // WPF element's IsEnabled may only be set from that thread, whichever thread raises
            // the license event.
            Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterFound += (x, y) => this.Dispatcher.Invoke(new Action(() =>
            {
                this.ApplyLicense();
            }));
            Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterLost += (x, y) => this.Dispatcher.Invoke(new Action(() =>
            {
                this.ApplyLicense();
            }));


            // Applied once at construction so the enabled state is correct before any license
            // event arrives.
            this.ApplyLicense();
        }

        /// <summary>
        /// Enabled only when the LOC_NOOFLOC count is above zero and LOC_ALLOWLOC is present; for
        /// example, a count of 0 disables the control even if the module is present.
        /// </summary>
        private void ApplyLicense()
        {
            this.IsEnabled = ApplicationManager.NofModule("LOC_NOOFLOC") > 0 && ApplicationManager.HasModule("LOC_ALLOWLOC");
        }

        private void DockMgr_DockItemHidden(object sender, DevExpress.Xpf.Docking.Base.ItemEventArgs e)
        {
            try
            {
                DevExpress.Xpf.Docking.BaseLayoutItem item1 = e.Item;
                var i1 = PanelDetails;
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        private void DockMgr_DockItemCollapsed(object sender, DevExpress.Xpf.Docking.Base.DockItemCollapsedEventArgs e)
        {
            try
            {
                BaseLayoutItem item1 = e.Item;
                var i1 = PanelDetails;
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        private void DockMgr_DockItemActivating(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            try
            {
                if (e.Item == this.PanelDetails && this.PanelParentGridLocationType.SelectedItem != null
                    && this.DetailsGrid.Children.Count > 0
                    && !((this.DetailsGrid.Children[0]) is ASMS2.UI.Controls.RightPanelDetailsControl)
                    )
                {
                    var r1 = (((((this.PanelParentGridLocationType.SelectedItem) as DevExpress.Xpf.Docking.DocumentPanel).Content)) as ASMS2.UI.Controls.GridContainerControl).Grid.SelectedItem;
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// A null type only shows a warning and returns before the caption, details or tabs are
        /// touched.
        /// </summary>
        public void SelectLocationType(PropertySetTable selectedLocationType)
        {
            if (selectedLocationType == null)
            {
                ApplicationManager.MainWindow.ShowWarning(Sydevan.Asms2.Localization.Languages.GetLocalizedString("warningSelectLocationType", ""));
                return;
            }
            this.PanelLocations.Caption = Sydevan.Asms2.Localization.Languages.GetLocalizedString("locationsOfType", "") + " " + selectedLocationType.Name;
            // Empties the details area so no row from the previously chosen type stays on screen.
            DetailsGrid.ClearAndAdd(null);
            // Paired with ExitLoadingLocations, which sits after the try/catch so the busy
            // indicator is cleared even when an exception was caught and reported.
            this.EnterLoadingLocations();
            try
            {
                // Reloads every location into the shared workspace list that the grids created
                // below are given to work with.
                layoutmgr.WorkSpace.Locations = ASMS2.ClientSVC.ClientServiceManager.GetData("View_Location", 0);

                layoutmgr.WorkSpace.LocationType = selectedLocationType;
                // If the type id has no node in the metadata tree, the existing tabs are left as
                // they are.
                var node = WorkSpace.MetadataLocationTypes.Find(p => p.Data.Id == selectedLocationType.Id);
                if (node != null)
                {
                    // One tab is built per id in this list; a null list also leaves the tabs
                    // unchanged.
                    List<int> types = node.GetListNodeIdOfChildren(node);
                    if (types != null)
                    {
                        PanelParentGridLocationType.Clear();
                        LayoutGroup group = PanelLocations.Items[0] as LayoutGroup;
                        // Keeps only the first item of the first LayoutGroup, removing from the
                        // end; with 3 items, indexes 2 and then 1 are removed.
                        while (group.Items.Count > 1)
                            group.Items.RemoveAt(group.Items.Count - 1);
                        foreach (int typeId in types)
                        {
                            DevExpress.Xpf.Docking.DocumentPanel panel1 = new DevExpress.Xpf.Docking.DocumentPanel();
                            panel1.AllowActivate = true;
                            panel1.AllowClose = false;
                            panel1.AllowFloat = false;
                            // A new PanelLocations is created per type only to build that type's
                            // grid container.
                            PanelLocations locationsPanel = new PanelLocations(layoutmgr.WorkSpace, layoutmgr);
                            ASMS2.UI.Controls.GridContainerControl control1 = locationsPanel.CreateDocPanel_LocationsInLocationType(typeId);
                            // A type whose container comes back null gets no tab.
                            if (control1 != null)
                            {
                                if (control1.Grid != null)
                                {
                                    // Subscribing here is what makes a row selection fill the
                                    // details panel.
                                    control1.Grid.SelectedItemChanged += new DevExpress.Xpf.Grid.SelectedItemChangedEventHandler(grid_SelectedItemChanged);
                                }
                                panel1.Content = control1;
                                panel1.Caption = control1.Caption;
                                this.PanelParentGridLocationType.Add(panel1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
            // Runs after the tabs exist, since it looks for the action button on the first tab.
            this.ValidateAmountOfLocations();
            this.ExitLoadingLocations();
        }

        /// <summary>
        /// Reloads the locations into the grid of each location type and adds grids for location types that are not shown yet.
        /// </summary>
        public void RefreshData(int selectedLocationId = 0)
        {
            try
            {
                layoutmgr.WorkSpace.Locations = ASMS2.ClientSVC.ClientServiceManager.GetData("View_Location", 0);
                // Collects the type ids of tabs already present so the second pass only creates
                // tabs for types not yet shown.
                List<int> expType = new List<int>();
                // The foreach casts every item to DocumentPanel; any other item type throws
                // InvalidCastException, which the catch below reports.
                foreach (DevExpress.Xpf.Docking.DocumentPanel item in this.PanelParentGridLocationType.Items)
                {
                    ASMS2.UI.Controls.GridContainerControl control = item.Content as ASMS2.UI.Controls.GridContainerControl;
                    if (control != null)
                    {
                        expType.Add(control.LocationTypeId);
                        if (control.Grid != null)
                        {
                            control.Grid.BindingList = layoutmgr.WorkSpace.Locations;
                            // The handler is detached while the filter is reapplied so the refresh
                            // does not rebuild the details panel. The new delegate compares equal
                            // to the one added earlier (same method and target), so -= removes it
                            // and the += below leaves exactly one subscription.
                            control.Grid.SelectedItemChanged -= new DevExpress.Xpf.Grid.SelectedItemChangedEventHandler(grid_SelectedItemChanged);

                            control.Grid.RefreshFilter();// restores filters

                            control.Grid.SelectedItemChanged += new DevExpress.Xpf.Grid.SelectedItemChangedEventHandler(grid_SelectedItemChanged);
                            control.Grid.SelectedItem = control.Grid.SelectedRowNewReference;
                            // Prevents duplicate toolbar buttons on each refresh. Both actions are
                            // added together, but only the localized save-all caption is checked
                            // to decide.
                            if (!control.Actions.Items.Any(x => x is BarButtonItem button && button.Content.ToString() == Sydevan.Asms2.Localization.Languages.GetLocalizedString("saveAll", "")))
                            {
                                AddSaveAllDirtyLocations(control);
                                AddDeleteChosenLocations(control);
                            }
                            if (selectedLocationId != 0)
                            {
                                // FindRowByValue turns the id into a row handle; focusing that
                                // handle makes the row CurrentItem, which then becomes the
                                // selection.
                                control.Grid.View.FocusedRowHandle = control.Grid.FindRowByValue("Id", selectedLocationId);
                                control.Grid.SelectedItem = control.Grid.CurrentItem;

                            }
                            else
                            {
                                control.Grid.View.FocusedRowHandle = 0;
                                control.Grid.SelectedItem = null;
                            }


                        }
                    }
                }
                // The second pass only happens after SelectLocationType has stored a type in the
                // workspace.
                if (this.layoutmgr.WorkSpace.LocationType != null)
                {
                    var node = WorkSpace.MetadataLocationTypes.Find(p => p.Data.Id == this.layoutmgr.WorkSpace.LocationType.Id);

                    var types = WorkSpace.MetadataLocationTypes.GetListNodeIdOfChildren(node);
                    foreach (int typeId in types)
                    {
                        DevExpress.Xpf.Docking.DocumentPanel panel1 = new DevExpress.Xpf.Docking.DocumentPanel();
                        panel1.AllowActivate = true;
                        panel1.AllowClose = false;
                        panel1.AllowFloat = false;
                        if (!expType.Contains(typeId))
                        {
                            PanelLocations locationsPanel = new PanelLocations(layoutmgr.WorkSpace, layoutmgr);
                            ASMS2.UI.Controls.GridContainerControl control1 = locationsPanel.CreateDocPanel_LocationsInLocationType(typeId);
                            if (control1 != null)
                            {
                                if (control1.Grid != null)
                                {
                                    control1.Grid.SelectedItemChanged += new DevExpress.Xpf.Grid.SelectedItemChangedEventHandler(grid_SelectedItemChanged);
                                }
                                panel1.Content = control1;
                                panel1.Caption = control1.Caption;
                                this.PanelParentGridLocationType.Add(panel1);
                                // New tabs get their actions here because the first pass only saw
                                // tabs that already existed.
                                AddSaveAllDirtyLocations(control1);
                                AddDeleteChosenLocations(control1);
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                ApplicationManager.ManageException(e);
            }
            // Outside the try so the license-based button visibility is updated even after a
            // reported exception.
            this.ValidateAmountOfLocations();
        }

        /// <summary>
        /// Adds the delete button; Tag carries the container so the click handler can reach its
        /// grid. A null parent adds nothing.
        /// </summary>
        private void AddDeleteChosenLocations(ASMS2.UI.Controls.GridContainerControl parent)
        {
            if (parent != null)
            {
                BarButtonItem deleteAll = parent.AddAction(Sydevan.Asms2.Localization.Languages.GetLocalizedString("deleteChosen", ""));
                deleteAll.Glyph = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("Delete", DevExpress.Utils.Design.ImageSize.Size32x32);
                deleteAll.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
                deleteAll.Tag = parent;
                deleteAll.ItemClick += DeleteAllSelectedLocations;
            }
        }

        /// <summary>
        /// Each selected row is deleted separately by LocationId. A failed delete shows an error
        /// with that location's name and moves on to the next row, so one failure does not stop the
        /// rest.
        /// </summary>
        private void DeleteAllSelectedLocations(object sender, ItemClickEventArgs e)
        {
            var gridControl = ((sender as BarButtonItem).Tag as ASMS2.UI.Controls.GridContainerControl).Grid;
            foreach (var item in gridControl.SelectedItems)
            {
                Location location = new Location((BindingRow)item);

                try
                {
                    ASMS2.ClientSVC.ClientServiceManager.DeleteRow("Location", location.LocationId);
                }
                catch
                {
                    ApplicationManager.MainWindow.ShowError(Sydevan.Asms2.Localization.Languages.GetLocalizedString("couldNotDeleteProductWithName", "") + " " + location.LocationName);
                }
            }
            // Clears the shared up-to-date flag and then reloads this view so deleted rows
            // disappear from the grids.
            LayoutLocations.LocationsUpToDate = false;
            this.RefreshData();
        }

        /// <summary>
        /// Only the first DocumentPanel tab is examined, and on it only the first action whose
        /// DataContext is exactly a PropertySet. The save-all button has the workspace as
        /// DataContext, so it is not matched. The action is hidden once the location count reaches
        /// the licensed number; with a limit of 50, 50 locations hide it and 49 show it.
        /// </summary>
        private void ValidateAmountOfLocations()
        {
            var docPanel = this.PanelParentGridLocationType.Items.Where(x => x.GetType() == typeof(DocumentPanel)).FirstOrDefault() as DocumentPanel;
            if (docPanel != null)
            {
                var control = (docPanel.Content) as ASMS2.UI.Controls.GridContainerControl;
                if (control != null)
                {
                    BarItem toEnable = control.Actions.Items.FirstOrDefault(x => ((BarItem)x).DataContext.GetType() == typeof(PropertySet)) as BarItem;
                    if (toEnable != null)
                    {
                        if (WorkSpace.Locations.Count >= ApplicationManager.NofModule("LOC_NOOFLOC"))
                        {
                            toEnable.IsVisible = false;
                            return;
                        }
                        toEnable.IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// These four helpers toggle busy indicators and do nothing when the indicator element is
        /// null.
        /// </summary>
        private void EnterLoadingLocations()
        {
            if (this.LoadingLocationsGrid != null)
            {
                this.LoadingLocationsGrid.IsBusy = true;
            }
        }
        private void ExitLoadingLocations()
        {
            if (this.LoadingLocationsGrid != null)
            {
                this.LoadingLocationsGrid.IsBusy = false;
            }
        }
        private void EnterLoadingDetails()
        {
            if (this.LoadingRightPanel != null)
            {
                this.LoadingRightPanel.IsBusy = true;
            }
        }
        private void ExitLoadingDetails()
        {
            if (this.LoadingRightPanel != null)
            {
                this.LoadingRightPanel.IsBusy = false;
            }
        }

        /// <summary>
        /// Each call replaces the storage view's content with a new diagram; construction errors
        /// are reported rather than thrown.
        /// </summary>
        public void CreateLocationTypesDiagram()
        {
            try
            {
                this.CustomViewStorageType.Content = new PanelLocationTypesDiagram(this.layoutmgr, false, false);
            }

            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }


        /// <summary>
        /// The parent must not be null, since it is used without a check. The workspace is set as
        /// DataContext, which keeps this button out of ValidateAmountOfLocations' PropertySet
        /// match.
        /// </summary>
        private void AddSaveAllDirtyLocations(ASMS2.UI.Controls.GridContainerControl parent)
        {
            BarButtonItem saveAll = parent.AddAction(Sydevan.Asms2.Localization.Languages.GetLocalizedString("saveAll", ""));
            saveAll.Glyph = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("Save", DevExpress.Utils.Design.ImageSize.Size32x32);
            saveAll.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
            saveAll.GlyphAlignment = System.Windows.Controls.Dock.Left;
            saveAll.DataContext = layoutmgr.WorkSpace;
            saveAll.ItemClick += new ItemClickEventHandler(SaveAllDirtyLocations);
        }

        /// <summary>
        /// Only rows with IsDirty set are sent. On success the row's edit is committed with
        /// EndEdit; on failure an error is shown, EndEdit is skipped, and the loop continues with
        /// the next row.
        /// </summary>
        private void SaveAllDirtyLocations(object sender, ItemClickEventArgs e)
        {
            try
            {
                foreach (BindingRow row in layoutmgr.WorkSpace.Locations)
                {
                    if (row.IsDirty)
                    {
                        string name = row.GetStringOrEmpty("Name");
                        if (ASMS2.ClientSVC.ClientServiceManager.UpdateLocation(row))
                        {
                            ApplicationManager.MainWindow.ShowSuccess(Sydevan.Asms2.Localization.Languages.GetLocalizedString("createSuccessLocation", "") + " : " + name);
                            row.EndEdit();
                        }
                        else
                        {
                            ApplicationManager.MainWindow.ShowError(Sydevan.Asms2.Localization.Languages.GetLocalizedString("errorUpdateLocationFail", ""));
                        }

                    }
                }
                // Set after the loop even if some updates failed.
                LayoutLocations.LocationsUpToDate = false;
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// F2 opens a modal editor for the focused location of the selected tab, loaded from the
        /// thread's entity context; confirming saves it and refreshes with that id so the same row
        /// is selected again.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {

                if (PanelParentGridLocationType.SelectedItem is DevExpress.Xpf.Docking.DocumentPanel && (PanelParentGridLocationType.SelectedItem as DevExpress.Xpf.Docking.DocumentPanel).Content is ASMS2.UI.Controls.GridContainerControl)
                {
                    ASMS2.UI.Controls.GridContainerControl control = (PanelParentGridLocationType.SelectedItem as DevExpress.Xpf.Docking.DocumentPanel).Content as ASMS2.UI.Controls.GridContainerControl;
                    if (control.Grid != null && control.Grid.SelectedItem != null)
                    {
                        // The cast yields null when the Id cell is not an int, and no dialog
                        // opens.
                        int? id = control.Grid.GetFocusedRowCellValue("Id") as int?;
                        if (id != null)
                        {
                            // First throws InvalidOperationException when no entity has this id;
                            // the exception is not caught in this method.
                            var edit = Sydevan.Asms2.Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Location>().First(x => x.Id == id);
                            edit.RulesEnabled = true;
                            Sydevan.UI.Modal.Dialog.ShowDialog("Edit location", edit, (x) =>
                            {
                                edit.Save();
                                this.RefreshData(edit.Id);

                                return "OK";
                            });
                        }
                    }
                }

            }
            // Called for every key, F2 included, so base key handling still runs.
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Rebuilds the details grid as two rows: a star row for the editor and an auto-sized row
        /// for a status bar that holds the Apply button. Existing children are removed first.
        /// </summary>
        public void AddDialogToRightSide(Sydevan.UI.ObjectEdit e)
        {
            DetailsGrid.RowDefinitions.Clear();
            DetailsGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
            DetailsGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
            DetailsGrid.Children.Clear();

            StatusBarControl sb = new StatusBarControl
            {
                Height = 50,
            };

            DetailsGrid.Children.Add(e);
            DetailsGrid.Children.Add(sb);
            Grid.SetRow(sb, 1);
            sb.BarItemHorizontalIndent = 10;

            BarButtonItem apply = new BarButtonItem();
            apply.Glyph = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("Apply", DevExpress.Utils.Design.ImageSize.Size32x32);
            apply.Content = Sydevan.Asms2.Localization.Languages.GetLocalizedString("applyButton", "");
            apply.Alignment = BarItemAlignment.Far;
            apply.BarItemDisplayMode = DevExpress.Xpf.Bars.BarItemDisplayMode.ContentAndGlyph;
            // Apply expects the editor's DataContext to be a Location: it saves it, empties the
            // details area and refreshes with its id so the saved row stays selected.
            apply.ItemClick += (s, f) =>
            {
                var item = e.DataContext as Sydevan.Asms2.Location;
                item.Save();
                DetailsGrid.Children.Clear();
                this.RefreshData(item.Id);
                ApplicationManager.MainWindow.ShowSuccess("OK");
            };
            sb.Items.Add(apply);
        }

        /// <summary>
        /// Returns early when the grid's DataContext is not a WorkSpace or when the selected row is
        /// missing or empty. The details panel is built only if the focused Id matches an entity in
        /// the thread's context.
        /// </summary>
        private void grid_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            var gridControl = sender as GridControl;
            WorkSpace workSpace = gridControl.DataContext as WorkSpace;
            if (workSpace == null) return;

            BindingRow row = e.Source.SelectedItem as BindingRow;
            if (row == null || row.Count == 0)
                return;

            Location location = new Location(row);
            // The monitoring scope, named after the location, is passed to the details control and
            // disposed when this handler ends.
            using (ASMS2.Common.MonitoringScope scope = new ASMS2.Common.MonitoringScope(location.LocationName))
            {

                int? id = gridControl.GetFocusedRowCellValue("Id") as int?;
                if (id != null)
                {
                    var edit = Sydevan.Asms2.Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Location>().FirstOrDefault(x => x.Id == id);
                    if (edit != null)
                    {

                        PanelDetails.Caption = Sydevan.Asms2.Localization.Languages.GetLocalizedString("editing", "") + " " + location.LocationName;
                        PanelDetails.Visibility = Visibility.Visible;
                        EnterLoadingDetails();
                        try
                        {

                            // The selected row and the metadata set here are what the details
                            // control created below reads from the workspace.
                            workSpace.SelectedData = row;

                            // Properties come from the location's own type merged with its base.
                            // The three bool flags are added only when the row actually has those
                            // columns.
                            workSpace.MetaDataDetail = ASMS2.BL.PropertySets.Get(location.LocationTypeId).MergedWithBase;

                            if (row.ContainsKey("IsLocked"))
                                workSpace.MetaDataDetail.AddProperty("IsLocked", "bool").DBColumnName = "IsLocked";
                            if (row.ContainsKey("IgnoreQuantity"))
                                workSpace.MetaDataDetail.AddProperty("IgnoreQuantity", "bool").DBColumnName = "IgnoreQuantity";
                            if (row.ContainsKey("IgnoreOnExport"))
                                workSpace.MetaDataDetail.AddProperty("IgnoreOnExport", "bool").DBColumnName = "IgnoreOnExport";

                            // ClearAndAdd replaces whatever the details grid showed before with
                            // the new control.
                            ASMS2.UI.Controls.RightPanelDetailsControl rpdControl = ASMS2.UI.Controls.RightPanelDetailsControl.CreateDetailsPanel(workSpace, this.layoutmgr, true, false, false, false, scope);

                            DetailsGrid.Visibility = Visibility.Visible;
                            DetailsGrid.ClearAndAdd(rpdControl);

                            ASMS2.UI.Controls.LocationTypeEditor locationChanger = new ASMS2.UI.Controls.LocationTypeEditor(workSpace);
                            // The editor lists every cached property set of Location type and
                            // preselects the row's current type.
                            List<PropertySetTable> types = Sydevan.Data.Cache.CacheFactory.Get<PropertySetTable>().Where(x => x.Type == Sydevan.Asms2.PropertySetType.Location).ToList();
                            locationChanger.SetLocationTypes(types);
                            locationChanger.SetCurrentLocationType(location.LocationTypeId);
                            // A new editor, with its own subscription, is created on each
                            // selection change.
                            locationChanger.ApplyChange += LocationTypeEditor_ApplyChange;

                            rpdControl.SetHeaderActions(Sydevan.Asms2.Localization.Languages.GetLocalizedString("changeLocationType", ""), locationChanger);
                        }
                        catch (Exception ex)
                        {
                            ApplicationManager.ManageException(ex);
                        }
                        // Outside the try so the details busy indicator is cleared even after a
                        // reported exception.
                        this.ExitLoadingDetails();
                    }
                }
            }

        }
        internal bool IsDirty()
        {
            if (this.WorkSpace == null) return false; // No data => not dirty
            BindingRow row = WorkSpace.SelectedData;

            return false;
        }
        //Make the user choose wether to continue or not when closing tab.
        internal bool CanContinueIfDirty()
        {
            // Asks only when IsDirty reports true; answering No returns false, any other answer
            // continues.
            if (IsDirty()) if (DXMessageBox.Show(Sydevan.Asms2.Localization.Languages.GetLocalizedString("continueWithoutSave", ""), Sydevan.Asms2.Localization.Languages.GetLocalizedString("attention", ""), MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return false;
            return true;
        }
        /// <summary>
        /// Runs only if CanContinueIfDirty allows it. The old type name is read before TypeId is
        /// overwritten so the message can show both names.
        /// </summary>
        private void LocationTypeEditor_ApplyChange(object sender, RoutedPropertyChangedEventArgs<PropertySetTable> e)
        {
            if (!this.CanContinueIfDirty()) return;
            try
            {
                Controls.LocationTypeEditor locationChanger = sender as Controls.LocationTypeEditor;
                int targetTypeId = e.NewValue.Id;
                BindingRow location = locationChanger.WorkSpace.SelectedData;
                string currentTypeName = location.GetString("TypeName");
                string newTypeName = e.NewValue.Name;
                // CancelEdit discards any pending edits on the row, so the system update sends
                // only the new TypeId. If SystemUpdateLocation throws, EndEdit is skipped and the
                // exception is reported.
                location.CancelEdit();
                location.BeginEdit();
                location["TypeId"] = targetTypeId;
                ASMS2.ClientSVC.ClientServiceManager.SystemUpdateLocation(location);
                location.EndEdit();
                string locationName = location.GetStringOrEmpty("LocationName");

                // For a location named A1 moved from Shelf to Rack, the message reads the
                // localized locationTypeChanged text, then "A1 :", then the localized from,
                // "Shelf", the localized to, and "Rack".
                string message = Sydevan.Asms2.Localization.Languages.GetLocalizedString("locationTypeChanged", "") + " " + locationName + " : " + Sydevan.Asms2.Localization.Languages.GetLocalizedString("from", "") + " " + currentTypeName + " " + Sydevan.Asms2.Localization.Languages.GetLocalizedString("to", "") + " " + newTypeName;
                ApplicationManager.MainWindow.ShowSuccess(message);
                LayoutLocations.LocationsUpToDate = false;
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }
    }
}
