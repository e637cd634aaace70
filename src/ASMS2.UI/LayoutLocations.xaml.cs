/*
 * Drives a two-sided stock transfer screen. The left side picks a source: a product, a location's
 * items, the container list, or nothing. The right side picks a target: a location's items or the
 * container list. Arrow buttons between them add, move, remove or re-parent. TypeFrom and TypeTo
 * hold the chosen modes; ResetUI collapses every panel, RebuildUI shows what the pair needs and
 * ResetArrows picks the arrows and warnings. Grid and selector handlers record choices in the
 * Selected* properties and in WorkSpace.ProductItemFrom/ProductItemTo, which the Try* methods read
 * before writing and reloading the affected grids and diagrams.
 */
using ASMS2.BO;
using ASMS2.BL;
using ASMS2.ClientSVC;
using ASMS2.Common;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ASMS2.UI.Controls;
using ASMS2.UI.Panels;
using DevExpress.Utils;
using Newtonsoft.Json;
using Sydevan.Data;
using Sydevan.Asms2.Reports;
using Sydevan.Asms2.Inventory;
using Sydevan.Data.Cache;
using Sydevan.Data.Business;
using Sydevan.UI;
using Sydevan.UI.Modal;
using Sydevan.Asms2.ItemLocation;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using ASMS2.Controller.Locations;
using ASMS2.UI.Reports;
using Location = Sydevan.Asms2.Location;
using ItemLocation = ASMS2.BO.ItemLocation;

namespace ASMS2.UI
{
    public partial class LayoutLocations : UserControl
    {
        /// <summary>
        /// Shared by every instance. The constructor sets both to true, and LayoutLocations_Loaded1
        /// rebuilds what they cover whenever it finds one false, then sets it back to true.
        /// </summary>
        public static bool LocationsUpToDate = false;
        /// <summary>
        /// When this is false at load time, only the diagram panels are discarded so they are
        /// rebuilt on next access; locations are not reloaded for this flag.
        /// </summary>
        public static bool ProductGroupsUpToDate = false;

        /// <summary>
        /// Screen options persisted as one JSON ConfigurationSetting row under Key. Instance and
        /// Save are the entry points; the class is abstract, so objects come from Context.Create or
        /// from deserializing into the proxy type that Context.GetRules reports.
        /// </summary>
        public abstract class LayoutLocationsSettings : BusinessEntity
        {
            /// <summary>
            /// Setting name used both to find the stored row in the cache and to name a new row on
            /// first save.
            /// </summary>
            public static string Key
            {
                get
                {
                    return "LayoutLocationsSettings";
                }
            }

            /// <summary>
            /// Writes this object's public state as JSON. If a cached row with Key exists, it is
            /// reloaded by Id in a fresh context and marked Modified so SaveChanges updates it;
            /// otherwise a new row is added with name Key, format JSON and type UI. The cache entry
            /// is invalidated afterwards so the next Instance read sees the new JSON. Returns 1
            /// when it completes; failures propagate as exceptions.
            /// </summary>
            public override int Save()
            {
                // The cache only tells whether the row exists and gives its Id; the entity that
                // gets saved comes from the new context.
                var settingInDatabase = CacheFactory.Get<Sydevan.Asms2.Settings.ConfigurationSetting>().Where(x => x.SettingName == Key).FirstOrDefault();
                using (var context = Asms2DbContext.CreateContext())
                {
                    if (settingInDatabase != null)
                    {
                        // Re-reading in the new context gives an entity this context tracks, which
                        // the Modified state and SaveChanges need.
                        settingInDatabase = context.Set<Sydevan.Asms2.Settings.ConfigurationSetting>().FirstOrDefault(x => x.Id == settingInDatabase.Id);
                        context.Entry(settingInDatabase).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        settingInDatabase = context.AddNew<Sydevan.Asms2.Settings.ConfigurationSetting>();

                        settingInDatabase.SettingName = Key;
                        settingInDatabase.SettingFormat = "JSON";
                        settingInDatabase.SettingType = "UI";
                    }

                    // Serialized after the branch so the same path serves both the update and the
                    // insert.
                    settingInDatabase.Settings = JsonConvert.SerializeObject(this);
                    context.SaveChanges();
                    // Without this invalidation Instance would keep returning the JSON cached
                    // before the save.
                    CacheFactory.Invalidate<Sydevan.Asms2.Settings.ConfigurationSetting>(settingInDatabase);

                    return 1;
                }
            }


            /// <summary>
            /// Builds a new object on every read: deserialized from the cached JSON when it is
            /// present and not blank, otherwise created with constructor defaults. Callers
            /// therefore hold independent copies, and a change to one is only seen by later reads
            /// after Save.
            /// </summary>
            public static LayoutLocationsSettings Instance
            {
                get
                {
                    string settingsInDatabase = CacheFactory.Get<Sydevan.Asms2.Settings.ConfigurationSetting>().Where(x => x.SettingName == Key).Select(x => x.Settings).FirstOrDefault();

                    if (!string.IsNullOrWhiteSpace(settingsInDatabase))
                    {
                        // Deserializes into the proxy type from the business rules rather than
                        // into the abstract class, which cannot be instantiated.
                        return (LayoutLocationsSettings)JsonConvert.DeserializeObject(settingsInDatabase, Context.GetRules<LayoutLocationsSettings>().ProxyType);
                    }
                    else
                    {
                        return Context.Create<LayoutLocationsSettings>();
                    }
                }
            }

            /// <summary>
            /// Controls the left Locations mode button and its shortcut; read by ResetControl.
            /// </summary>
            [Display(Name = "Left/Show Locations")]
            public bool ShowLocationsLeft
            {
                get;
                set;
            }

            /// <summary>
            /// Controls the left Products mode button and its shortcut.
            /// </summary>
            [Display(Name = "Left/Show Products")]
            public bool ShowProductsLeft
            {
                get;
                set;
            }

            /// <summary>
            /// Controls the left Containers mode button and its shortcut.
            /// </summary>
            [Display(Name = "Left/Show Containers")]
            public bool ShowContainersLeft
            {
                get;
                set;
            }

            /// <summary>
            /// Controls the right Locations mode button.
            /// </summary>
            [Display(Name = "Right/Show Locations")]
            public bool ShowLocationsRight
            {
                get;
                set;
            }

            /// <summary>
            /// Controls the right Containers mode button.
            /// </summary>
            [Display(Name = "Right/Show Containers")]
            public bool ShowContainersRight
            {
                get;
                set;
            }

            /// <summary>
            /// Left mode applied by ResetControl on first load and after Configure; None hides the
            /// left side. As the first member, None is also the value of a fresh settings object.
            /// </summary>
            public enum LeftPanelDefaults
            {
                None,
                Product,
                Location,
                Container
            }

            /// <summary>
            /// Right mode applied by ResetControl; Location is the first member and so the default.
            /// </summary>
            public enum RightPanelDefaults
            {
                Location,
                Container
            }

            [Display(Name = "Default/Left Panel")]
            public LeftPanelDefaults LeftPanelDefault
            {
                get;
                set;
            }

            [Display(Name = "Default/Right Panel")]
            public RightPanelDefaults RightPanelDefault
            {
                get;
                set;
            }

            /// <summary>
            /// This and the other Diagram flags only affect the diagram strip: RefreshLeftDiagram
            /// and RefreshRightDiagram collapse LeftDiagram or RightDiagram when the flag for the
            /// current mode is false.
            /// </summary>
            [Display(Name = "Diagrams/Products")]
            public bool ShowProductsDiagram
            {
                get;
                set;
            }

            [Display(Name = "Diagrams/Left Locations")]
            public bool ShowLeftLocationsDiagram
            {
                get;
                set;
            }

            [Display(Name = "Diagrams/Left Containers")]
            public bool ShowLeftContainersDiagram
            {
                get;
                set;
            }

            [Display(Name = "Diagrams/Right Locations")]
            public bool ShowRightLocationsDiagram
            {
                get;
                set;
            }

            [Display(Name = "Diagrams/Right Containers")]
            public bool ShowRightContainersDiagram
            {
                get;
                set;
            }

            /// <summary>
            /// Every visibility flag starts true, so a user with no stored setting sees all mode
            /// buttons and all diagrams; the two enum properties keep their first members, None and
            /// Location.
            /// </summary>
            public LayoutLocationsSettings()
            {
                ShowLocationsLeft = true;

                ShowProductsLeft = true;
                ShowContainersLeft = true;

                ShowLocationsRight = true;
                ShowContainersRight = true;

                ShowLeftContainersDiagram = true;
                ShowLeftLocationsDiagram = true;
                ShowProductsDiagram = true;
                ShowRightContainersDiagram = true;
                ShowRightLocationsDiagram = true;
            }
        }

        /// <summary>
        /// Mode of one side. The left side uses all four values; the right side is only set to
        /// Location or Container by its buttons. Product is the zero value, so both fields read
        /// Product until ResetControl applies the configured defaults.
        /// </summary>
        private enum EditType
        {
            Product,
            Location,
            Container,
            Nothing
        }

        /// <summary>
        /// Source mode chosen by the left buttons; most branching in the arrow handlers is on the
        /// pair TypeFrom and TypeTo.
        /// </summary>
        private EditType TypeFrom;
        /// <summary>
        /// Target mode chosen by the right buttons.
        /// </summary>
        private EditType TypeTo;

        /// <summary>
        /// Shared coordinator; the constructor registers this control on it and WorkSpace is read
        /// through it, so it must be set before any handler runs.
        /// </summary>
        public LayoutGroupLocationManager LayoutManager;
        Panels.WarehouseDiagram panLocationDiagramRightSide;

        /// <summary>
        /// Workspace shared with the child panels; its ProductItemFrom, ProductItemTo, ItemLocation
        /// and Product carry the current item choices between the handlers and the Try* methods.
        /// </summary>
        internal WorkSpace WorkSpace
        {
            get
            {
                return LayoutManager.WorkSpace;
            }
        }

        /// <summary>
        /// Created on first read and added to the right custom grid. Its initial visibility comes
        /// from the modes at that moment, Visible when the target is Location and the source is not
        /// Container; ResetUI and RebuildUI later override it. A click in it forwards the cached
        /// location to SelectedLocationInDiagramChanged as the target side.
        /// </summary>
        public Panels.WarehouseDiagram PanLocationDiagramRightSide
        {
            get
            {
                if (panLocationDiagramRightSide == null)
                {
                    panLocationDiagramRightSide = new Panels.WarehouseDiagram();
                    panLocationDiagramRightSide.IsToLocation = true;
                    panLocationDiagramRightSide.Visibility = (TypeFrom == EditType.Location || TypeFrom == EditType.Product || TypeFrom == EditType.Nothing) && TypeTo == EditType.Location ? Visibility.Visible : Visibility.Hidden;
                    panLocationDiagramRightSide.SelectedLocationChanged += (o, e) =>
                    {
                        // Looks up the clicked id in the Location cache; a null result is ignored
                        // by SelectedLocationInDiagramChanged.
                        SelectedLocationInDiagramChanged(true, CacheFactory.Get<Sydevan.Asms2.Location>(e, false));
                    };

                    Grid.SetRow(panLocationDiagramRightSide, 0);
                    Grid.SetColumn(panLocationDiagramRightSide, 0);
                    CustomViewGridRight.Children.Add(panLocationDiagramRightSide);
                }
                return panLocationDiagramRightSide;
            }
        }

        PanelLocationTypesDiagram panLocationsRight;
        /// <summary>
        /// Location-types diagram for the right side, built on first read with the same lazy
        /// pattern and initially visible only when the target mode is Container.
        /// </summary>
        public PanelLocationTypesDiagram PanLocationsRight
        {
            get
            {
                if (panLocationsRight == null)
                {
                    panLocationsRight = new PanelLocationTypesDiagram(LayoutManager, true, false);
                    panLocationsRight.Visibility = TypeTo == EditType.Container ? Visibility.Visible : Visibility.Hidden;

                    Grid.SetRow(panLocationsRight, 0);
                    Grid.SetColumn(panLocationsRight, 0);
                    CustomViewGridRight.Children.Add(panLocationsRight);
                }
                return panLocationsRight;
            }
        }

        Panels.WarehouseDiagram panLocationDiagramLeftSide;
        /// <summary>
        /// Left-side location diagram, created on first read; its clicks update the source selector
        /// or, in container-source mode, the container-location selector.
        /// </summary>
        public Panels.WarehouseDiagram PanLocationDiagramLeftSide
        {
            get
            {
                if (panLocationDiagramLeftSide == null)
                {
                    panLocationDiagramLeftSide = new Panels.WarehouseDiagram();
                    panLocationDiagramLeftSide.IsToLocation = false;
                    panLocationDiagramLeftSide.Visibility = TypeFrom == EditType.Location ? Visibility.Visible : Visibility.Hidden;
                    panLocationDiagramLeftSide.SelectedLocationChanged += (o, e) =>
                    {
                        SelectedLocationInDiagramChanged(false, CacheFactory.Get<Sydevan.Asms2.Location>(e, false));
                    };

                    Grid.SetRow(panLocationDiagramLeftSide, 0);
                    Grid.SetColumn(panLocationDiagramLeftSide, 0);
                    CustomViewGridLeft.Children.Add(panLocationDiagramLeftSide);
                }
                return panLocationDiagramLeftSide;
            }
        }

        PanelLocationTypesDiagram panLocationTypesDiagram;
        /// <summary>
        /// Location-types diagram for the left side, used when the source mode is Container.
        /// </summary>
        public PanelLocationTypesDiagram PanLocationTypesDiagram
        {
            get
            {
                if (panLocationTypesDiagram == null)
                {
                    panLocationTypesDiagram = new PanelLocationTypesDiagram(LayoutManager, true, true);
                    panLocationTypesDiagram.Visibility = TypeFrom == EditType.Container ? Visibility.Visible : Visibility.Hidden;

                    Grid.SetRow(panLocationTypesDiagram, 0);
                    Grid.SetColumn(panLocationTypesDiagram, 0);
                    CustomViewGridLeft.Children.Add(panLocationTypesDiagram);
                }
                return panLocationTypesDiagram;
            }
        }

        PanelProductGroupsDiagram panProductsDiagram;
        /// <summary>
        /// Product-groups diagram for the left side, used when the source mode is Product.
        /// </summary>
        public PanelProductGroupsDiagram PanProductsDiagram
        {
            get
            {
                if (panProductsDiagram == null)
                {
                    panProductsDiagram = new PanelProductGroupsDiagram(LayoutManager);
                    panProductsDiagram.Visibility = TypeFrom == EditType.Product ? Visibility.Visible : Visibility.Hidden;

                    Grid.SetRow(panProductsDiagram, 0);
                    Grid.SetColumn(panProductsDiagram, 0);
                    CustomViewGridLeft.Children.Add(panProductsDiagram);
                }
                return panProductsDiagram;
            }
        }

        /// <summary>
        /// Removes every diagram from both custom grids and clears the backing fields, so the next
        /// read of each property builds a fresh panel. Clearing the fields matters: a kept
        /// reference would point at a panel no longer in the visual tree.
        /// </summary>
        private void ResetDiagrams()
        {
            CustomViewGridLeft.Children.Clear();
            CustomViewGridRight.Children.Clear();

            panLocationDiagramLeftSide = null;
            panLocationDiagramRightSide = null;
            panLocationsRight = null;
            panLocationTypesDiagram = null;
            panProductsDiagram = null;
        }

        /// <summary>
        /// Location picked in LocationFromSelector, or null. It is the destination when items or
        /// containers go right to left while the source is a location.
        /// </summary>
        public Location SelectedLocationFrom { get; set; }
        /// <summary>
        /// Location picked in LocationToSelector; LoadItemsForSelectedLocation clears it when that
        /// location cannot hold items.
        /// </summary>
        public Location SelectedLocationTo { get; set; }
        /// <summary>
        /// Location picked in LocationToSelectorLocCont, the target when a container or item goes
        /// from the left container list into a location.
        /// </summary>
        public Location SelectedLocationToContainer { get; set; }

        /// <summary>
        /// Container chosen on the right, set from the right container grid, the container grids'
        /// data context or RebuildUI. When null, the arrow handlers fall back to item moves or show
        /// a warning.
        /// </summary>
        public Sydevan.Asms2.Location SelectedToContainer { get; set; }
        /// <summary>
        /// Container chosen in the left container grid; null when a product row or nothing is
        /// current.
        /// </summary>
        public Sydevan.Asms2.Location SelectedFromContainer { get; set; }
        /// <summary>
        /// Uncached location list reloaded by LoadContainersForSelectedLocation and scanned by
        /// GetChildrenProductContainers.
        /// </summary>
        public Locations Locations { get; set; }

        /// <summary>
        /// Snapshot of the Location cache. Membership checks and Id lookups run against it, so it
        /// is refreshed after container moves, in CreateContainerGrid and when LocationsUpToDate is
        /// false.
        /// </summary>
        public List<Location> CachedLocations { get; private set; }

        /// <summary>
        /// Localizes captions, loads the cached locations into the three selectors, wires every
        /// button, grid and selector, and applies the license. Mode setup is left to the first
        /// Loaded event, where ResetControl applies the stored defaults. Any exception goes to
        /// ApplicationManager.ManageException, so a partly built control can still appear.
        /// </summary>
        public LayoutLocations(LayoutGroupLocationManager LayoutManager)
        {
            try
            {
                InitializeComponent();

                this.LayoutManager = LayoutManager;
                // Back-reference that lets the layout manager reach this control.
                this.LayoutManager.LayoutLocations = this;

                Panel.Caption = Languages.GetLocalizedString("locations");
                PanelLeft.Caption = Languages.GetLocalizedString("from");
                PanelRight.Caption = Languages.GetLocalizedString("to");
                PanelMove.Caption = Languages.GetLocalizedString("move");
                PanelMoveOrOut.Caption = Languages.GetLocalizedString("out");

                TextWarningLeftSide.Text = Languages.GetLocalizedString("warningCantContainProducts");
                TextWarningRightSide.Text = Languages.GetLocalizedString("warningCantContainProducts");

                TextWarningRightSide.Visibility = Visibility.Collapsed;
                TextWarningLeftSide.Visibility = Visibility.Collapsed;

                // Taken before the selectors are filled because all three lists are filtered from
                // it.
                CachedLocations = CacheFactory.GetCache(typeof(Location).Name).CurrentItems.Cast<Location>().ToList();

                // Item selectors list locations whose P14.P9_CanContainProducts is true or whose
                // TypeId is 4; both sides use the same filter.
                LocationToSelector.Locations = CachedLocations.Where(t => t.GetValue<bool>("P14.P9_CanContainProducts") || t.TypeId == 4).ToList();
                LocationFromSelector.Locations = CachedLocations.Where(t => t.GetValue<bool>("P14.P9_CanContainProducts") || t.TypeId == 4).ToList();
                // && binds tighter than ||, so a location qualifies when it can contain containers
                // and has TypeId 5, or is flagged P14.P8_IsContainer, or has TypeId 4. Example:
                // TypeId 5 with P14.P10_CanContainContainers false and not flagged as container is
                // excluded.
                LocationToSelectorLocCont.Locations = CachedLocations.Where(t => t.GetValue<bool>("P14.P10_CanContainContainers") == true && t.TypeId == 5 || t.GetValue<bool>("P14.P8_IsContainer") || t.TypeId == 4).ToList();

                ButtonContainersLeft.Click += ButtonContainersLeft_Click;
                ButtonContainersRight.Click += ButtonContainersRight_Click;

                ButtonLocationsLeft.Click += ButtonLocationsLeft_Click;
                ButtonLocationsRight.Click += ButtonLocationsRight_Click;

                ButtonProductsLeft.Click += ButtonProductsLeft_Click;

                BtnProduct.Click += BtnProduct_Click;
                BtnLoc.Click += BtnLoc_Click;
                BtnContainer.Click += BtnContainer_Click;

                ButtonHideLeft.Click += ButtonHideLeft_Click;

                // Starts with empty diagram grids; panels are created later on demand.
                ResetDiagrams();

                LocationToSelector.SelectionChanged += LocationToSelector_SelectionChanged;
                LocationFromSelector.SelectionChanged += LocationFromSelector_SelectionChanged;

                LocationToSelectorLocCont.SelectionChanged += LocationToSelectorLocCont_SelectionChanged;

                ContainersGrid.CurrentItemChanged += ContainersGrid_CurrentItemChanged;
                ContainersRightGrid.CurrentItemChanged += ContainersRightGrid_CurrentItemChanged;

                BtnRight.Click += BtnRight_Click;
                BtnRightStar.Click += BtnRightStar_Click;

                BtnRemove.Click += BtnRemove_Click;
                BtnRemoveStar.Click += BtnRemoveStar_Click;

                BtnOut.Click += BtnOut_Click;
                BtnOutStar.Click += BtnOutStar_Click;

                // Two Loaded handlers: the first removes itself after one call, so ResetControl
                // runs once, while the second stays attached and runs on every load.
                Loaded += LayoutLocations_Loaded;

                Loaded += LayoutLocations_Loaded1;

                // License events can change which container controls are allowed;
                // Dispatcher.Invoke runs ApplyLicense on the control's thread, as WPF requires for
                // changing element properties.
                Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterFound += (x, y) =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ApplyLicense();
                    }));
                };

                Sydevan.SydevanLibrary.SydevanInfo.ProductLicenseActivation.Default.CodeMeterLost += (x, y) =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ApplyLicense();
                    }));
                };

                // Applied once now so the initial state matches the current license.
                ApplyLicense();

                // Marks both shared flags current because the constructor has just loaded fresh
                // data.
                LocationsUpToDate = true;
                ProductGroupsUpToDate = true;

                Sydevan.UI.UIConfigurationOptions.InitializeLayoutManager(DockManagerLocations);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Bulk removal of the right-side item: opens the RemoveItems dialog in every mode pair
        /// except a location target with a container source, then refreshes the right diagram. In
        /// that excluded pair BtnOut detaches containers instead.
        /// </summary>
        private void BtnOutStar_Click(object sender, RoutedEventArgs e)
        {
            if (TypeTo != EditType.Location || TypeFrom != EditType.Container)
            {
                TryRemoveItemsFromLocation();
                PanLocationDiagramRightSide.Refresh();
            }
        }

        /// <summary>
        /// Single-step out button. Item sources remove one unit of the right-side item. A container
        /// source with a location target detaches the chosen right container; with a container
        /// target it detaches the chosen container, or removes one unit of the selected product row
        /// when no container is chosen. Both diagrams are refreshed afterwards.
        /// </summary>
        private void BtnOut_Click(object sender, RoutedEventArgs e)
        {
            if (TypeFrom == EditType.Product || TypeFrom == EditType.Nothing || TypeFrom == EditType.Location)
                TryRemoveOneItemFromLocation();

            if (TypeTo == EditType.Location && TypeFrom == EditType.Container)
                TryMoveContainerToUnassigned();

            if (TypeTo == EditType.Container && TypeFrom == EditType.Container)
            {
                if (SelectedToContainer != null)
                    TryMoveContainerToUnassigned();
                else
                    TryRemoveOneItemFromLocation();
            }

            PanLocationDiagramLeftSide.Refresh();
            PanLocationDiagramRightSide.Refresh();
        }

        /// <summary>
        /// Rows in the right container grid come from CreateContainerGrid: rows with Id are
        /// containers, rows without Id are product entries carrying LocationId and ProductId. The
        /// first kind sets SelectedToContainer, the second builds ProductItemTo; both are cleared
        /// first so at most one of them is set after a change.
        /// </summary>
        private void ContainersRightGrid_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            SelectedToContainer = null;
            WorkSpace.ProductItemTo = null;
            var grid = sender as GridControl;
            ContainerItem selecteditem = grid.CurrentItem as ContainerItem;
            if (selecteditem != null)
            {
                if (selecteditem.Id.HasValue)
                {
                    SelectedToContainer = CachedLocations.Where(x => x.Id == selecteditem.Id).FirstOrDefault();
                }
                else
                {
                    // Takes the service's product-location rows for the row's location and picks
                    // the first whose ProductId equals the grid row's ProductId.
                    WorkSpace.ProductItemTo = new ItemLocation(ClientServiceManager.GetProductLocations(selecteditem.LocationId.Value).FirstOrDefault(x => (int)x["ProductId"] == selecteditem.ProductId));
                }
            }
        }

        /// <summary>
        /// Left-side counterpart of ContainersRightGrid_CurrentItemChanged, filling
        /// SelectedFromContainer or ProductItemFrom.
        /// </summary>
        private void ContainersGrid_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            SelectedFromContainer = null;
            WorkSpace.ProductItemFrom = null;
            var grid = sender as GridControl;
            ContainerItem selecteditem = grid.CurrentItem as ContainerItem;
            if (selecteditem != null)
            {
                if (selecteditem.Id.HasValue)
                {
                    SelectedFromContainer = CachedLocations.Where(x => x.Id == selecteditem.Id).FirstOrDefault();
                }
                else
                {
                    WorkSpace.ProductItemFrom = new ItemLocation(ClientServiceManager.GetProductLocations(selecteditem.LocationId.Value).FirstOrDefault(x => (int)x["ProductId"] == selecteditem.ProductId));
                }
            }
        }

        /// <summary>
        /// Collapses warnings, every diagram panel, every content grid and the move panel, then
        /// lets RebuildUI show what the current mode pair needs and ResetArrows set the arrows.
        /// Reading the five diagram properties here creates any that do not exist yet, so after a
        /// mode change all five sit in the grids.
        /// </summary>
        private void ResetUI()
        {
            TextWarningLeftSide.Visibility = Visibility.Collapsed;
            TextWarningRightSide.Visibility = Visibility.Collapsed;

            PanLocationDiagramLeftSide.Visibility = Visibility.Collapsed;
            PanLocationDiagramRightSide.Visibility = Visibility.Collapsed;
            PanLocationsRight.Visibility = Visibility.Collapsed;
            PanProductsDiagram.Visibility = Visibility.Collapsed;
            PanLocationTypesDiagram.Visibility = Visibility.Collapsed;

            GridLocationsHoldingContainersRight.Visibility = Visibility.Collapsed;
            GridProductsLeft.Visibility = Visibility.Collapsed;
            GridLocationsLeft.Visibility = Visibility.Collapsed;
            GridLocationsRight.Visibility = Visibility.Collapsed;
            GridContainers.Visibility = Visibility.Collapsed;
            GridContainersLeft.Visibility = Visibility.Collapsed;

            PanelMove.Visibility = Visibility.Collapsed;

            RebuildUI();
            ResetArrows();
        }

        /// <summary>
        /// Starts with every arrow visible and shows the move panel once a source is chosen. A
        /// product source has nothing to send back, so the left-pointing buttons are hidden. A
        /// right location with TypeId 4, when the source is not a container, shows the right
        /// warning and hides the right arrows; a left location with TypeId 4 hides the left arrows
        /// the same way. Example: source location of type 4 and target location of type 3 leave
        /// only the right arrows.
        /// </summary>
        private void ResetArrows()
        {
            if (TypeFrom != EditType.Nothing)
                PanelMove.Visibility = Visibility.Visible;

            BtnRemove.Visibility = Visibility.Visible;
            BtnRemoveStar.Visibility = Visibility.Visible;

            BtnRight.Visibility = Visibility.Visible;
            BtnRightStar.Visibility = Visibility.Visible;

            if (TypeFrom == EditType.Product)
            {
                BtnRemove.Visibility = Visibility.Collapsed;
                BtnRemoveStar.Visibility = Visibility.Collapsed;
            }

            if (TypeTo == EditType.Location && LocationToSelector.SelectedLocation != null)
            {
                var location = LocationToSelector.SelectedLocation;

                if (TypeFrom != EditType.Container && location.GetValue<int>("TypeId") == 4)
                {
                    TextWarningRightSide.Visibility = Visibility.Visible;
                    BtnRight.Visibility = Visibility.Collapsed;
                    BtnRightStar.Visibility = Visibility.Collapsed;
                }
            }

            if (TypeFrom == EditType.Location && LocationFromSelector.SelectedLocation != null && LocationFromSelector.SelectedLocation.GetValue<int>("TypeId") == 4)
            {

                TextWarningLeftSide.Visibility = Visibility.Visible;
                BtnRemove.Visibility = Visibility.Collapsed;
                BtnRemoveStar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the panels for the current modes after ResetUI collapsed them and re-reads
        /// selections from grids that survive the mode change. With no source the left panel gets a
        /// fixed 60-pixel width showing only the mode buttons; any source widens it to 0.55 star.
        /// </summary>
        private void RebuildUI()
        {
            if (TypeFrom == EditType.Nothing)
            {
                LeftSideActions.Visibility = Visibility.Visible;
                leftSettings.Visibility = Visibility.Collapsed;
                PanelLeft.ItemWidth = new GridLength(60);
            }
            else
            {
                LeftSideActions.Visibility = Visibility.Collapsed;
                leftSettings.Visibility = Visibility.Visible;
                PanelLeft.ItemWidth = new GridLength(.55, GridUnitType.Star);
            }

            if (TypeFrom == EditType.Product)
            {
                PanProductsDiagram.Visibility = Visibility.Visible;
                GridProductsLeft.Visibility = Visibility.Visible;
            }

            if (TypeTo == EditType.Container)
            {
                GridContainers.Visibility = Visibility.Visible;
                PanLocationsRight.Visibility = Visibility.Visible;
            }

            if (TypeTo == EditType.Location)
            {
                if (TypeFrom == EditType.Nothing || TypeFrom == EditType.Product || TypeFrom == EditType.Location)
                {
                    GridLocationsRight.Visibility = Visibility.Visible;
                    PanLocationDiagramRightSide.Visibility = Visibility.Visible;

                    // ProductItemTo is cleared, then taken again from the selected row of the
                    // first right dock item when that is a GridContainerControl with a grid, so
                    // the arrows act on what the visible grid shows.
                    WorkSpace.ProductItemTo = null;

                    if (DockGroupRight.Items.Count != 0)
                    {
                        if (DockGroupRight.Items[0] is Controls.GridContainerControl grids)
                        {
                            if (grids.Grid != null)
                                WorkSpace.ProductItemTo = new ItemLocation((BindingRow)grids.Grid.SelectedItem);

                        }
                    }
                }
            }

            // Container source with location target uses the container-location grids; containers
            // are reloaded for the selected location and SelectedToContainer is re-read from the
            // first dock item, cast with as so a row that is not a Location gives null.
            if (TypeTo == EditType.Location && TypeFrom == EditType.Container)
            {
                GridLocationsHoldingContainersRight.Visibility = Visibility.Visible;
                PanLocationDiagramRightSide.Visibility = Visibility.Visible;

                if (LocationToSelectorLocCont.SelectedLocation != null)
                {
                    LoadContainersForSelectedLocation(LocationToSelectorLocCont.SelectedLocation);
                }

                SelectedToContainer = null;

                if (DockGroupRightLocCont.Items.Count != 0)
                {
                    if (DockGroupRightLocCont.Items[0] is Controls.GridContainerControl grids)
                    {
                        if (grids.Grid != null)
                            SelectedToContainer = grids.Grid.SelectedItem as Location;
                    }
                }
            }

            // Container source shows the left container grid and the left location-types diagram.
            if (TypeFrom == EditType.Container)
            {
                GridContainersLeft.Visibility = Visibility.Visible;
                PanLocationTypesDiagram.Visibility = Visibility.Visible;
            }

            // Location source: ProductItemFrom is rebuilt from the first left grid's selection, as
            // on the right side.
            if (TypeFrom == EditType.Location)
            {
                GridLocationsLeft.Visibility = Visibility.Visible;
                PanLocationDiagramLeftSide.Visibility = Visibility.Visible;

                WorkSpace.ProductItemFrom = null;

                if (DockGroupLeftLocs.Items.Count != 0)
                {
                    if (DockGroupLeftLocs.Items[0] is Controls.GridContainerControl grids)
                    {
                        if (grids.Grid != null)
                            WorkSpace.ProductItemFrom = new ItemLocation((BindingRow)grids.Grid.SelectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the left side: the source becomes Nothing, the panel shrinks to its mode buttons
        /// and the left diagram collapses.
        /// </summary>
        private void ButtonHideLeft_Click(object sender, RoutedEventArgs e)
        {
            SetLeftButtonsOpacity(ButtonHideLeft);

            PanelLeft.Caption = Languages.GetLocalizedString("from");
            TypeFrom = EditType.Nothing;
            ResetUI();
            RefreshLeftDiagram();
        }

        /// <summary>
        /// Dims every left mode button except the chosen one.
        /// </summary>
        private void SetLeftButtonsOpacity(Button selectedButton)
        {
            SetButtonsOpacity(selectedButton, new Button[] { ButtonProductsLeft, ButtonLocationsLeft, ButtonContainersLeft, ButtonHideLeft });
        }

        private void SetRightButtonsOpacity(Button selectedButton)
        {
            SetButtonsOpacity(selectedButton, new Button[] { ButtonLocationsRight, ButtonContainersRight });
        }

        /// <summary>
        /// The chosen button gets full opacity and the others 0.3; if the chosen button is not in
        /// the list, all are dimmed.
        /// </summary>
        private void SetButtonsOpacity(Button selectedButton, params Button[] buttons)
        {
            foreach (var button in buttons)
            {
                if (button == selectedButton)
                    button.Opacity = 1;
                else
                    button.Opacity = 0.3;
            }
        }

        /// <summary>
        /// Switches the source to products: dims the other buttons, sets the caption and a 2-pixel
        /// border on the products box, then rebuilds the layout and the left diagram. TypeFrom must
        /// be set before ResetUI because RebuildUI and ResetArrows branch on it.
        /// </summary>
        private void ButtonProductsLeft_Click(object sender, RoutedEventArgs e)
        {
            SetLeftButtonsOpacity(ButtonProductsLeft);

            PanelLeft.Caption = Languages.GetLocalizedString("productList", "Product List");
            TypeFrom = EditType.Product;

            BorderProductsLeft.BorderThickness = new Thickness(2);
            BorderLocationsLeft.BorderThickness = new Thickness(0);
            BorderContainersLeft.BorderThickness = new Thickness(0);

            ResetUI();
            RefreshLeftDiagram();
        }

        /// <summary>
        /// Same sequence for the location source.
        /// </summary>
        private void ButtonLocationsLeft_Click(object sender, RoutedEventArgs e)
        {
            SetLeftButtonsOpacity(ButtonLocationsLeft);

            PanelLeft.Caption = Languages.GetLocalizedString("fromLocation", "From Location");
            TypeFrom = EditType.Location;

            BorderProductsLeft.BorderThickness = new Thickness(0);
            BorderLocationsLeft.BorderThickness = new Thickness(2);
            BorderContainersLeft.BorderThickness = new Thickness(0);

            ResetUI();
            RefreshLeftDiagram();
        }

        /// <summary>
        /// Container source: CreateContainerGrid fills the left container grid before ResetUI, so
        /// the grid is populated when it becomes visible.
        /// </summary>
        private void ButtonContainersLeft_Click(object sender, RoutedEventArgs e)
        {
            SetLeftButtonsOpacity(ButtonContainersLeft);
            PanelLeft.Caption = Languages.GetLocalizedString("fromContainers", "From Containers");
            TypeFrom = EditType.Container;

            BorderProductsLeft.BorderThickness = new Thickness(0);
            BorderLocationsLeft.BorderThickness = new Thickness(0);
            BorderContainersLeft.BorderThickness = new Thickness(2);

            CreateContainerGrid();

            ResetUI();
            RefreshLeftDiagram();
        }

        /// <summary>
        /// Location target: right caption and border, then layout rebuild and right diagram
        /// refresh.
        /// </summary>
        private void ButtonLocationsRight_Click(object sender, RoutedEventArgs e)
        {
            SetRightButtonsOpacity(ButtonLocationsRight);
            PanelRight.Caption = Languages.GetLocalizedString("toLocation", "To Location");
            TypeTo = EditType.Location;

            BorderLocationsRight.BorderThickness = new Thickness(2);
            BorderContainersRight.BorderThickness = new Thickness(0);

            ResetUI();
            RefreshRightDiagram();
        }

        /// <summary>
        /// Container target: the right container grid is rebuilt with leftSide false before the
        /// layout reset.
        /// </summary>
        private void ButtonContainersRight_Click(object sender, RoutedEventArgs e)
        {
            SetRightButtonsOpacity(ButtonContainersRight);
            PanelRight.Caption = Languages.GetLocalizedString("toContainer", "To Container");
            TypeTo = EditType.Container;

            CreateContainerGrid(false);

            BorderLocationsRight.BorderThickness = new Thickness(0);
            BorderContainersRight.BorderThickness = new Thickness(2);

            ResetUI();
            RefreshRightDiagram();
        }

        /// <summary>
        /// Container features follow module LOC_ALLOWCONTAINER: the three container buttons go
        /// through WpfHelpers.ApplyLicense and the two container grids are enabled or disabled. The
        /// whole control is enabled only when LOC_ALLOWLOC is present and the LOC_NOOFLOC count is
        /// above zero; a count of 0 disables it even with the module.
        /// </summary>
        private void ApplyLicense()
        {
            bool licenseOk = ApplicationManager.HasModule("LOC_ALLOWCONTAINER");

            WpfHelpers.ApplyLicense(BtnContainer, licenseOk);
            WpfHelpers.ApplyLicense(ButtonContainersLeft, licenseOk);
            WpfHelpers.ApplyLicense(ButtonContainersRight, licenseOk);
            GridContainersLeft.IsEnabled = licenseOk;
            GridContainers.IsEnabled = licenseOk;

            IsEnabled = ApplicationManager.HasModule("LOC_ALLOWLOC") && ApplicationManager.NofModule("LOC_NOOFLOC") > 0;
        }

        /// <summary>
        /// Handles a new choice in the container-location selector: clears
        /// SelectedLocationToContainer, stops when nothing is selected, moves the right diagram to
        /// the location and loads its containers. The loading indicator is released in finally,
        /// including on the early return.
        /// </summary>
        private void LocationToSelectorLocCont_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<Location> e)
        {
            EnterLoadingRightLocsConts();
            try
            {
                SelectedLocationToContainer = null;

                var selectedLocation = LocationToSelectorLocCont.SelectedLocation;
                if (selectedLocation == null)
                    return;

                // Reading the property creates the diagram if absent, so the selection is always
                // set on a panel.
                if (PanLocationDiagramRightSide != null)
                    PanLocationDiagramRightSide.SetSelectedLocationId(selectedLocation.Id);

                SelectedLocationToContainer = selectedLocation;
                LoadContainersForSelectedLocation(SelectedLocationToContainer);
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
            finally
            {
                ExitLoadingRightLocsConts();
            }
        }

        /// <summary>
        /// Builds the right dock group for one location when moving containers. Container types are
        /// the Location property sets other than ids 1, 4 and 5. For a location with children, one
        /// grid is added per type having children under it, and type 6 gets a grid of all children
        /// of the listed types. Example: types [2, 3, 6] with children of types 2 and 3 give three
        /// grids. A childless location gets a noContainers placeholder with refresh; one missing
        /// from CachedLocations gets locationNotValid.
        /// </summary>
        private void LoadContainersForSelectedLocation(Location selectedLocation)
        {
            try
            {
                // Fresh uncached list, shared with the workspace and with
                // GetChildrenProductContainers.
                Locations = ClientServiceManager.GetLocationsNoCache();
                WorkSpace.Locations = Locations.BindingList;

                SelectedLocationToContainer = selectedLocation;
                var loc = SelectedLocationToContainer;

                GetChildrenProductContainers(loc.Id);

                List<int> containertypeslist = CacheFactory.Get<PropertySetTable>().Where(x => x.Id != 4
                                            && x.Id != 5
                                            && x.Id != 1
                                            && x.Type == PropertySetType.Location).Select(x => x.Id).ToList();

                // Cleared first so repeated loads do not stack panels.
                DockGroupRightLocCont.Clear();

                if (CachedLocations.Any(x => x.Id == loc.Id))
                {
                    //Child Containers Panel
                    var panel = new PanelLocations(WorkSpace, LayoutManager);

                    if (CachedLocations.Any(x => x.ParentId == loc.Id))
                    {
                        if (containertypeslist != null && containertypeslist.Count > 0)
                        {
                            var multiContainerControl = new Sydevan.UI.MultiGridControl();

                            foreach (int locationTypeId in containertypeslist)
                            {
                                PropertySetTable type = CacheFactory.Get<PropertySetTable>().FirstOrDefault(x => x.Id == locationTypeId);

                                // A type gets a grid when any cached location of that type has loc
                                // as parent; for type 6 any child of loc is enough.
                                if (CacheFactory.Get<Location>().Any(x => x.TypeId == locationTypeId && x.ParentId == loc.Id || locationTypeId == 6 && x.ParentId == loc.Id))
                                {
                                    if (locationTypeId != 6)
                                    {
                                        // The query is passed as a delegate capturing
                                        // locationTypeId and loc, so it is not run at this point.
                                        multiContainerControl.AddGrid(type.Name, () => Sydevan.Data.Business.Context.CreateQuery<Location, LocationView>().Where(x => x.TypeId == locationTypeId && x.ParentId == loc.Id).ToList(), "GridLocations_" + type.Name);
                                    }
                                    else
                                    {
                                        multiContainerControl.AddGrid(type.Name, () => Sydevan.Data.Business.Context.CreateQuery<Location, LocationView>().Where(x => containertypeslist.Contains(x.TypeId.Value) && x.ParentId == loc.Id).ToList(), "GridLocationsMaster_" + type.Name);
                                    }
                                }
                            }

                            // Grids_DataContextChanged maps a LocationView data context to
                            // SelectedToContainer and a null one to clearing it.
                            multiContainerControl.DataContextChanged += Grids_DataContextChanged;
                            // Refresh reloads for whatever the selector shows at click time, not
                            // the captured loc.
                            multiContainerControl.AddButton(Languages.GetLocalizedString("refresh"), (x) =>
                            {
                                LoadContainersForSelectedLocation(LocationToSelectorLocCont.SelectedLocation);
                                return "";
                            }, "Refresh");
                            multiContainerControl.AddSearchAndGroupButtons();

                            var newDocPanel = new LayoutPanel
                            {
                                Caption = "Containers in " + loc.Name,
                                Content = multiContainerControl,
                                AllowClose = false,
                                AllowHide = false,
                                AllowDock = false,
                                AllowFloat = false,
                                AllowMaximize = false,
                                AllowRestore = true,
                                AllowMove = false
                            };
                            DockGroupRightLocCont.Items.Add(newDocPanel);
                        }
                    }
                    else
                    {
                        Controls.GridContainerControl grids = new Controls.GridContainerControl(true, true);
                        grids.IsEmpty = true;
                        grids.Caption = "Container";
                        grids.SetContent(Languages.GetLocalizedString(Languages.GetLocalizedString("noContainers")));
                        var refreshAction = grids.AddAction("Refresh");
                        refreshAction.Glyph = DXImageHelper.GetImageSource("Refresh");
                        refreshAction.ItemClick += (s, e) =>
                        {
                            LoadContainersForSelectedLocation(LocationToSelectorLocCont.SelectedLocation);
                        };
                        DockGroupRightLocCont.Add(grids);
                    }
                }
                else
                {
                    Controls.GridContainerControl grids = new Controls.GridContainerControl(true, true);
                    grids.IsEmpty = true;
                    grids.Caption = loc.Name;
                    grids.SetContent(Languages.GetLocalizedString("locationNotValid"));
                    DockGroupRightLocCont.Add(grids);
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Adds a Reports submenu to a grid container's actions, listing every cached report that
        /// is not a label, is a location report and has a non-blank ReportSource. Nothing is added
        /// when none qualify. Each entry prints its report for the location chosen in
        /// LocationToSelector.
        /// </summary>
        private void CreateReportsButton(Controls.GridContainerControl grids)
        {
            List<Report> reports = CacheFactory.Get<Report>().Where(x => x.IsLabel == false && x.IsLocationReport()).ToList().Where(x => !string.IsNullOrWhiteSpace(x.ReportSource)).ToList();

            if (reports.Any())
            {
                var reportsButton = new BarSubItem
                {
                    Content = Languages.GetLocalizedString("reports"),
                    BarItemDisplayMode = DevExpress.Xpf.Bars.BarItemDisplayMode.ContentAndGlyph,
                    Glyph = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("Print")
                };
                foreach (var _report in reports)
                {
                    // Per-iteration copy captured by the click handler.
                    var report = _report;
                    var reportButton = new BarButtonItem
                    {
                        Content = _report.Name,
                        BarItemDisplayMode = DevExpress.Xpf.Bars.BarItemDisplayMode.Content
                    };
                    reportButton.ItemClick += (s, e) => PrintReport(report);

                    reportsButton.Items.Add(reportButton);
                }

                grids.Actions.Items.Add(reportsButton);
            }
        }

        /// <summary>
        /// Reloads the report and the location from the thread's database context by Id, then opens
        /// a print preview for that single location. First throws when no location matches
        /// LocationToSelector.SelectedLocationId.
        /// </summary>
        private void PrintReport(Report r)
        {
            r = Asms2DbContext.GetThreadContext().Set<Report>().First(x => x.Id == r.Id);
            var l = Asms2DbContext.GetThreadContext().Set<Location>().First(x => x.Id == LocationToSelector.SelectedLocationId);
            var lIList = new Location[] { l };
            var reportManager = new ReportManager(new ReportManager.ReportDesignObjects { rep = r });
            reportManager.LaunchReportInPrintPreview(lIList);
        }

        /// <summary>
        /// A LocationView data context is looked up by Id in CachedLocations, giving null if
        /// absent; a null context clears SelectedToContainer, and any other non-null value leaves
        /// it unchanged.
        /// </summary>
        private void Grids_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                if (e.NewValue is LocationView lview)
                {
                    var location = CachedLocations.FirstOrDefault(x => x.Id == lview.Id);
                    SelectedToContainer = location;
                }
            }
            else
            {
                SelectedToContainer = null;
            }
        }

        /// <summary>
        /// Collects every location in Locations whose CanContainProducts is true, a null value
        /// counting as false, and whose LocationParentId equals locationId.
        /// </summary>
        private List<ASMS2.BO.Location> GetChildrenProductContainers(int locationId)
        {
            var result = new List<ASMS2.BO.Location>();

            foreach (ASMS2.BO.Location item in Locations)
            {
                // I have to list all child containers with CanContainProducts and I have to use the locationid
                // passed through this method
                if (item.CanContainProducts.GetValueOrDefault() && IsIndirectChildOf(item, locationId))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// True only when LocationParentId equals parentlocationid; only one level of the hierarchy
        /// is compared.
        /// </summary>
        private bool IsIndirectChildOf(ASMS2.BO.Location childlocation, int parentlocationid)
        {
            if (childlocation.LocationParentId == parentlocationid)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills the left (default) or right container grid. The root type is the metadata node
        /// whose Data.Id is 6, or the node keyed locTypeId when given; each cached location whose
        /// TypeId is among its child type ids becomes a container row, followed by one row per item
        /// with positive total quantity there. The previous selection is restored by container Id,
        /// or by LocationId and ProductId for item rows. A missing root type is logged and the
        /// method returns; other failures show an error asking to refresh.
        /// </summary>
        public void CreateContainerGrid(bool leftSide = true, int locTypeId = 0)
        {
            try
            {
                if (leftSide)
                    EnterLoadingLeftCont();
                else
                    EnterLoadingRightConts();

                // Refreshes the snapshot so containers moved or detached just before appear in
                // their new place.
                CachedLocations = CacheFactory.GetCache(typeof(Location).Name).CurrentItems.Cast<Location>().ToList();

                TreeNode<PropertySet> locationType;

                if (locTypeId == 0)
                    locationType = WorkSpace.MetadataLocationTypes.Find(p => p.Data.Id == 6);
                else
                    locationType = WorkSpace.MetadataLocationTypes.Find(p => p.Key == locTypeId);

                if (locationType == null)
                {
                    Logger.Error("locationType missing");
                    return;
                }

                // These ids decide which locations count as containers.
                List<int> childrenLocationTypesIds = locationType.GetListNodeIdOfChildren(locationType);

                var containersList = new List<ContainerItem>();
                object selectedItem = null;

                foreach (var loc in CachedLocations)
                {
                    if (childrenLocationTypesIds.Contains(loc.TypeId.Value))
                    {
                        Location parentLoc = CachedLocations.FirstOrDefault(x => x.Id == loc.ParentId);
                        // Container rows carry Id, which the grid handlers use to tell them from
                        // item rows. Code joins Id and Name as strings: Id 12 and Name Box give
                        // 12Box. A container whose parent is not in the cache shows an empty
                        // parent name.
                        ContainerItem container = new ContainerItem
                        {
                            Id = loc.Id,
                            Name = loc.Name,
                            Type = loc.GetValue<string>("RefType.Name"),
                            ParentLocation = parentLoc == null ? "" : parentLoc.Name,
                            ParentCode = null,
                            Code = loc.Id + loc.Name,
                            Quantity = null
                        };

                        containersList.Add(container);

                        if (leftSide)
                        {
                            if (SelectedFromContainer != null && container.Id == SelectedFromContainer.Id)
                                selectedItem = container;
                        }
                        else
                        {
                            if (SelectedToContainer != null && container.Id == SelectedToContainer.Id)
                                selectedItem = container;
                        }

                        // Loads the whole ItemLocation set, keeps rows at this container, groups
                        // them by ItemId and keeps groups whose P37_Quantity sum is above zero.
                        // Example: rows of 2 and 1 sum to 3 and are kept; rows of 3 and -3 sum to
                        // 0 and are dropped.
                        var productLocations = Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.ItemLocation.ItemLocation>().ToList().Where(x => x.Location == loc.Id).ToList().
                                                GroupBy(x => x.ItemId).Where(x => x.ToList().Sum(y => y.GetValue<int>("P37_Quantity")) > 0);

                        foreach (var q in productLocations)
                        {
                            // Item and product are looked up for each kept group; the row shows
                            // the product's name and type and the summed quantity.
                            var item = Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.ItemLocation.Item>().ToList().FirstOrDefault(y => y.Id == q.FirstOrDefault().ItemId.Value);
                            Sydevan.Asms2.Product p = CacheFactory.Get<Sydevan.Asms2.Product>().FirstOrDefault(z => z.Id == item.PS10_Product);

                            // No Id on this row, so selecting it yields ProductItemFrom or
                            // ProductItemTo instead of a container. ParentCode repeats the
                            // container row's Code.
                            ContainerItem container2 = new ContainerItem
                            {
                                LocationId = q.FirstOrDefault().Location,
                                ProductId = item.PS10_Product,
                                Name = p.Name,
                                Type = p.TypeName,
                                ParentLocation = loc.Name,
                                ParentCode = loc.Id + loc.Name,
                                Code = q.FirstOrDefault().ItemId + loc.Name + p.Name,
                                Quantity = q.Sum(y => y.GetValue<int>("P37_Quantity"))
                            };
                            containersList.Add(container2);
                            if (leftSide)
                            {
                                if (WorkSpace.ProductItemFrom != null && WorkSpace.ProductItemFrom.LocationId == container2.LocationId && WorkSpace.ProductItemFrom.ProductId == container2.ProductId)
                                    selectedItem = container2;
                            }
                            else
                            {
                                if (WorkSpace.ProductItemTo != null && WorkSpace.ProductItemTo.LocationId == container2.LocationId && WorkSpace.ProductItemTo.ProductId == container2.ProductId)
                                    selectedItem = container2;
                            }
                        }
                    }
                }

                // ItemsSource is set before SelectedItem so the restored choice exists in the
                // list; selectedItem stays null when nothing matched.
                if (leftSide)
                {
                    ContainersGrid.ItemsSource = containersList;
                    ContainersGrid.SelectedItem = selectedItem;
                }
                else
                {
                    ContainersRightGrid.ItemsSource = containersList;
                    ContainersRightGrid.SelectedItem = selectedItem;
                }

                if (leftSide)
                    ExitLoadingLeftCont();
                else
                    ExitLoadingRightConts();
            }
            catch
            {
                ApplicationManager.MainWindow.ShowError("Error while building the container grid, please refresh the grid");
            }
        }


        /// <summary>
        /// Maps a BindingRow selection to SelectedToContainer through ASMS2.BO.Location.LocationId.
        /// SelectedToContainer is cleared first, so any early return, including a declined
        /// CanContinueIfDirty prompt, leaves it null.
        /// </summary>
        private void grid_CurrentItemChangedFrom(object sender, CurrentItemChangedEventArgs e)
        {
            SelectedToContainer = null;
            var grid = sender as GridControl;

            if (grid == null)
                return;

            var ws = grid.DataContext as WorkSpace;

            if (ws == null)
                return;

            if (!CanContinueIfDirty())
                return;

            try
            {
                var selected = e.Source.CurrentItem as BindingRow;

                if (selected == null)
                    return;

                ASMS2.BO.Location l = new ASMS2.BO.Location(selected);
                SelectedToContainer = CachedLocations.FirstOrDefault(x => x.Id == l.LocationId);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Shortcut buttons in the empty left area forward to the mode buttons with null arguments,
        /// which those handlers do not read.
        /// </summary>
        private void BtnContainer_Click(object sender, RoutedEventArgs e)
        {
            ButtonContainersLeft_Click(null, null);
        }

        private void BtnLoc_Click(object sender, RoutedEventArgs e)
        {
            ButtonLocationsLeft_Click(null, null);
        }

        private void BtnProduct_Click(object sender, RoutedEventArgs e)
        {
            ButtonProductsLeft_Click(null, null);
        }

        /// <summary>
        /// Single-unit move left to right, chosen by mode pair. A product source adds one unit of
        /// WorkSpace.Product to the target. A location source moves one unit of ProductItemFrom. A
        /// container source moves the selected container, or one unit of a selected product row,
        /// and warns when neither is chosen. Both diagrams are refreshed afterwards even when
        /// nothing was done.
        /// </summary>
        private void BtnRight_Click(object sender, RoutedEventArgs e)
        {
            if (TypeTo == EditType.Location && TypeFrom == EditType.Product)
                TryAddOneItemToLocation();

            if (TypeTo == EditType.Location && TypeFrom == EditType.Location)
                TryMoveOneItemBetweenLocations();

            if (TypeTo == EditType.Location && TypeFrom == EditType.Container)
            {
                if (SelectedFromContainer != null)
                    TryMoveContainerToLocation();
                else if (WorkSpace.ProductItemFrom != null)
                    TryMoveOneItemBetweenLocations();
                else
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectItemToMove"));
            }

            if (TypeTo == EditType.Container && TypeFrom == EditType.Location)
                TryMoveOneItemBetweenLocations();

            if (TypeTo == EditType.Container && TypeFrom == EditType.Product)
                TryAddOneItemToLocation();


            if (TypeTo == EditType.Container && TypeFrom == EditType.Container)
            {
                if (SelectedFromContainer != null)
                    TryMoveContainerToLocation();
                else if (WorkSpace.ProductItemFrom != null)
                    TryMoveOneItemBetweenLocations();
                else
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectItemToMove"));
            }

            PanLocationDiagramLeftSide.Refresh();
            PanLocationDiagramRightSide.Refresh();
        }

        /// <summary>
        /// Bulk counterpart of BtnRight_Click: product sources open the AddItems dialog, location
        /// and container sources open the MoveItems dialog. A location target with a container
        /// source has no bulk action here.
        /// </summary>
        private void BtnRightStar_Click(object sender, RoutedEventArgs e)
        {
            if (TypeTo == EditType.Location && TypeFrom == EditType.Product)
                TryAddItemsToLocation();

            if (TypeTo == EditType.Location && TypeFrom == EditType.Location)
                TryMoveItemsBetweenLocations();

            if (TypeTo == EditType.Container && TypeFrom == EditType.Product)
                TryAddItemsToLocation();

            if (TypeTo == EditType.Container && TypeFrom == EditType.Location)
                TryMoveItemsBetweenLocations();

            if (TypeTo == EditType.Container && TypeFrom == EditType.Container)
                TryMoveItemsBetweenLocations();

            PanLocationDiagramLeftSide.Refresh();
            PanLocationDiagramRightSide.Refresh();
        }

        /// <summary>
        /// Right-to-left single step. With a product or no source it removes one unit of the right
        /// item. With a location source it moves one unit of the right item back or, for a
        /// container target with a container chosen, re-parents that container under the left
        /// location. Container to container moves the right container or item back into the left
        /// container; a container source with a location target detaches the right container.
        /// </summary>
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (TypeTo == EditType.Location || TypeTo == EditType.Container)
                if (TypeFrom == EditType.Product || TypeFrom == EditType.Nothing)
                    TryRemoveOneItemFromLocation();

            if (TypeFrom == EditType.Location)
            {
                if (TypeTo != EditType.Container)
                {
                    TryMoveOneItemBetweenLocations(false);
                }
                else if (SelectedToContainer != null) //to container
                {
                    TryMoveContainerToLocation(false);
                }
                else if (WorkSpace.ProductItemTo != null)
                {
                    TryMoveOneItemBetweenLocations(false);
                }
                else
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectItemToMove"));
                }
            }

            if (TypeTo == EditType.Container)
                if (TypeFrom == EditType.Product || TypeFrom == EditType.Nothing)
                    TryRemoveOneItemFromLocation();

            if (TypeTo == EditType.Location && TypeFrom == EditType.Container)
                TryMoveContainerToUnassigned();

            if (TypeTo == EditType.Container && TypeFrom == EditType.Container)
            {
                if (SelectedToContainer != null)
                    TryMoveContainerToLocation(false);
                else if (WorkSpace.ProductItemTo != null)
                    TryMoveOneItemBetweenLocations(false);
                else
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectItemToMove"));
            }

            PanLocationDiagramLeftSide.Refresh();
            PanLocationDiagramRightSide.Refresh();
        }

        /// <summary>
        /// Detaches SelectedToContainer by setting its ParentId to null and saving, then
        /// invalidates the Location cache. The left container grid is rebuilt, and the right side
        /// reloads either the container list for SelectedLocationToContainer or the right container
        /// grid. Warns and does nothing when no right container is chosen.
        /// </summary>
        private void TryMoveContainerToUnassigned()
        {
            if (SelectedToContainer == null)
            {
                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectContainer"));
                return;
            }

            var loc = SelectedToContainer;
            loc.SetValue("ParentId", null);
            loc.Save();
            // Invalidation makes later cache reads, including CreateContainerGrid's snapshot
            // refresh, see the new parent.
            CacheFactory.Invalidate(typeof(Location).Name);

            ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("locationRemovedParentSuccess"));
            CreateContainerGrid();

            if (TypeTo == EditType.Location)
                LoadContainersForSelectedLocation(SelectedLocationToContainer);
            else
                CreateContainerGrid(false);
        }

        /// <summary>
        /// Bulk right to left: the RemoveItems dialog for product or empty sources with a location
        /// target, and the MoveItems dialog back to the left side for a location source, or a
        /// container source with a container target.
        /// </summary>
        private void BtnRemoveStar_Click(object sender, RoutedEventArgs e)
        {
            if (TypeTo == EditType.Location)
            {
                if (TypeFrom == EditType.Product || TypeFrom == EditType.Nothing)
                {
                    TryRemoveItemsFromLocation();
                }
            }

            if (TypeTo == EditType.Location && TypeFrom == EditType.Location)
            {
                TryMoveItemsBetweenLocations(false);
            }

            if (TypeTo == EditType.Container && TypeFrom == EditType.Location)
            {
                TryMoveItemsBetweenLocations(false);
            }

            if (TypeTo == EditType.Container && TypeFrom == EditType.Container)
            {
                TryMoveItemsBetweenLocations(false);
            }
            PanLocationDiagramLeftSide.Refresh();
            PanLocationDiagramRightSide.Refresh();
        }

        /// <summary>
        /// Re-parents a container. Left to right, SelectedFromContainer goes under
        /// SelectedLocationToContainer for a location target or SelectedToContainer otherwise.
        /// Right to left, SelectedToContainer goes under SelectedFromContainer for a container
        /// source or SelectedLocationFrom otherwise. Missing choices show a warning and stop. A
        /// container equal to its destination, or a destination without
        /// P14.P10_CanContainContainers, throws before saving, and ManageException reports it.
        /// </summary>
        private void TryMoveContainerToLocation(bool actionLeftToRight = true)
        {
            try
            {
                Location destination = null;

                if (actionLeftToRight)
                {
                    if (SelectedFromContainer == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectContainer"));
                        return;
                    }

                    if (TypeTo == EditType.Location)
                    {
                        if (SelectedLocationToContainer == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }

                        destination = SelectedLocationToContainer;
                    }
                    else
                    {
                        if (SelectedToContainer == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }

                        destination = SelectedToContainer;
                    }
                }
                else
                {
                    if (SelectedToContainer == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectContainer"));
                        return;
                    }

                    if (TypeFrom == EditType.Container)
                    {
                        if (SelectedFromContainer == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }
                        destination = SelectedFromContainer;
                    }
                    else
                    {
                        if (SelectedLocationFrom == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }
                        destination = SelectedLocationFrom;
                    }
                }

                Location container;

                if (actionLeftToRight)
                    container = SelectedFromContainer;
                else
                    container = SelectedToContainer;

                // Same Id would make a container its own parent.
                if (container.Id == destination.Id)
                    throw new Exception(Languages.GetLocalizedString("errorContainerAndDestinationSame"));

                if (!destination.GetValue<bool>("P14.P10_CanContainContainers"))
                    throw new Exception(Languages.GetLocalizedString("errorCantContainContainer"));

                // Example: moving container 12 to location 7 sets container 12's ParentId to 7 and
                // saves it.
                container.ParentId = destination.Id;
                container.Save();
                CacheFactory.Invalidate(typeof(Location).Name);
                // Snapshot refreshed right after the invalidation so later Id lookups see the new
                // parent.
                CachedLocations = CachedLocations = CacheFactory.GetCache(typeof(Location).Name).CurrentItems.Cast<Location>().ToList();

                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("containerMoved") + " : " + (actionLeftToRight ? SelectedFromContainer.Name : SelectedToContainer.Name) + " " + Languages.GetLocalizedString("to") + " " + destination.Name);

                // The left grid is rebuilt only when it shows containers; the right side reloads
                // either the location's containers or the right container grid.
                if (TypeFrom == EditType.Container)
                    CreateContainerGrid();

                if (TypeTo == EditType.Location)
                    LoadContainersForSelectedLocation(SelectedLocationToContainer);
                else
                    CreateContainerGrid(false);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Moves one unit of an item. With leftToRight true ProductItemFrom goes to the right
        /// target; with false ProductItemTo goes back to the left location or container. Validation
        /// warns and stops on a missing item or destination. The movement is registered with code
        /// IO, quantity 1 and the item's current location as source; a failure there is shown as an
        /// error, and the diagrams and grids are refreshed anyway.
        /// </summary>
        private void TryMoveOneItemBetweenLocations(bool leftToRight = true)
        {
            try
            {
                //validations
                if (!leftToRight)
                {
                    if (WorkSpace.ProductItemTo == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectProduct"));
                        return;
                    }

                    if (TypeFrom == EditType.Location)
                    {
                        if (SelectedLocationFrom == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }
                    }
                    else
                    {
                        if (SelectedFromContainer == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }
                    }
                }
                else
                {
                    if (WorkSpace.ProductItemFrom == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectProduct"));
                        return;
                    }

                    if (TypeTo == EditType.Location)
                    {
                        if (TypeFrom == EditType.Container)
                        {
                            if (SelectedLocationToContainer == null)
                            {
                                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                                return;
                            }
                        }
                        else
                        {
                            if (SelectedLocationTo == null)
                            {
                                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (SelectedToContainer == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }
                    }
                }

                // Destination left to right: SelectedLocationToContainer when a container source
                // feeds a location, SelectedLocationTo for other location targets,
                // SelectedToContainer for container targets. Right to left: SelectedLocationFrom
                // for a location source, otherwise SelectedFromContainer.
                Location destination = null;

                if (leftToRight)
                {
                    if (TypeTo == EditType.Location)
                    {
                        if (TypeFrom == EditType.Container)
                        {
                            destination = SelectedLocationToContainer;
                        }
                        else
                            destination = SelectedLocationTo;
                    }
                    else
                    {
                        destination = SelectedToContainer;
                    }
                }
                else
                {
                    if (TypeFrom == EditType.Location)
                    {
                        destination = SelectedLocationFrom;
                    }
                    else
                    {
                        destination = SelectedFromContainer;
                    }
                }

                int itemId = 0;
                string productName = "";
                string fromLocationName = "";
                int fromLocationId = 0;

                if (leftToRight)
                {
                    itemId = WorkSpace.ProductItemFrom.ItemId;
                    productName = WorkSpace.ProductItemFrom.ProductName;
                    fromLocationName = WorkSpace.ProductItemFrom.LocationName;
                    fromLocationId = WorkSpace.ProductItemFrom.LocationId;
                }
                else
                {
                    itemId = WorkSpace.ProductItemTo.ItemId;
                    productName = WorkSpace.ProductItemTo.ProductName;
                    fromLocationName = WorkSpace.ProductItemTo.LocationName;
                    fromLocationId = WorkSpace.ProductItemTo.LocationId;
                }

                try
                {
                    // Product id is passed as 0; the item id identifies what moves.
                    Movements.RegisterProductLocationMovements("IO", 0, itemId, fromLocationId, destination.Id, ApplicationManager.UserName, 1, "");
                    ApplicationManager.ShowNotification(Languages.GetLocalizedString("moved") + " " + productName + " " + Languages.GetLocalizedString("from") + " " + fromLocationName + " " + Languages.GetLocalizedString("to") + " " + destination.Name);
                }
                catch (Exception ex)
                {
                    ApplicationManager.MainWindow.ShowError(ex.Message);
                }

                // The left diagram shows the source and the right the destination; the roles swap
                // for right-to-left moves so each diagram stays on its own side's location.
                if (leftToRight)
                {
                    PanLocationDiagramLeftSide.SetSelectedLocationId(fromLocationId);
                    PanLocationDiagramRightSide.SetSelectedLocationId(destination.Id);
                }

                else
                {
                    PanLocationDiagramLeftSide.SetSelectedLocationId(destination.Id);
                    PanLocationDiagramRightSide.SetSelectedLocationId(fromLocationId);
                }

                // A location target fed by a container source shows the container-location grids,
                // which this does not reload; other location targets reload their items.
                if (TypeTo == EditType.Location)
                {
                    if (TypeFrom != EditType.Container)
                        LoadItemsForSelectedLocation(true, LocationToSelector.SelectedLocation);
                }
                else
                    CreateContainerGrid(false);

                if (TypeFrom == EditType.Location)
                    LoadItemsForSelectedLocation(false, LocationFromSelector.SelectedLocation);
                else
                    CreateContainerGrid();
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Opens the RemoveItems dialog for ProductItemTo, prefilled with its item, product and
        /// location. The callback reads Quantity before Save so the message reports the amount
        /// entered. When the dialog reports success, the left location items or left container grid
        /// are reloaded, and the right location items or right container grid.
        /// </summary>
        private void TryRemoveItemsFromLocation()
        {
            try
            {
                if (WorkSpace.ProductItemTo == null)
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectItem"));
                    return;
                }
                WorkSpace.ProductItemTo = new ASMS2.BO.ItemLocation(WorkSpace.ProductItemTo.BindingRow);
                RemoveItems data = Context.Create<RemoveItems>();

                data.ItemId = WorkSpace.ProductItemTo.ItemId;
                data.ProductId = WorkSpace.ProductItemTo.ProductId;
                data.LocationId = WorkSpace.ProductItemTo.LocationId;

                bool success = Sydevan.UI.Modal.Dialog.ShowDialog<RemoveItems>(Languages.GetLocalizedString("removeItems"), data,
                   x =>
                   {
                       int q = x.Quantity;
                       x.Save();
                       return q + " " + Languages.GetLocalizedString("itemsRemoved");
                   }, false);

                if (success)
                {
                    if (TypeFrom == EditType.Location)
                        LoadItemsForSelectedLocation(false, LocationFromSelector.SelectedLocation);
                    else if (TypeFrom == EditType.Container)
                        CreateContainerGrid();

                    if (TypeTo == EditType.Location)
                        LoadItemsForSelectedLocation(true, LocationToSelector.SelectedLocation);
                    else
                        CreateContainerGrid(false);
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Removes one unit of ProductItemTo by registering code O from its location, with
        /// destination 0 and quantity 1. A registration failure is shown, and the grids are
        /// reloaded in the same way as after TryRemoveItemsFromLocation.
        /// </summary>
        private void TryRemoveOneItemFromLocation()
        {
            if (WorkSpace.ProductItemTo == null)
            {
                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectItem"));
                return;
            }
            try
            {
                int itemId = WorkSpace.ProductItemTo.ItemId;
                int productId = WorkSpace.ProductItemTo.ProductId;
                string productName = WorkSpace.ProductItemTo.ProductName;
                int fromLocationId = WorkSpace.ProductItemTo.LocationId;
                string fromLocationName = WorkSpace.ProductItemTo.LocationName;

                try
                {
                    Movements.RegisterProductLocationMovements("O", productId, itemId, fromLocationId, 0, ApplicationManager.UserName, 1, "");
                    ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("oneItemRemoved") + " " + productName + " " + Languages.GetLocalizedString("from") + " " + fromLocationName);
                }
                catch (Exception ex)
                {
                    ApplicationManager.MainWindow.ShowError(ex.Message);
                }

                if (TypeFrom == EditType.Location)
                    LoadItemsForSelectedLocation(false, LocationFromSelector.SelectedLocation);
                else if (TypeFrom == EditType.Container)
                    CreateContainerGrid();

                if (TypeTo == EditType.Location)
                    LoadItemsForSelectedLocation(true, LocationToSelector.SelectedLocation);
                else
                    CreateContainerGrid(false);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Bulk move through the MoveItems dialog, prefilled with the product, the item's current
        /// location and the destination. Destinations follow TryMoveOneItemBetweenLocations, except
        /// that a location target always uses SelectedLocationTo. On success both diagrams point at
        /// source and destination and both sides reload.
        /// </summary>
        private void TryMoveItemsBetweenLocations(bool leftToRight = true)
        {
            try
            {
                //validations
                if (leftToRight)
                {
                    if (WorkSpace.ProductItemFrom == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectProduct"));
                        return;
                    }
                }
                else
                {
                    if (WorkSpace.ProductItemTo == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectProduct"));
                        return;
                    }
                }

                Location destination = null;

                if (leftToRight)
                {
                    //move from left to right
                    if (TypeTo == EditType.Location)
                    {
                        if (SelectedLocationTo == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }
                        destination = SelectedLocationTo;
                    }
                    else
                    {
                        if (SelectedToContainer == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }
                        destination = SelectedToContainer;
                    }
                }
                else
                {
                    //move from right to left
                    if (TypeFrom == EditType.Location)
                    {
                        if (SelectedLocationFrom == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }
                        destination = SelectedLocationFrom;
                    }
                    else
                    {
                        if (SelectedFromContainer == null)
                        {
                            ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                            return;
                        }
                        destination = SelectedFromContainer;
                    }
                }

                // Id 0 is refused as a destination.
                if (destination.Id == 0)
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                    return;
                }

                var mi = Context.Create<MoveItems>();
                mi.ToLocationId = destination.Id;

                if (leftToRight)
                {
                    mi.ProductId = WorkSpace.ProductItemFrom.ProductId;
                    mi.FromLocationId = WorkSpace.ProductItemFrom.LocationId;
                }
                else
                {
                    mi.ProductId = WorkSpace.ProductItemTo.ProductId;
                    mi.FromLocationId = WorkSpace.ProductItemTo.LocationId;
                }

                bool success = Sydevan.UI.Modal.Dialog.ShowDialog<MoveItems>(Languages.GetLocalizedString("moveItems"), mi,
                   x =>
                   {
                       int q = x.Quantity;
                       x.Save();
                       return q + " " + Languages.GetLocalizedString("itemsMoved");
                   }, false);

                if (success)
                {
                    if (leftToRight)
                    {
                        PanLocationDiagramLeftSide.SetSelectedLocationId(WorkSpace.ProductItemFrom.LocationId);
                        PanLocationDiagramRightSide.SetSelectedLocationId(destination.Id);
                    }

                    else
                    {
                        PanLocationDiagramLeftSide.SetSelectedLocationId(destination.Id);
                        PanLocationDiagramRightSide.SetSelectedLocationId(WorkSpace.ProductItemTo.LocationId);
                    }

                    if (TypeTo == EditType.Location)
                        LoadItemsForSelectedLocation(true, LocationToSelector.SelectedLocation);
                    else
                        CreateContainerGrid(false);

                    if (TypeFrom == EditType.Location)
                        LoadItemsForSelectedLocation(false, LocationFromSelector.SelectedLocation);
                    else
                        CreateContainerGrid();
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
        }

        /// <summary>
        /// Opens the AddItems dialog for WorkSpace.Product and the right target, SelectedLocationTo
        /// or SelectedToContainer. WorkSpace.ItemLocation is prefilled with quantity 1 and the
        /// current time before the dialog. Only the right side is reloaded on success, a location
        /// target using the destination itself.
        /// </summary>
        private void TryAddItemsToLocation()
        {
            try
            {
                if (WorkSpace.Product == null)
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectProduct"));
                    return;
                }
                if (TypeTo == EditType.Location)
                {
                    if (SelectedLocationTo == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                        return;
                    }
                }
                else
                {
                    if (SelectedToContainer == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                        return;
                    }
                }

                Location destination = null;

                if (TypeTo == EditType.Location)
                {
                    destination = SelectedLocationTo;
                }
                else
                {
                    destination = SelectedToContainer;
                }

                if (destination.Id == 0)
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                    return;
                }

                WorkSpace.ItemLocation = new ItemLocation();
                WorkSpace.ItemLocation.ProductId = WorkSpace.Product.Id;
                WorkSpace.ItemLocation.ProductName = WorkSpace.Product.Name;
                WorkSpace.ItemLocation.LocationId = destination.Id;
                WorkSpace.ItemLocation.Quantity = 1;
                WorkSpace.ItemLocation.DeliveryDt = DateTime.Now;

                AddItems data = Context.Create<AddItems>();
                data.ProductId = WorkSpace.ItemLocation.ProductId;
                data.LocationId = destination.Id;

                bool success = Sydevan.UI.Modal.Dialog.ShowDialog<AddItems>(Languages.GetLocalizedString("addItems"), data,
                   x =>
                   {
                       int q = x.Quantity;
                       x.Save();
                       return Languages.GetLocalizedString("itemsAdded") + " " + q.ToString();
                   }, false);

                if (success)
                {
                    if (TypeTo == EditType.Location)
                        LoadItemsForSelectedLocation(true, destination);
                    else
                        CreateContainerGrid(false);
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        private void TryAddOneItemToLocation()
        {
            try
            {
                if (WorkSpace.Product == null)
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectProduct"));
                    return;
                }
                if (TypeTo == EditType.Location)
                {
                    if (SelectedLocationTo == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                        return;
                    }
                }
                else
                {
                    if (SelectedToContainer == null)
                    {
                        ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                        return;
                    }
                }

                Location destination = null;

                if (TypeTo == EditType.Location)
                {
                    destination = SelectedLocationTo;
                }
                else
                {
                    destination = SelectedToContainer;
                }

                if (destination.Id == 0)
                {
                    ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectDestination"));
                    return;
                }

                int productId = WorkSpace.Product.Id;

                Movements.RegisterProductLocationMovements("I", productId, 0, 0, destination.Id, ApplicationManager.UserName, 1, "");

                ApplicationManager.MainWindow.ShowSuccess(Languages.GetLocalizedString("oneItemAdded") + " " + WorkSpace.Product.Name + " " + Languages.GetLocalizedString("to") + " " + destination.Name);

                if (TypeTo == EditType.Location)
                    LoadItemsForSelectedLocation(true, destination);
                else
                    CreateContainerGrid(false);
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Clears the left item choice and SelectedLocationFrom, then for a chosen location moves
        /// the left diagram to it, loads its items and updates the arrows inside a MonitoringScope
        /// named after the location. The loading indicator is released after the try, once any
        /// exception has been reported.
        /// </summary>
        private void LocationFromSelector_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<Location> e)
        {
            EnterLoadingLeftLocs();
            try
            {
                WorkSpace.ItemLocation = null;
                WorkSpace.ProductItemFrom = null;
                SelectedLocationFrom = null;
                var selectedLocation = LocationFromSelector.SelectedLocation;

                if (selectedLocation != null)
                {
                    using (new MonitoringScope(selectedLocation.Name))
                    {
                        Location location = selectedLocation;
                        if (location == null)
                            return;
                        if (PanLocationDiagramLeftSide != null)
                            PanLocationDiagramLeftSide.SetSelectedLocationId(location.Id);
                        SelectedLocationFrom = location;
                        LoadItemsForSelectedLocation(false, SelectedLocationFrom);

                        ResetArrows();
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
            ExitLoadingLeftLocs();
        }

        /// <summary>
        /// Rebuilds one side's item grids for a location. A location missing from CachedLocations
        /// gives a placeholder asking for a selection. On the right, a location neither of TypeId 4
        /// nor with P14.P9_CanContainProducts clears SelectedLocationTo and shows
        /// locationCantContainItems. Otherwise the location's product rows are fetched and one
        /// panel is built per product group, with the side's item reselected, refresh and delete
        /// actions, and reports on the right. A TypeId 4 location shows that side's warning.
        /// </summary>
        private void LoadItemsForSelectedLocation(bool isToLocation, Location selectedLocation)
        {
            if (selectedLocation == null)
                return;
            var loc = selectedLocation;
            if (!CachedLocations.Any(x => x.Id == loc.Id))
            {
                var grids = new Controls.GridContainerControl(true, true) { IsEmpty = true };
                grids.SetContent(Languages.GetLocalizedString("warningSelectLocation"));
                grids.Caption = Languages.GetLocalizedString("empty");
                if (isToLocation)
                {
                    DockGroupRight.RemoveAllItems();
                    DockGroupRight.Add(grids);
                }
                else
                {
                    DockGroupLeftLocs.RemoveAllItems();
                    DockGroupLeftLocs.Add(grids);
                }
            }
            else
            {
                if (isToLocation)
                {
                    if (selectedLocation == null || loc.GetValue<int>("TypeId") != 4 && !loc.GetValue<bool>("P14.P9_CanContainProducts"))
                    {
                        SelectedLocationTo = null;
                        DockGroupRight.RemoveAllItems();

                        if (loc != null)
                        {
                            var grids = new Controls.GridContainerControl(true, true);
                            grids.SetContent(Languages.GetLocalizedString("locationCantContainItems"));
                            grids.Caption = loc.Name;
                            DockGroupRight.Add(grids);
                        }
                        else
                        {
                            var grids = new Controls.GridContainerControl(true, true);
                            grids.IsEmpty = true;
                            grids.SetContent(Languages.GetLocalizedString("warningSelectLocation"));
                            grids.Caption = Languages.GetLocalizedString("empty");

                            DockGroupRight.Add(grids);
                        }
                        // Returns before any item query, leaving the placeholder in place.
                        return;
                    }
                }
                if (selectedLocation == null)
                    return;
                try
                {
                    var productLocation = new BindingList();
                    var l = loc.Id;
                    
                        using (new WaitCursor())
                        {
                            // WorkSpace.ItemLocations is shared; the panels and the reselection
                            // below read it.
                            WorkSpace.ItemLocations = ClientServiceManager.GetProductLocations(l);
                            var groups = WorkSpace.MetadataProductTypes.GetListNodeIdOfChildren(WorkSpace.MetadataProductTypes);
                            if (groups == null)
                                return;
                            // Distinct product type ids present, a missing id read as 0. Example:
                            // rows of types 3 and 3 give [3] and one panel for group 3; types 3
                            // and 5 keep every group; no rows keep only the first group, so one
                            // empty panel appears.
                            var productsTypes = WorkSpace.ItemLocations.Select(x => x.GetIntOrZero("ProductTypeId")).Distinct().ToList();

                            if (!productsTypes.Any())
                            {
                                groups = groups.Take(1).ToList();
                            }
                            else if (productsTypes.Count == 1)
                                groups = productsTypes;

                            if (!isToLocation)
                            {
                                DockGroupLeftLocs.RemoveAllItems();
                                foreach (var groupId in groups)
                                {
                                    var panel = new PanelItemLocations(WorkSpace, LayoutManager);
                                var docpanel = panel.CreateDocPanel_ItemLocations(groupId, loc, false);

                                if (docpanel != null)
                                {
                                    if (docpanel.Grid != null)
                                    {
                                        if (WorkSpace.ProductItemFrom != null)
                                        {
                                            // Reselects the row matching ProductItemFrom's
                                            // location and product so a reload after a move keeps
                                            // the highlight.
                                            docpanel.Grid.SelectedItem = WorkSpace.ItemLocations.FirstOrDefault(x => (int)x["LocationId"] == WorkSpace.ProductItemFrom.LocationId && (int)x["ProductId"] == WorkSpace.ProductItemFrom.ProductId);
                                        }
                                        docpanel.Grid.CurrentItemChanged += GridProductItemsFrom_CurrentItemChanged;
                                    }

                                    DockGroupLeftLocs.Add(docpanel);
                                    //Add reload item button
                                    var reloadButton = docpanel.AddAction(Languages.GetLocalizedString("refresh"));
                                    reloadButton.Glyph = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("Refresh");
                                    reloadButton.ItemClick += (s, e) =>
                                    {
                                        LoadItemsForSelectedLocation(false, LocationFromSelector.SelectedLocation);
                                    };
                                    //Add remove items button
                                    var deleteButton = docpanel.AddAction(Languages.GetLocalizedString("deleteButton"));
                                    deleteButton.Glyph = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("Delete");
                                    // Runs asynchronously: this panel's selected ItemId values are
                                    // removed from the selector's current location and the items
                                    // are reloaded after the await.
                                    deleteButton.ItemClick += async (s, e) =>
                                    {
                                        var locationId = LocationFromSelector.SelectedLocation.Id;
                                        await DeleteSelectedItemIds(locationId, docpanel.GetSelectedFields<int>("ItemId"));
                                        LoadItemsForSelectedLocation(false, LocationFromSelector.SelectedLocation);
                                    };
                                }
                                }

                                TextWarningLeftSide.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                DockGroupRight.RemoveAllItems();
                                foreach (var groupId in groups)
                                {
                                    var panel = new PanelItemLocations(WorkSpace, LayoutManager);
                                var docpanel = panel.CreateDocPanel_ItemLocations(groupId, loc, true);

                                if (docpanel != null)
                                {
                                    if (docpanel.Grid != null)
                                    {
                                        if (WorkSpace.ProductItemTo != null)
                                            docpanel.Grid.SelectedItem = WorkSpace.ItemLocations.FirstOrDefault(x => (int)x["LocationId"] == WorkSpace.ProductItemTo.LocationId && (int)x["ProductId"] == WorkSpace.ProductItemTo.ProductId);
                                        docpanel.Grid.CurrentItemChanged += GridProductItemsTo_CurrentItemChanged;
                                    }

                                    DockGroupRight.Add(docpanel);

                                    //Add reload items button
                                    var reloadButton = docpanel.AddAction(Languages.GetLocalizedString("refreshButton"));
                                    reloadButton.Glyph = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("Refresh");

                                    reloadButton.ItemClick += (s, e) =>
                                    {
                                        LoadItemsForSelectedLocation(true, LocationToSelector.SelectedLocation);
                                    };

                                    //Add remove items button
                                    var deleteButton = docpanel.AddAction(Languages.GetLocalizedString("deleteButton"));
                                    deleteButton.Glyph = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("Delete");
                                    deleteButton.ItemClick += async (s, e) =>
                                    {
                                        var locationId = LocationToSelector.SelectedLocation.Id;
                                        await DeleteSelectedItemIds(locationId, docpanel.GetSelectedFields<int>("ItemId"));
                                        LoadItemsForSelectedLocation(true, LocationToSelector.SelectedLocation);
                                    };

                                    CreateReportsButton(docpanel);
                                }
                            }

                                TextWarningRightSide.Visibility = Visibility.Collapsed;
                            }

                            // TypeId 4 locations keep their items visible but show the side's
                            // warning.
                            if (loc.GetValue<int>("TypeId") == 4) //container
                            {
                                if (isToLocation)
                                    TextWarningRightSide.Visibility = Visibility.Visible;
                                else
                                    TextWarningLeftSide.Visibility = Visibility.Visible;
                            }
                        }
                    
                }
                catch (Exception ex)
                {
                    ApplicationManager.ManageException(ex);
                }
            }
        }

        /// <summary>
        /// Removes each listed item from a location on the thread pool so the UI thread stays free.
        /// For each id the item view and its quantity at the location are looked up and that whole
        /// quantity is moved with showOnlyDeleted set. The control is disabled during the loop; the
        /// first exception ends it and goes to WpfHelpers.ProcessException, and the control is
        /// enabled again either way. An empty list shows a warning instead.
        /// </summary>
        async Task DeleteSelectedItemIds(int locationId, List<int> itemIds)
        {
            if (itemIds.Any())
            {
                IsEnabled = false;
                try
                {
                    foreach (var itemId in itemIds)
                    {
                        // Awaited inside the loop, so items are processed in order and never
                        // concurrently.
                        await Task.Run(() =>
                        {
                            var itemView = ItemView.FindByItemId(itemId);

                            var quantity = ItemLocationView.GetQuantity(locationId, itemId);
                            ItemLocationView.Move(fromLocationId: locationId, itemView: itemView, quantity: quantity, showOnlyDeleted: true);
                        });
                    }
                }
                catch (Exception ex)
                {
                    WpfHelpers.ProcessException(ex);
                }
                IsEnabled = true;
            }
            else
                ApplicationManager.MainWindow.ShowWarning("Please select some items to remove!");
        }

        /// <summary>
        /// Records the left grid's current row as ProductItemFrom, WorkSpace.ItemLocation and
        /// SelectedData. Both item fields are cleared first, so a non-grid sender, a grid without a
        /// WorkSpace data context, a declined prompt or a missing row leave no item selected.
        /// </summary>
        private void GridProductItemsFrom_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            WorkSpace.ItemLocation = null;
            WorkSpace.ProductItemFrom = null;

            var grid = sender as GridControl;

            if (grid == null)
                return;

            var ws = grid.DataContext as WorkSpace;

            if (ws == null)
                return;

            if (!CanContinueIfDirty())
                return;

            try
            {
                var selected = e.Source.CurrentItem as BindingRow;

                if (selected == null)
                    return;

                ItemLocation il = new ItemLocation(selected);
                WorkSpace.ItemLocation = il;
                WorkSpace.ProductItemFrom = WorkSpace.ItemLocation;
                WorkSpace.SelectedData = il.BindingRow;
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Right-side counterpart: sets ProductItemTo and ItemLocation, plus SelectedData and
        /// MetaDataDetail on the grid's own workspace. An empty row is ignored like a missing one.
        /// </summary>
        private void GridProductItemsTo_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            WorkSpace.ItemLocation = null;
            WorkSpace.ProductItemTo = null;

            if (!CanContinueIfDirty())
                return;

            WorkSpace ws = ((GridControl)sender).DataContext as WorkSpace;

            if (ws == null)
                return;

            var selected = e.Source.CurrentItem as BindingRow;

            if (selected == null || selected.Count == 0)
                return;

            try
            {
                WorkSpace.ItemLocation = new ItemLocation(selected);
                WorkSpace.ProductItemTo = WorkSpace.ItemLocation;
                ws.SelectedData = selected;
                ws.MetaDataDetail = ws.MetaData;
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Right selector change: clears the right item and SelectedLocationTo, then for a chosen
        /// location moves the right diagram, loads items and updates the arrows; the indicator is
        /// released in finally.
        /// </summary>
        private void LocationToSelector_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<Location> e)
        {
            EnterLoadingRightLocs();
            try
            {
                WorkSpace.ItemLocation = null;
                WorkSpace.ProductItemTo = null;
                SelectedLocationTo = null;

                var selectedLocation = LocationToSelector.SelectedLocation;
                if (selectedLocation == null)
                    return;

                if (PanLocationDiagramRightSide != null)
                    PanLocationDiagramRightSide.SetSelectedLocationId(selectedLocation.Id);

                SelectedLocationTo = selectedLocation;
                LoadItemsForSelectedLocation(true, selectedLocation);
                ResetArrows();
            }
            catch (Exception ex)
            {
                ApplicationManager.MainWindow.ManageException(ex);
            }
            finally
            {
                ExitLoadingRightLocs();
            }
        }

        /// <summary>
        /// Runs once: applies stored settings through ResetControl, then unsubscribes.
        /// </summary>
        private void LayoutLocations_Loaded(object sender, RoutedEventArgs e)
        {
            ResetControl();

            Loaded -= LayoutLocations_Loaded;
        }


        /// <summary>
        /// Runs on every load. A false ProductGroupsUpToDate discards the diagrams; a false
        /// LocationsUpToDate also invalidates the Location cache, refills the three selectors with
        /// the constructor's filters and rebuilds both container grids. Then the diagram for each
        /// active mode is shown, created if needed.
        /// </summary>
        private void LayoutLocations_Loaded1(object sender, RoutedEventArgs e)
        {
            if (!ProductGroupsUpToDate)
            {
                ResetDiagrams();

                ProductGroupsUpToDate = true;
            }

            if (!LocationsUpToDate)
            {
                CacheFactory.Invalidate(typeof(Location).Name);
                CachedLocations = CacheFactory.GetCache(typeof(Location).Name).CurrentItems.Cast<Location>().ToList();

                LocationToSelector.Locations = CachedLocations.Where(t => t.GetValue<bool>("P14.P9_CanContainProducts") || t.TypeId == 4).ToList();
                LocationFromSelector.Locations = CachedLocations.Where(t => t.GetValue<bool>("P14.P9_CanContainProducts") || t.TypeId == 4).ToList();
                LocationToSelectorLocCont.Locations = CachedLocations.Where(t => t.GetValue<bool>("P14.P10_CanContainContainers") == true && t.TypeId == 5 || t.GetValue<bool>("P14.P8_IsContainer") || t.TypeId == 4).ToList();

                ResetDiagrams();
                CreateContainerGrid();
                CreateContainerGrid(false);

                LocationsUpToDate = true;
            }

            if (TypeFrom == EditType.Product)
                PanProductsDiagram.Visibility = Visibility.Visible;

            if (TypeFrom == EditType.Location)
                PanLocationDiagramLeftSide.Visibility = Visibility.Visible;

            if (TypeTo == EditType.Location)
                PanLocationDiagramRightSide.Visibility = Visibility.Visible;

            if (TypeTo == EditType.Container)
                PanLocationsRight.Visibility = Visibility.Visible;

            if (TypeFrom == EditType.Container)
                PanLocationTypesDiagram.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Turns a diagram click into a selector change. Outside container-source mode a right
        /// click sets LocationToSelector and a left click LocationFromSelector; in container-source
        /// mode any click sets LocationToSelectorLocCont. A selector whose Locations list is null
        /// is left alone.
        /// </summary>
        private void SelectedLocationInDiagramChanged(bool isToLocation, Location selectedLocation)
        {
            if (selectedLocation == null)
                return;
            try
            {
                Location location = selectedLocation;

                if (TypeFrom != EditType.Container)
                {
                    if (isToLocation)
                    {
                        if (LocationToSelector.Locations != null)
                            LocationToSelector.SelectedLocationId = location.Id;
                    }
                    else
                    {
                        if (LocationFromSelector.Locations != null)
                            LocationFromSelector.SelectedLocationId = location.Id;
                    }
                }
                else
                {
                    if (LocationToSelectorLocCont.Locations != null)
                        LocationToSelectorLocCont.SelectedLocationId = location.Id;
                }
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        /// <summary>
        /// Asks the user whether to continue when IsDirty reports changes; only a No answer returns
        /// false.
        /// </summary>
        internal bool CanContinueIfDirty()
        {
            if (IsDirty())
                if (DevExpress.Xpf.Core.DXMessageBox.Show(Languages.GetLocalizedString("continueWithoutSave"), Languages.GetLocalizedString("attention"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return false;

            return true;
        }

        /// <summary>
        /// Every path returns false, so CanContinueIfDirty never shows its prompt.
        /// </summary>
        internal bool IsDirty()
        {
            if (WorkSpace == null)
                return false;

            var dirty = WorkSpace.SelectedData;

            return false;
        }

        /// <summary>
        /// Each Enter/Exit pair sets IsBusy on its loading indicator, skipping it when the named
        /// element is null.
        /// </summary>
        internal void EnterLoadingLeftLocs()
        {
            if (LoadingLeftLocs != null)
                LoadingLeftLocs.IsBusy = true;
        }

        internal void EnterLoadingLeftCont()
        {
            if (LoadingLeftContainers != null)
                LoadingLeftContainers.IsBusy = true;
        }

        internal void EnterLoadingRightLocs()
        {
            if (LoadingRightLocs != null)
                LoadingRightLocs.IsBusy = true;
        }

        internal void EnterLoadingRightConts()
        {
            if (LoadingRightContainers != null)
                LoadingRightContainers.IsBusy = true;
        }

        internal void EnterLoadingRightLocsConts()
        {
            if (LoadingRightLocCont != null)
                LoadingRightLocCont.IsBusy = true;
        }


        internal void ExitLoadingLeftLocs()
        {
            if (LoadingLeftLocs != null)
                LoadingLeftLocs.IsBusy = false;
        }

        internal void ExitLoadingLeftCont()
        {
            if (LoadingLeftContainers != null)
                LoadingLeftContainers.IsBusy = false;
        }

        internal void ExitLoadingRightLocs()
        {
            if (LoadingRightLocs != null)
                LoadingRightLocs.IsBusy = false;
        }

        internal void ExitLoadingRightConts()
        {
            if (LoadingRightContainers != null)
                LoadingRightContainers.IsBusy = false;
        }

        internal void ExitLoadingRightLocsConts()
        {
            if (LoadingRightLocCont != null)
                LoadingRightLocCont.IsBusy = false;
        }

        /// <summary>
        /// Shows the settings dialog on a fresh Instance; on success saves it and reapplies it
        /// through ResetControl, which reads Instance again from the refreshed cache.
        /// </summary>
        public void Configure()
        {
            var settings = LayoutLocationsSettings.Instance;

            bool success = Sydevan.UI.Modal.Dialog.ShowDialog<LayoutLocationsSettings>("Configuration", settings, x => null, false);

            if (success)
            {
                settings.Save();
                ResetControl();
            }
        }

        /// <summary>
        /// Shows or collapses mode buttons by their flags, the shortcut buttons following the left
        /// flags. It then invokes the default left and right mode handlers, which set TypeFrom and
        /// TypeTo and rebuild the layout, so a reset discards the modes chosen before.
        /// </summary>
        private void ResetControl()
        {
            var settings = LayoutLocationsSettings.Instance;

            BtnLoc.Visibility = ButtonLocationsLeft.Visibility = settings.ShowLocationsLeft ? Visibility.Visible : Visibility.Collapsed;
            BtnContainer.Visibility = ButtonContainersLeft.Visibility = settings.ShowContainersLeft ? Visibility.Visible : Visibility.Collapsed;
            BtnProduct.Visibility = ButtonProductsLeft.Visibility = settings.ShowProductsLeft ? Visibility.Visible : Visibility.Collapsed;

            ButtonLocationsRight.Visibility = settings.ShowLocationsRight ? Visibility.Visible : Visibility.Collapsed;
            ButtonContainersRight.Visibility = settings.ShowContainersRight ? Visibility.Visible : Visibility.Collapsed;

            switch (settings.LeftPanelDefault)
            {
                case LayoutLocationsSettings.LeftPanelDefaults.None:
                    ButtonHideLeft_Click(null, null);
                    break;
                case LayoutLocationsSettings.LeftPanelDefaults.Product:
                    ButtonProductsLeft_Click(null, null);
                    break;
                case LayoutLocationsSettings.LeftPanelDefaults.Location:
                    ButtonLocationsLeft_Click(null, null);
                    break;
                case LayoutLocationsSettings.LeftPanelDefaults.Container:
                    ButtonContainersLeft_Click(null, null);
                    break;
            }

            switch (settings.RightPanelDefault)
            {
                case LayoutLocationsSettings.RightPanelDefaults.Location:
                    ButtonLocationsRight_Click(null, null);
                    break;
                case LayoutLocationsSettings.RightPanelDefaults.Container:
                    ButtonContainersRight_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// Shows LeftDiagram when the settings flag for the current source mode is true; no source
        /// always collapses it. Visible gets a 50-star width, collapsed 0, and the diagram strip
        /// stays shown only while either side's diagram is visible.
        /// </summary>
        private void RefreshLeftDiagram()
        {
            diagrams.Visibility = Visibility.Visible;

            if (TypeFrom == EditType.Nothing)
                LeftDiagram.Visibility = Visibility.Collapsed;

            if (TypeFrom == EditType.Product)
                LeftDiagram.Visibility = LayoutLocationsSettings.Instance.ShowProductsDiagram ? Visibility.Visible : Visibility.Collapsed;
            else if (TypeFrom == EditType.Location)
                LeftDiagram.Visibility = LayoutLocationsSettings.Instance.ShowLeftLocationsDiagram ? Visibility.Visible : Visibility.Collapsed;
            else if (TypeFrom == EditType.Container)
                LeftDiagram.Visibility = LayoutLocationsSettings.Instance.ShowLeftContainersDiagram ? Visibility.Visible : Visibility.Collapsed;

            if (LeftDiagram.Visibility == Visibility.Visible)
                LeftDiagram.ItemWidth = new GridLength(50, GridUnitType.Star);
            else
                LeftDiagram.ItemWidth = new GridLength(0);

            diagrams.Visibility = LeftDiagram.Visibility == Visibility.Visible || RightDiagram.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Right-side counterpart for Location and Container targets; any other target mode keeps
        /// the previous RightDiagram visibility.
        /// </summary>
        private void RefreshRightDiagram()
        {
            diagrams.Visibility = Visibility.Visible;
            RightDiagram.ItemWidth = new GridLength(50, GridUnitType.Star);

            if (TypeTo == EditType.Location)
                RightDiagram.Visibility = LayoutLocationsSettings.Instance.ShowRightLocationsDiagram ? Visibility.Visible : Visibility.Collapsed;
            else if (TypeTo == EditType.Container)
                RightDiagram.Visibility = LayoutLocationsSettings.Instance.ShowRightContainersDiagram ? Visibility.Visible : Visibility.Collapsed;

            if (RightDiagram.Visibility == Visibility.Visible)
                RightDiagram.ItemWidth = new GridLength(50, GridUnitType.Star);
            else
                RightDiagram.ItemWidth = new GridLength(0);

            diagrams.Visibility = LeftDiagram.Visibility == Visibility.Visible || RightDiagram.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
