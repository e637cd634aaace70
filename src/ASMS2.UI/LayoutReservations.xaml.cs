/*
 * Builds a reservations screen with a docked multi-grid on the left and an object editor on the
 * right. The grids list reservations, projects and one grid per product type. Selecting a row
 * changes the grids' DataContext, and Grids_DataContextChanged turns it into a freshly found
 * Project or Reservation for the editor. The editor's Apply, Delete and Copy buttons persist that
 * entity and then refresh every grid, while grid toolbar buttons delete selected rows, refresh,
 * add a project, complete a reservation and open reports. Grids are built on the first Loaded
 * event; later Loaded events refresh data. The static CreateReservation opens a dialog that can
 * check stock availability before saving.
 */
using DevExpress.Mvvm;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Data;
using Sydevan.Asms2;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Reservations;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;
using Sydevan.UI;
using Sydevan.UI.Modal;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using ASMS2.UI.Reports;

namespace ASMS2.UI
{


    public partial class LayoutReservations
    {
        private ObjectEdit editor;
        private BarButtonItem buttonSave;
        private BarButtonItem buttonDelete;
        private BarButtonItem buttonCopy;
        private MultiGridControl grids;
        /// <summary>
        /// Sub-menu of report entries, filled by CreateReportsButton and placed on the grid toolbar
        /// in the constructor.
        /// </summary>
        BarSubItem reportsButton = new BarSubItem();
        public LayoutReservations()
        {
            InitializeComponent();
            rightSide.Caption = Languages.GetLocalizedString("properties", "");
            leftSide.Caption = Languages.GetLocalizedString("reservations", "");

            // The editor is both the right panel's content and the owner of the Apply, Delete and
            // Copy buttons; its DataContext is the entity those buttons act on.
            rightSide.Content = editor = new ObjectEdit();

            gridLayout.Children.Add(grids = new MultiGridControl());


            // A selected row reaches this page as a DataContext change on the grid control, and
            // the handler maps it to an entity for the editor.
            grids.DataContextChanged += Grids_DataContextChanged;

            // Apply validates and saves the edited entity, then refreshes all grids; the returned
            // localized text is the status shown for the action.
            buttonSave = editor.AddButton(Languages.GetLocalizedString("applyButton", ""), x =>
            {
                int Id = -1;
                if (x is Project testProject)
                {
                    Id = testProject.Id;
                }

                Context.Validate<BusinessEntity>(x).Save();

                RefreshProjects();

                // The active document panel is the grid tab in front; its caption is compared with
                // the same localized "projects" string that CreateGrids uses as the projects grid
                // title.
                var panel = grids.documentGroup.Items.OfType<DevExpress.Xpf.Docking.DocumentPanel>().Where(y => y.IsActive).FirstOrDefault();
                if (Id == 0) //New one
                {
                    var neww = Asms2DbContext.GetThreadContext().Set<Project>().ToList().LastOrDefault();
                }

                // When a Project is saved from the projects tab, its Id is recorded on the grid
                // control through newItemAdded and lastAddedValue after the refresh.
                if (panel.Caption.ToString() == Languages.GetLocalizedString("projects", "") && x as Project != null)
                {
                    grids.newItemAdded = true;
                    grids.lastAddedValue = (x as Project).Id;
                }
                return Languages.GetLocalizedString("saved", "");
            }, "Apply");


            // Delete validates the entity as a persistent entity, removes it and refreshes all
            // grids.
            buttonDelete = editor.AddButton(Languages.GetLocalizedString("deleteButton", ""), x =>
            {
                Context.Validate<Asms2PersistentEntity>(x).Delete();

                RefreshProjects();
                return Languages.GetLocalizedString("deleted", "");
            }, "Delete");


            // Copy saves a new copy of the edited entity; the editor's DataContext is not switched
            // to the copy here, so it keeps showing the original.
            buttonCopy = editor.AddButton(Languages.GetLocalizedString("copyButton", ""), x =>
            {
                var copy = (x as BusinessEntity).Copy();

                Context.Validate<BusinessEntity>(copy).Save();
                var panel = grids.documentGroup.Items.OfType<DevExpress.Xpf.Docking.DocumentPanel>().Where(y => y.IsActive).FirstOrDefault();

                RefreshProjects();
                // Same project-tab check as Apply, but recording the Id of the saved copy.
                if (panel.Caption.ToString() == Languages.GetLocalizedString("projects", "") && copy as Project != null)
                {
                    grids.newItemAdded = true;
                    grids.lastAddedValue = (copy as Project).Id;
                }
                return Languages.GetLocalizedString("copied", "");
            }, "Copy");

            // The Copy button is enabled only while the editor's DataContext is a Project;
            // FallbackValue keeps it disabled when the binding yields no value.
            Binding b = new Binding("DataContext");
            b.Source = editor;
            b.FallbackValue = false;
            b.Converter = OneWayConverters.TrueWhenTypeIs<Project>();
            buttonCopy.SetBinding(IsEnabledProperty, b);

            CreateReportsButton();
            grids.AddBarSubItem(reportsButton);

            // Deletes every selected row of the current grid by mapping each row's view type to
            // its entity by Id, searching the loaded set in memory.
            grids.AddButton(Languages.GetLocalizedString("deleteChosen", ""), x =>
            {
                var grid = grids.GetCurrentGrid();
                foreach (int i in grid.DataController.Selection.GetSelectedRows())
                {
                    // Each row has its own try block, so a failing row is reported and the loop
                    // goes on to the next; the grids are refreshed once after the loop.
                    try
                    {
                        var item = grid.GetRow(i);
                        ProjectView project = item as ProjectView;
                        ReservationView reservationView = item as ReservationView;
                        ReservationView2 rview2 = item as ReservationView2;
                        object o = null;
                        if (project != null)
                        {
                            o = Asms2DbContext.GetThreadContext().Set<Project>().ToList().FirstOrDefault(y => y.Id == project.Id);
                        }
                        if (reservationView != null)
                        {
                            o = Asms2DbContext.GetThreadContext().Set<Reservation>().ToList().FirstOrDefault(y => y.Id == reservationView.Id);
                        }
                        if (rview2 != null)
                        {
                            o = Asms2DbContext.GetThreadContext().Set<Reservation>().ToList().FirstOrDefault(y => y.Id == rview2.Id);
                        }
                        Context.Validate<Asms2PersistentEntity>(o).Delete();

                    }
                    catch (Exception ex)
                    {
                        WpfHelpers.ProcessException(ex);
                    }
                }
                RefreshProjects();
                return "";
            },
            "Delete");

            grids.AddButton(Languages.GetLocalizedString("refreshButton", ""), x =>
            {
                grids.RefreshAll();
                return UserMessage.OK(Languages.GetLocalizedString("dataRefreshed", ""));
            }, "Refresh");

            // Puts a new, unsaved Project into the editor; it is persisted only when Apply is
            // pressed.
            grids.AddButton(Languages.GetLocalizedString("addProjectButton", ""), x =>
            {
                editor.DataContext = Context.Create<Project>();
                return (string)null;
            }, "Add" );


            Loaded += LayoutReservations_Loaded;
            UIConfigurationOptions.InitializeLayoutManager(DockManagerLayoutGroupReservations);

        }


        private void LayoutReservations_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the grids are created only once, while later Loaded events
            // go to LayoutReservations_Loaded1, which only refreshes data.
            Loaded -= LayoutReservations_Loaded;
            CreateGrids();
            Loaded += LayoutReservations_Loaded1;
        }

        private void LayoutReservations_Loaded1(object sender, RoutedEventArgs e)
        {
            RefreshProjects();
            if (upToDate == false)
            {
                CreateReportsButton();
            }
        }





        /// <summary>
        /// Context.Find loads the persistent entity by the row's Id, so the editor edits the stored
        /// Project or Reservation rather than the read-only view row; a null or unrecognized value
        /// clears the editor.
        /// </summary>
        private void Grids_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var p = e.NewValue as ProjectView;
                if (p != null)
                {
                    editor.DataContext = Context.Find<Project>(p.Id);
                }
                else
                {
                    var r = e.NewValue as ReservationView;
                    if (r != null)
                    {
                        editor.DataContext = Context.Find<Reservation>(r.Id);
                    }
                    else
                    {
                        var r1 = e.NewValue as ReservationView2;
                        if (r1 != null)
                        {
                            editor.DataContext = Context.Find<Reservation>(r1.Id);
                        }
                        else
                        {
                            editor.DataContext = null;
                        }
                    }
                }
            }
            else
            {
                editor.DataContext = null;
            }
        }

        /// <summary>
        /// Set to true by CreateReportsButton once the menu has been filled.
        /// </summary>
        bool upToDate = false;
        /// <summary>
        /// Rebuilds the menu from scratch by clearing it, then adding one entry per cached report
        /// that is not a label, has a report source and belongs to the SalesReservation property
        /// set.
        /// </summary>
        private void CreateReportsButton()
        {
            reportsButton.Content = "Reports";
            reportsButton.Items.Clear();
            PropertySetTable propertySet = PropertySetTable.GetCustomPropertySet(PropertySetType.SalesReservation);
            foreach (var r in CacheFactory.Get<Sydevan.Asms2.Reports.Report>().Where(x => x.IsLabel == false && !string.IsNullOrWhiteSpace(x.ReportSource) && x.PropSetId == propertySet.Id))
            {
                BarButtonItem bb = new BarButtonItem();
                bb.Content = r.Name;
                bb.ItemClick += async (s, e) =>
                {
                    // The short await yields to the dispatcher so the wait cursor can show before
                    // the report work runs on the UI thread.
                    Cursor = Cursors.Wait;
                    await System.Threading.Tasks.Task.Delay(100);
                    try
                    {
                        object o = grids.GetCurrentGrid().CurrentItem;
                        ProjectView project = o as ProjectView;
                        ReservationView reservationView = o as ReservationView;
                        ReservationView2 r1 = o as ReservationView2;
                        // A project row gives its own Id, and reservation rows give their
                        // ProjectId; for example, a reservation row with ProjectId 12 prints
                        // project 12. No current row or another row type leaves it null and raises
                        // the warning.
                        int? chosenId = project?.Id ?? reservationView?.ProjectId ?? r1?.ProjectId;
                        if (chosenId.HasValue == false)
                        {
                            throw new Sydevan.Data.WarningException("Please select a single row from the grid");
                        }
                        var reservations = new Project[] { Asms2DbContext.GetThreadContext().Find<Project>(chosenId) };
                        // The report is reloaded from the thread's db context by the cached
                        // entry's Id; Single throws unless exactly one match exists.
                        var reportResult = Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Reports.Report>().Single(x => x.Id == r.Id);
                        ReportManager manager = new ReportManager(new ReportManager.ReportDesignObjects { rep = reportResult });
                        manager.LaunchReportInPrintPreview(reservations);
                    }
                    catch (Exception ex)
                    {
                        WpfHelpers.ProcessException(ex);
                    }
                    finally
                    {
                        // The finally block restores the arrow cursor whether the report opened or
                        // failed.
                        Cursor = Cursors.Arrow;
                    }
                };
                reportsButton.Items.Add(bb);
            }
            upToDate = true;
        }



        /// <summary>
        /// The reservations and projects grids are added at once, and product types are then read
        /// on a background task. After that, one grid per type is added in name order, keyed
        /// "GridReservations_" plus the type name.
        /// </summary>
        private async void CreateGrids()
        {
            grids.AddGrid(Languages.GetLocalizedString("reservations", ""), () => Asms2DbContext.GetThreadContext().CustomView<ReservationView2>().ToLocalList(), "GridReservations", true, "ProjectName");
            grids.AddGrid(Languages.GetLocalizedString("projects", ""), () => Context.CreateQuery<Project, ProjectView>().ToLocalList(), "GridProjects", true);

            grids.AddButton("Complete", CompleteProject, "Edit");

            grids.AddSearchAndGroupButtons();
            var productTypes = await System.Threading.Tasks.Task.Run(() => ReservationView.GetProductTypes());
            foreach (var pType in productTypes.OrderBy(x => x.Name))
            {
                grids.AddGrid(pType.Name, () => ReservationView.CreateQuery(pType.Id).ToLocalList(), "GridReservations_" + pType.Name, true);
            }
        }


        /// <summary>
        /// Receives the current grid row and prefills a ProjectCompletion from it. A project row
        /// sets only ProjectId, while reservation rows also set the product and the remaining
        /// quantity; for example, Quantity 10 with UsedQuantity 4 gives 6. With no row, a warning
        /// is returned instead.
        /// </summary>
        private UserMessage CompleteProject(object arg)
        {
            if (arg == null)
            {
                return UserMessage.Warning("Please select a line from the grid");
            }
            ProjectCompletion edit = Context.Create<ProjectCompletion>();

            if (arg is ProjectView projectView)
            {
                edit.ProjectId = projectView.Id;
            }
            else if (arg is ReservationView reservationView)
            {
                edit.ProjectId = reservationView.ProjectId;
                edit.Product = reservationView.ProductId;
                edit.Quantity = reservationView.Quantity - reservationView.UsedQuantity;
            }
            else if (arg is ReservationView2 reservationView2)
            {
                edit.ProjectId = reservationView2.ProjectId;
                edit.Product = reservationView2.ProductId;
                edit.Quantity = reservationView2.Quantity - reservationView2.UsedQuantity;
            }
            // Validation errors from IDataErrorInfo are thrown so the dialog does not save. With
            // RemoveStock set, the stock is moved out with the project Id as reference; otherwise
            // a reservation with the negated quantity is saved, so completing 6 saves -6.
            Dialog.ShowDialog("Complete Reservation", new Controls.ProjectCompletionControl(edit), edit, x =>
            {
                string result = ((IDataErrorInfo)x).Error;
                if (!string.IsNullOrWhiteSpace(result))
                {
                    throw new Exception(result);
                }
                if (x.RemoveStock == true)
                {
                    ASMS2.BL.Movements.MoveOut(x.Product, 0, x.Location, ApplicationManager.UserName, x.Quantity, x.ProjectId.ToString());
                    result = "The reservation was completed";
                }
                else
                {
                    var r = Context.Create<CreateReservation>();
                    r.ProjectId = x.ProjectId;
                    r.ProductId = x.Product;
                    r.Quantity = -x.Quantity;
                    r.Save();
                    result = "The reservation was deleted";
                }
                // After each completion the product list is reloaded and Product and Location are
                // reset to 0.
                edit.RefreshProducts();
                edit.Product = 0;
                edit.Location = 0;
                return result;
            }, true);
            // The grids are refreshed once the dialog has returned.
            grids.RefreshAll();
            return (string)null;
        }



        /// <summary>
        /// Any nonzero productId or projectId is prefilled and locked in the dialog. The method
        /// returns the dialog's result, or false after reporting an exception.
        /// </summary>
        public static bool CreateReservation(int productId = 0, int projectId = 0)
        {
            try
            {
                CreateReservation r = Context.Create<CreateReservation>();
                r.IsProjectReadOnly = projectId > 0;
                r.IsProductReadOnly = productId > 0;
                r.ProjectId = projectId;
                r.ProductId = productId;

                bool res = Dialog.ShowDialog(Languages.GetLocalizedString("createReservation", ""), r, x =>
                {
                    // Only products whose P253_SheetNoLimit_Code value is "2" are checked against
                    // availability. For example, 3 available against 5 wanted asks for
                    // confirmation, and declining throws to abort the save.
                    if (Asms2DbContext.GetThreadContext().Find<Product>(x.ProductId).GetValue("P253_SheetNoLimit_Code", false, "0") == "2")
                    {
                        int wanted = x.Quantity;
                        var avail = Sydevan.Asms2.ItemLocation.ItemLocationView.GetAvailability(x.ProductId);
                        if (avail.Available < wanted)
                        {
                            var msg = avail.Available <= 0 ?
                                $"There are no parts available, please confirm reserving {wanted} parts." :
                                $"There are {avail.Available} parts available, please confirm reserving {wanted} parts.";
                            if (Utils.PromptForConfirmation("Reservations", msg))
                            {
                                x.Save();
                                return Languages.GetLocalizedString("createdNewReservation", "");
                            }
                            else
                            {
                                throw new Exception("Cancelled");
                            }
                        }
                    }
                    x.Save();
                    return Languages.GetLocalizedString("createdNewReservation", "");
                });
                return res;
            }
            catch (Exception ex)
            {
                WpfHelpers.ProcessException(ex);
                return false;
            }
        }

        /// <summary>
        /// All grids are refreshed, not only the projects grid.
        /// </summary>
        private void RefreshProjects()
        {
            grids.RefreshAll();
        }
    }
}
