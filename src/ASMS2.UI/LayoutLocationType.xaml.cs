/*
 * Provides a WPF screen for listing, creating, editing, printing and deleting locations, grouped
 * by location type. The constructor builds an ObjectEdit detail editor and a tabbed
 * MultiGridControl, adds apply, delete, bulk-delete and refresh buttons, and fills a nested create
 * menu from the cached location property sets. Selecting a grid row loads a fresh Location into
 * the editor's DataContext. The editor's DataContextChanged handler then shows or hides the editor
 * and rebuilds its print and preview menus from that location type's label settings.
 * SelectLocationType replaces the grid tabs with one tab per type in the chosen type's subtree,
 * and license events toggle IsEnabled on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Sydevan.Asms2.Localization;
using Sydevan.Asms2;
using Sydevan.UI;
using Sydevan.Data.Cache;
using Sydevan.Data.Business;
using Sydevan.SydevanLibrary.SydevanInfo;
using ASMS2.BO;
using ASMS2.Common;
using ASMS2.UI.Reports;
using Location = Sydevan.Asms2.Location;

namespace ASMS2.UI
{
    /// <summary>
    /// Interaction logic for LayoutLocationType.xaml
    /// </summary>
    public partial class LayoutLocationType : UserControl
    {
        /// <summary>
        /// Detail editor hosted in PanelDetails; its DataContext is the Location being edited, and
        /// setting it to null or to a non-Location hides the editor.
        /// </summary>
        ObjectEdit editor;
        DevExpress.Xpf.Bars.BarButtonItem buttonSave;
        DevExpress.Xpf.Bars.BarButtonItem buttonDelete;
        /// <summary>
        /// Tabbed grids of LocationView rows; its DataContext follows the selected row and drives
        /// what the editor shows.
        /// </summary>
        MultiGridControl grids;
        public LayoutLocationType()
        {
            // Any exception during setup is logged and swallowed, so every step after the failing
            // one (menus, handlers, license state) is skipped and the control stays only partly
            // wired.
            try
            {
                InitializeComponent();

                // The handler removes itself after its first run, so the diagram is built once
                // even if Loaded fires again.
                this.Loaded += new RoutedEventHandler(LayoutLocationType_Loaded);
                PanelDetails.Content = editor = new ObjectEdit();
                editor.DataContextChanged += new DependencyPropertyChangedEventHandler(Editor_DataContextChanged);
                //Create MultiGridControl
                gridLayout.Children.Add(grids = new MultiGridControl());

                CustomViewStorageType.Caption = Languages.GetLocalizedString("storage", "");
                // The Id is read before Save so that 0 identifies a location not yet stored; for
                // such an item the Id read again after saving and refreshing goes to
                // lastAddedValue, and newItemAdded is set for the grid control to use.
                buttonSave = editor.AddButton(Languages.GetLocalizedString("applyButton", ""), (object x) =>
                {
                    int id = ((Location)x).GetValue<int>("Id");
                    // If validation or saving throws, the refresh and new-item bookkeeping below
                    // do not run.
                    Context.Validate<BusinessEntity>(x).Save();
                    RefreshData();
                    
                    //Check if it is a new item
                    if (id == 0)
                    {
                        Location newLoc = (Location)x;
                        grids.lastAddedValue = newLoc.Id;
                        grids.newItemAdded = true;
                    }
                    return Languages.GetLocalizedString("saved", "");
                }, "Apply", false);

                // Deletes the location in the editor only after confirmation; cancelling returns
                // an empty message and changes nothing.
                buttonDelete = editor.AddButton(Languages.GetLocalizedString("deleteButton", ""), (object x) =>
                {
                    if (Utils.PromptForConfirmation("Delete Location", "Are you sure you want to delete this location?"))
                    {
                        Context.Validate<Asms2PersistentEntity>(x).Delete();
                        RefreshData();

                        return Languages.GetLocalizedString("deleted", "");
                    }

                    return "";
                }, "Delete", false);

                // Bulk delete works on the selected rows of the current tab only; an empty
                // selection or a declined prompt returns an empty message without touching data.
                grids.AddButton(Languages.GetLocalizedString("deleteChosen", ""), new Func<object, Sydevan.Data.UserMessage>(x =>
                {
                    var grid = grids.GetCurrentGrid();
                    var selIndex = grid.DataController.Selection.GetSelectedRows();
                    if (selIndex.Length > 0)
                    {
                        if (Utils.PromptForConfirmation("Delete Location?", $"Are you sure you want to delete {selIndex.Length} location(s)?"))
                        {
                            foreach (int i in selIndex)
                            {
                                LocationView row = grid.GetRow(i) as LocationView;
                                // Selected rows that are not LocationView instances are skipped.
                                if (row != null)
                                {
                                    // Deletion goes through a new Location that carries only the
                                    // row's Id and has rules enabled, rather than through a full
                                    // record loaded from the database.
                                    Location toDelete = Context.Create<Location>();
                                    toDelete.RulesEnabled = true;
                                    toDelete.Id = row.Id;
                                    toDelete.Delete();
                                }
                            }
                            // The grids are refreshed once, after every selected row has been
                            // deleted.
                            RefreshData();
                        }
                    }

                    return "";
                }), "Delete");

                grids.AddButton(Languages.GetLocalizedString("refreshButton", ""), new Func<object, Sydevan.Data.UserMessage>(x =>
                {
                    RefreshData();
                    return "Refreshed!";
                }), "Refresh");

                // Only Location-type property sets feed the create menu; its root is the first set
                // without a ParentId, and First throws when no such set exists, which ends setup
                // through the catch below.
                var sets = CacheFactory.Get<PropertySetTable>().Where(x => x.Type == PropertySetType.Location).ToList();

                var bSub = new DevExpress.Xpf.Bars.BarSubItem()
                {
                    Content = Languages.GetLocalizedString("createLocation", ""),
                    BarItemDisplayMode = DevExpress.Xpf.Bars.BarItemDisplayMode.ContentAndGlyph,
                    Glyph = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("Add", DevExpress.Utils.Design.ImageSize.Size16x16),
                    DataContext = sets.First(x => !x.ParentId.HasValue)
                };

                AddCreateLocationBarSubItems(bSub, sets);

                #region Searchbox and group by

                grids.AddBarSubItem(bSub);

                grids.AddSearchAndGroupButtons();

                #endregion

                // Row selection in the grids reaches the editor through this handler.
                grids.DataContextChanged += Grids_DataContextChanged;

                UIConfigurationOptions.InitializeLayoutManager(DockManagerLayoutGroupStorage);

                //Register methods
                ProductLicenseActivation.Default.CodeMeterFound += delegate
                {
                    // Dispatcher.Invoke runs ApplyLicense on the control's thread, because the
                    // license events may be raised on another thread and IsEnabled may only be set
                    // from the UI thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.ApplyLicense();
                    }));
                };

                ProductLicenseActivation.Default.CodeMeterLost += delegate
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.ApplyLicense();

                    }));
                };

                // Sets the initial enabled state; afterwards only the two license events change
                // it.
                ApplyLicense();
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Runs whenever the editor gets a new object. A null or non-Location hides the editor;
        /// otherwise the old print items are cleared and Print, Preview and, when there are several
        /// labels, a More menu are rebuilt. Every button captures this particular loc.
        /// </summary>
        private void Editor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var loc = editor.DataContext as Location;
            
            if (editor.DataContext == null || loc == null)
            {
                editor.Visibility = Visibility.Collapsed; return;
            }

            editor.Visibility = Visibility.Visible;

            if (editor.printOptions != null)
            {
                editor.printOptions.Items.Clear();
            }

            // Chooses the label by walking settings in Position order and taking the first whose
            // non-blank Condition evaluates to true for the location's values; only if none
            // matches is the setting flagged Default used. Example: position 1 evaluates false and
            // position 2 evaluates true, so label 2 prints even if label 1 is the default.
            editor.AddPrinterButton("Print", (object y) =>
            {
                List<LabelSetting> ls = DAL.DAL_LabelsReports.GetLabelSettings(loc.TypeId.Value, true);

                if (ls != null)
                {
                    foreach (var label in ls.OrderBy(x => x.Position).Where(x => !string.IsNullOrWhiteSpace(x.Condition)))
                    {
                        var condition = BO.Generic.ExtendedDataSet.Evaluator(label.Condition, loc.ToDictionary());

                        if (condition is bool && (bool)condition)
                        {
                            ReportManager rep = new ReportManager(label);
                            rep.Print(loc.TypeId.Value, loc.ToDictionary(), 1);
                            return "";
                        }
                    }

                    ReportManager reportManager = new ReportManager(ls.FirstOrDefault(x => x.Default));
                    reportManager.Print(loc.TypeId.Value, loc.ToDictionary(), 1);
                    return "";
                }



                // When no label settings are returned for the type, nothing is printed and an
                // empty message comes back.
                return "";
            }, "Print");

            // Uses the same selection rule as Print but opens the chosen label in print preview.
            editor.AddPrinterButton("Preview", (object y) =>
            {
                List<LabelSetting> ls = DAL.DAL_LabelsReports.GetLabelSettings(loc.TypeId.Value, true);

                if (ls != null)
                {
                    foreach (var label in ls.OrderBy(x => x.Position).Where(x => !string.IsNullOrWhiteSpace(x.Condition)))
                    {
                        var condition = BO.Generic.ExtendedDataSet.Evaluator(label.Condition, loc.ToDictionary());

                        if (condition is bool && (bool)condition)
                        {
                            ReportManager rep = new ReportManager(label);
                            rep.LaunchLabelInPrintPreview(loc.TypeId.Value, loc.ToDictionary(), 1);
                            return "";
                        }
                    }

                    ReportManager reportManager = new ReportManager(ls.FirstOrDefault(x => x.Default));
                    reportManager.LaunchLabelInPrintPreview(loc.TypeId.Value, loc.ToDictionary(), 1);
                    return "";
                }



                return "";
            }, "Preview");

            // Settings are fetched again here to build the explicit label chooser.
            var lsa = DAL.DAL_LabelsReports.GetLabelSettings(loc.TypeId.Value, true);
            
            
            // The More menu appears only with two or more label settings. Its entries use the
            // named label directly and skip condition evaluation.
            if (lsa != null && lsa.Count > 1)
            {
                DevExpress.Xpf.Bars.BarSubItem moreBarButton = new DevExpress.Xpf.Bars.BarSubItem()
                {
                    Content = Languages.GetLocalizedString("moreButton", ""),
                    BarItemDisplayMode = DevExpress.Xpf.Bars.BarItemDisplayMode.ContentAndGlyph
                };

                DevExpress.Xpf.Bars.BarSubItem moreOptionsBar = new DevExpress.Xpf.Bars.BarSubItem()
                {
                    Content = Languages.GetLocalizedString("printWithSelectButton", "")
                };

                moreBarButton.Items.Add(moreOptionsBar);

                foreach (LabelSetting ls in lsa)
                {
                    DevExpress.Xpf.Bars.BarButtonItem printBar = new DevExpress.Xpf.Bars.BarButtonItem()
                    {
                        Content = ls.Name
                    };

                    // Each handler captures its own ls, because a foreach variable is scoped per
                    // iteration in C#.
                    printBar.ItemClick += (s, l) =>
                    {
                        try
                        {
                            // Errors from printing are passed to
                            // ApplicationManager.ManageException so they do not escape the click
                            // handler.
                            ReportManager rep = new ReportManager(ls);
                            rep.Print(loc.TypeId.Value, loc.ToDictionary(), 1);
                        }
                        catch (Exception exc)
                        {
                            ApplicationManager.ManageException(exc);
                        }
                    };

                    moreOptionsBar.Items.Add(printBar);
                }




                // Mirrors the print submenu above, but each entry opens the label in print
                // preview.
                DevExpress.Xpf.Bars.BarSubItem previewOptBar = new DevExpress.Xpf.Bars.BarSubItem()
                {
                    Content = Languages.GetLocalizedString("previewWithSelectButton", "")
                };

                foreach (LabelSetting ls in lsa)
                {
                    DevExpress.Xpf.Bars.BarButtonItem printBar = new DevExpress.Xpf.Bars.BarButtonItem()
                    {
                        Content = ls.Name,
                        Tag = ls
                    };

                    printBar.ItemClick += (s, l) =>
                    {
                        try
                        {
                            ReportManager rep = new ReportManager(ls);
                            rep.LaunchLabelInPrintPreview(loc.TypeId.Value, loc.ToDictionary(), 1);
                        }
                        catch (Exception exc)
                        {
                            ApplicationManager.ManageException(exc);
                        }
                    };

                    previewOptBar.Items.Add(printBar);
                }
                moreBarButton.Items.Add(previewOptBar);

                editor.printOptions.Items.Add(moreBarButton);
            }
            
        }

        

        /// <summary>
        /// Builds the create menu depth-first beneath bsi, whose DataContext is the parent type.
        /// Children that have children of their own become submenus and are filled recursively,
        /// while leaf types become buttons. Example: root R with children A (which has child A1)
        /// and B gives R a submenu A holding button A1, plus a button B.
        /// </summary>
        private void AddCreateLocationBarSubItems(DevExpress.Xpf.Bars.BarSubItem bsi, List<PropertySetTable> loctypes)
        {
            try
            {
                var currentloctype = (PropertySetTable)bsi.DataContext;

                // A type with no children adds nothing, which ends the recursion for that branch.
                if (loctypes.Where(x => x.ParentId == currentloctype.Id).Count() > 0)
                {
                    foreach (PropertySetTable p in loctypes.Where(x => x.ParentId == currentloctype.Id))
                    {
                        if (loctypes.Where(x => x.ParentId == p.Id).Count() > 0)
                        {
                            var bsj = new DevExpress.Xpf.Bars.BarSubItem()
                            {
                                Content = p.Name,
                                BarItemDisplayMode = DevExpress.Xpf.Bars.BarItemDisplayMode.Content,
                                DataContext = p
                            };
                            // The set whose Id is 6 gets no click handler, so its item creates
                            // nothing.
                            if (p.Id != 6)
                                bsj.ItemClick += (s, e) => { CreateNewEntity(p); };
                            bsi.Items.Add(bsj);
                            AddCreateLocationBarSubItems(bsj, loctypes);
                        }
                        else
                        {
                            var bbi = new DevExpress.Xpf.Bars.BarButtonItem()
                            {
                                BarItemDisplayMode = DevExpress.Xpf.Bars.BarItemDisplayMode.Content,
                                Content = p.Name,
                                DataContext = p
                            };
                            if (p.Id != 6)
                                bbi.ItemClick += new DevExpress.Xpf.Bars.ItemClickEventHandler((s, e) => { CreateNewEntity(p); });
                            bsi.Items.Add(bbi);
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                // Errors while building the menu are shown through the main window and leave the
                // menu as built so far.
                ApplicationManager.MainWindow.ManageException(exc);
            }
        }

        /// <summary>
        /// Creates an empty entity for the chosen type and sets its TypeId. Assigning it to the
        /// editor raises Editor_DataContextChanged, which shows the editor and builds print options
        /// for that type.
        /// </summary>
        private void CreateNewEntity(PropertySetTable p)
        {
            var entity = p.CreateEntity(false) as Location;

            entity.TypeId = p.Id;

            editor.DataContext = entity;
        }

        /// <summary>
        /// Removing a newly constructed delegate works because delegate equality compares target
        /// and method. The editor starts hidden until a row or a type to create is picked.
        /// </summary>
        void LayoutLocationType_Loaded(object sender, RoutedEventArgs e)
        {
            CreateLocationTypesDiagram();

            this.Loaded -= new RoutedEventHandler(LayoutLocationType_Loaded);
            editor.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Loads the selected row's Location through a new Asms2DbContext, so the editor edits a
        /// full entity rather than the view row. If no Location matches, null is assigned and the
        /// editor hides; a non-null value that is not a LocationView leaves the editor unchanged.
        /// </summary>
        private void Grids_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                LocationView lview = e.NewValue as LocationView;
                if (lview != null)
                {
                    Location l = Asms2DbContext.CreateContext().Set<Location>().Where(x => x.Id == lview.Id).FirstOrDefault();
                    editor.DataContext = l;
                }
            }
            else
            {
                editor.DataContext = null;
            }
        }

        private void ApplyLicense()
        {
            // Enabled only when the LOC_NOOFLOC count is above zero and the LOC_ALLOWLOC module is
            // present.
            this.IsEnabled = (ApplicationManager.NofModule("LOC_NOOFLOC") > 0 && ApplicationManager.HasModule("LOC_ALLOWLOC"));
        }

        /// <summary>
        /// A null type only shows a warning and leaves the grids as they are. Otherwise the editor
        /// is cleared and the tabs are rebuilt.
        /// </summary>
        public void SelectLocationType(PropertySetTable selectedLocationType)
        {
            if (selectedLocationType == null)
            {
                ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("warningSelectLocationType", ""));
                return;
            }

            PanelMasterStorageType.Caption = Languages.GetLocalizedString("locationsOfType", "") + " " + selectedLocationType.Name;
            editor.DataContext = null;

            try
            {

                //Get list of children: if Factory is selected we want to show all his children
                var list = GetListIdOfChildren(selectedLocationType);

                // The selected type's own tab comes first, since the list starts with its Id, and
                // it lists locations of every type in the subtree; each other tab lists one type.
                // Example: type 1 with child types 2 and 3 gives list [1,2,3]; tab 1 shows TypeId
                // in {1,2,3}, and tabs 2 and 3 show their own. Queries run later, when the grids
                // load or refresh.
                if (list != null)
                {
                    // Old tabs are removed first so tabs from a previous selection do not remain.
                    grids.documentGroup.Clear();

                    foreach (int locationTypeId in list)
                    {
                        PropertySetTable pset = CacheFactory.Get<PropertySetTable>().FirstOrDefault(x => x.Id == locationTypeId);
                        if (locationTypeId != selectedLocationType.Id) //for showing it alone
                        {
                            grids.AddGrid(pset.Name, () =>
                            {
                                return Context.CreateQuery<Location, LocationView>().Where(x => x.TypeId == locationTypeId).ToList();
                            }, "GridLocations_" + pset.Name, true, null);
                        }
                        else
                        {
                            grids.AddGrid(pset.Name, () =>
                            {
                                return Context.CreateQuery<Location, LocationView>().Where(x => list.Contains(x.TypeId.Value)).ToList();
                            }, "GridLocationsMaster_" + pset.Name, true, null);
                        }
                    }
                    
                }
            }
            catch (Exception exx)
            {
                ApplicationManager.ManageException(exx);
            }
        }

        /// <summary>
        /// Returns the type's Id followed by its descendants' Ids in depth-first pre-order. Child
        /// Ids come from cached PropertySetSets rows whose Id equals the parent's; the child sets
        /// themselves are read from the thread's context. A type reachable through two parents
        /// appears twice, and therefore gets two tabs.
        /// </summary>
        private List<int> GetListIdOfChildren(PropertySetTable selectedLocationType)
        {

            List<int> list = new List<int>();
            list.Add(selectedLocationType.Id);

            List<int> childIds = CacheFactory.Get<PropertySetSets>().Where(x => x.Id == selectedLocationType.Id).Select(x => x.ChildId).ToList();

            foreach (PropertySetTable p in Asms2DbContext.GetThreadContext().Set<PropertySetTable>().Where(x => childIds.Contains(x.Id)))
            {
                // Concat plus ToList builds a new list at each step, appending the child's whole
                // subtree after everything collected so far.
                list = list.Concat(GetListIdOfChildren(p)).ToList();
            }

            return list;
        }

        /// <summary>
        /// Re-runs the query of every grid tab; selectedLocationId plays no part in this.
        /// </summary>
        public void RefreshData(int selectedLocationId = 0)
        {
            grids.RefreshAll();
        }

        /// <summary>
        /// Hosts a PanelLocationTypesDiagram that receives this control, and reports construction
        /// errors through ApplicationManager.ManageException.
        /// </summary>
        public void CreateLocationTypesDiagram()
        {

            try
            {

                PanelLocationTypesDiagram panel = new PanelLocationTypesDiagram(this, false, false);

                CustomViewStorageType.Content = panel;

            }
            catch (Exception exc)
            {
                ApplicationManager.ManageException(exc);
            }
        }

        
    }
}
