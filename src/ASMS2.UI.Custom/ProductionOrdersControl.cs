/*
 * Builds a configurable production-order workspace: a production-order grid on top and, below it,
 * tabs for assigning parts to the selected order and for browsing its layouts and layout items.
 * Which panels, buttons and editors appear depends on a settings object stored as JSON in a
 * configuration record. Pressing F2 opens a dialog for those settings, saves them and rebuilds the
 * whole control. Selecting an order sets filter strings on the assigned-parts and layouts grids,
 * and selecting a layout filters the layout-items grid and loads the editor. Assign and Unassign
 * move parts between the unassigned and assigned grids, with the database work on a worker thread
 * while the grids are disabled.
 */
using Sydevan.Asms2;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.Localization;
using Sydevan.Asms2.Production;
using Sydevan.Asms2.Reports;
using Sydevan.Asms2.Settings;
using Sydevan.Asms2.Optimizer;
using Sydevan.Data;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;
using Sydevan.Data.Metadata;
using Sydevan.UI;
using Sydevan.UI.Modal;
using ASMS2.UI.Reports;
using DevExpress.Data;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ASMS2.UI.Custom
{
	/// <summary>
	/// Hosts the whole workspace as its Content. All child panels and their event wiring are
	/// rebuilt by ResetControl, so no state survives a reconfiguration except what the grids
	/// reload.
	/// </summary>
	public class ProductionOrdersControl : UserControl
	{
		public ProductionOrdersControl()
		{
			// Builds the layout right away from the stored settings.
			ResetControl();
		}

		/// <summary>
		/// Root docking manager. ResetControl replaces it together with Content, so every grid and
		/// handler built for it is discarded on reconfiguration.
		/// </summary>
		private DockLayoutManager docking;

		/// <summary>
		/// Reads a fresh settings snapshot and builds panels top to bottom: the orders grid first,
		/// then the tab panel. The orders grid must exist before the lower grids are built, because
		/// they subscribe to its SelectionChanged to get their filters; when ShowGrid is off,
		/// pogrid stays null.
		/// </summary>
		private void ResetControl()
        {
			// Instance deserializes a new object on every read, so this snapshot is what every
			// handler below captures until the next rebuild.
			var settings = ProductionOrdersControlSettings.Instance;

			Content = docking = new DockLayoutManager();
			docking.LayoutRoot = new LayoutGroup()
			{
				Orientation = System.Windows.Controls.Orientation.Vertical
			};

			// Stays null when the orders grid is hidden. Code further down checks this before
			// wiring order-based filters.
			MultiGridEditor pogrid = null;
			if (settings.ShowGrid)
			{
				var ordersPanel = new LayoutPanel()
				{
					AllowHide = false,
					AllowClose = false,
					ShowCaption = false,
					ItemHeight = new GridLength(100, GridUnitType.Star)
				};
				docking.LayoutRoot.Items.Add(ordersPanel);
				ordersPanel.Content = pogrid = new MultiGridEditor();
				pogrid.SingleGridCaption = Languages.GetLocalizedString("productionOrders");

				if (settings.ShowOptimizeButton)
				{
					BarButtonItem optimizeButton = null;
					// The lambda refers to optimizeButton, so the variable is declared first and
					// assigned here; it is only used after AddButton has returned.
					optimizeButton = pogrid.AddButton(Languages.GetLocalizedString("optimize"), async x =>
					{
						// Disabled for the whole run so the operation can't be started twice. The
						// finally block always re-enables it, even after a handled failure.
						optimizeButton.IsEnabled = false;
						try
						{
							// Pending edits are saved before the current order is read and
							// checked.
							await pogrid.Save(false);
							var cur = (ProductionOrder)pogrid.CurrentItem;
							// An order with no assigned components only gets a warning. An order
							// whose status is already COWIN_OPTIMIZED also gets a warning instead
							// of running again.
							if (cur.HasAssignedComponents())
							{
								if (cur.StatusId != (int)ProductionOrder.Status.COWIN_OPTIMIZED)
								{
									// Runs on a worker thread so the UI stays responsive while
									// Cowin.OptimizeProductionOrder works on the order's Id.
									await Task.Run(() =>
									{
										Cowin.OptimizeProductionOrder(cur.Id);
									});
								}
								else
								{
									ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("chosenPOAlreadyOptimized"));
								}
							}
							else
							{
								ApplicationManager.MainWindow.ShowWarning(Languages.GetLocalizedString("chosenPOIsEmpty"));
							}
						}
						catch (Exception ex)
						{
							WpfHelpers.ProcessException(ex);
						}
						finally
						{
							optimizeButton.IsEnabled = true;
						}
						return (string)null;
					}, "Refresh");

					// Starts disabled and is enabled only while the selected row is a
					// ProductionOrder. A null or other selection disables it again.
					optimizeButton.IsEnabled = false;
					pogrid.SelectionChanged += (s, e) =>
					{
						optimizeButton.IsEnabled = e is ProductionOrder;
					};
				}

				var reportsMenu = new BarSubItem();
				reportsMenu.Content = "Reports";
				reportsMenu.Items.Clear();
				// Single throws unless exactly one production-order property set is cached.
				// Because nothing catches it here, building the control depends on that.
				var productionOrderSet = CacheFactory.Get<PropertySetTable>().Single(x => x.Type == PropertySetType.ProductionOrder);
				// Lists only non-label reports that have a report source and belong to the
				// production-order property set. Each one becomes a menu entry.
				foreach (var r in CacheFactory.Get<Sydevan.Asms2.Reports.Report>()
                    .Where(x => x.IsLabel == false && !string.IsNullOrWhiteSpace(x.ReportSource) && x.PropSetId == productionOrderSet.Id))
				{
					// The cached report this entry's handler captures. Only its Id is used when
					// the entry is clicked.
					var rep = r;
					var bbi = new BarButtonItem();
					bbi.Content = r.Name;
					bbi.ItemClick += async (s, e) =>
					{
						// Wait cursor during report generation. The finally block always restores
						// the arrow cursor.
						Cursor = Cursors.Wait;
						// Yields to the dispatcher briefly so the cursor change can show before
						// the report work begins.
						await Task.Delay(100);
						try
						{
							var currentGrid = pogrid.GetCurrentGrid();
							IList preview = null;
							// A focused group row means "print the whole group": the loop collects
							// data rows from the next visible index onward until GetRow returns
							// something that isn't a BusinessEntity. For example, a group at
							// visible index 3 with data rows at 4, 5 and 6 and another group at 7
							// yields those three rows.
							if (currentGrid.IsGroupRowHandle(currentGrid.View.FocusedRowHandle))
							{
								int row = currentGrid.GetRowVisibleIndexByHandle(currentGrid.View.FocusedRowHandle) + 1;
								preview = new List<BusinessEntity>();

								while (currentGrid.GetRow(currentGrid.GetRowHandleByVisibleIndex(row)) is BusinessEntity pp)
								{
									preview.Add(pp);
									row++;
								}
							}
							else
							{
								// Otherwise the multi-row selection wins, then the single current
								// row. With neither, the thrown exception is shown through the
								// catch below.
								if (currentGrid.SelectedItems?.Count > 0)
								{
									preview = currentGrid.SelectedItems;
								}
								else if (currentGrid.CurrentItem != null)
								{
									preview = new List<BusinessEntity> { (BusinessEntity)currentGrid.CurrentItem };
								}
								else
								{
									throw new Exception("No selection");
								}
							}

							// Reloads the report by Id from the thread's context rather than using
							// the cached instance. Single throws if the report no longer exists.
							var report = Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Reports.Report>().Single(x => x.Id == rep.Id);
							ReportManager reportManager = new ReportManager(new ReportManager.ReportDesignObjects()
							{
								rep = report
							});

							reportManager.LaunchReportInPrintPreview(preview);
						}
						catch(Exception ex) 
						{
							WpfHelpers.ProcessException(ex);
						}
						finally 
						{
							Cursor = Cursors.Arrow;
						}
					};

					reportsMenu.Items.Add(bbi);
				}

				pogrid.AddBarSubItem(reportsMenu);
				pogrid.AddRefreshButton();
				pogrid.AddDeleteButton();
				pogrid.AddApplyButton();
				pogrid.AddRowCountLabel();
				pogrid.AllowGridViewsCustomization = true;
				pogrid.GridViewLayoutsKey = "GridViews_ProductionOrders";
				// The orders grid reads production orders straight from the thread's database
				// context.
				pogrid.Factory = () => Asms2DbContext.GetThreadContext().Set<ProductionOrder>();
			}

			// The tab panel is created only if at least one of its two sections is enabled.
			if (settings.ShowAssignComponentsGrids || settings.ShowLayoutsGrid)
			{
				var tabsPanel = new LayoutPanel()
				{
					AllowHide = false,
					AllowClose = false,
					ShowCaption = false,
					ItemHeight = new GridLength(100, GridUnitType.Star)
				};
				docking.LayoutRoot.Items.Add(tabsPanel);

				var tabControl = new DXTabControl()
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0)
				};

				tabsPanel.Content = tabControl;

				if (settings.ShowAssignComponentsGrids)
				{
					var partsTab = new DXTabItem()
					{
						Margin = new Thickness(0)
					};
                    partsTab.Header = "Parts";
					tabControl.Items.Add(partsTab);
					var partsGroup = new LayoutGroup()
					{
						Orientation = System.Windows.Controls.Orientation.Horizontal
					};
					partsTab.Content = partsGroup;

					var unassignedPanel = new LayoutPanel()
					{
						AllowHide = false,
						AllowClose = false,
						ShowCaption = false,
						ItemWidth = new GridLength(100, GridUnitType.Star)
					};
					partsGroup.Items.Add(unassignedPanel);
					// Both grids are created before either is configured, because each grid's drop
					// handler needs the other grid.
					var unassignedGrid = new MultiGridEditor() { AllowDragDrop = true };
					var assignedGrid = new MultiGridEditor() { AllowDragDrop = true };

					unassignedGrid.SingleGridCaption = Languages.GetLocalizedString("unassignedParts");
					unassignedGrid.IsReadOnly = true;
					// Read-only list of components not yet assigned to any order, as supplied by
					// ComponentView.GetUnassignedComponents.
					unassignedGrid.Factory = () => ComponentView.GetUnassignedComponents();
					unassignedGrid.AddRefreshButton();
					unassignedGrid.AddRowCountLabel();
					unassignedGrid.AllowGridViewsCustomization = true;
					unassignedGrid.GridViewLayoutsKey = "GridViews_UnassignedParts";
					// Dropping assigned rows back on the unassigned grid unassigns them from the
					// selected order.
					unassignedGrid.HandleDrop += rows =>
					{
						Unassign(pogrid, assignedGrid, unassignedGrid, rows);
					};

					// Accepts a drop only while an order is selected and only if the dragged rows
					// include AssignedComponentView rows, meaning rows dragged from the assigned
					// grid.
					unassignedGrid.QueryAllowDrop += rows =>
					{
						return pogrid.SelectedId.HasValue && rows.OfType<AssignedComponentView>().Any();
					};

					unassignedPanel.Content = unassignedGrid;

					// Each button stays null when its setting is off. Click handlers are attached
					// later only to buttons that exist.
					Button bRight = null;
					Button bRightPlus = null;
					Button bLeft = null;
					Button bLeftPlus = null;

					if (settings.ShowButtons)
					{
						// Fixed 60-unit column between the two grids with two equal star rows. The
						// right-arrow buttons stack at the top of the first row and the left-arrow
						// buttons at the bottom of the second.
						var grid = new Grid();

						var buttonsPanel = new LayoutPanel()
						{
							AllowHide = false,
							AllowClose = false,
							ShowCaption = false,
							AllowSizing = false,
							ItemWidth = new GridLength(60)
						};
						partsGroup.Items.Add(buttonsPanel);
						buttonsPanel.Content = grid;

						grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100, GridUnitType.Star) });
						grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100, GridUnitType.Star) });

						var buttons = new StackPanel();
						buttons.VerticalAlignment = VerticalAlignment.Top;
						buttons.Orientation = System.Windows.Controls.Orientation.Vertical;

						if (settings.ShowRightButton)
						{
							bRight = new Button();
							bRight.Cursor = Cursors.Hand;
							bRight.Margin = new Thickness(10, 10, 10, 0);
							bRight.Content = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Arrow_right.png")) };
							buttons.Children.Add(bRight);
						}

						if (settings.ShowRightPlusButton)
						{
							bRightPlus = new Button();
							bRightPlus.Cursor = Cursors.Hand;
							bRightPlus.Margin = new Thickness(10, 10, 10, 0);
							bRightPlus.Content = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Arrow_right_plus.png")) };
							buttons.Children.Add(bRightPlus);
						}

						grid.Children.Add(buttons);

						buttons = new StackPanel();
						buttons.VerticalAlignment = VerticalAlignment.Bottom;
						buttons.Orientation = System.Windows.Controls.Orientation.Vertical;
						Grid.SetRow(buttons, 1);
						if (settings.ShowLeftButton)
						{
							bLeft = new Button();
							bLeft.Cursor = Cursors.Hand;
							bLeft.Margin = new Thickness(10, 0, 10, 10);
							bLeft.Content = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Arrow_left.png")) };
							buttons.Children.Add(bLeft);
						}

						if (settings.ShowLeftPlusButton)
						{
							bLeftPlus = new Button();
							bLeftPlus.Cursor = Cursors.Hand;
							bLeftPlus.Margin = new Thickness(10, 0, 10, 10);
							bLeftPlus.Content = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Arrow_left_plus.png")) };
							buttons.Children.Add(bLeftPlus);
						}

						grid.Children.Add(buttons);
					}

					var assignedPanel = new LayoutPanel()
					{
						AllowHide = false,
						AllowClose = false,
						ShowCaption = false,
						ItemWidth = new GridLength(100, GridUnitType.Star)
					};
					partsGroup.Items.Add(assignedPanel);
					
					
					assignedGrid.SingleGridCaption = Languages.GetLocalizedString("assignedParts");
					assignedGrid.IsReadOnly = true;
					// The filter string "False" keeps the grid empty until an order is selected.
					assignedGrid.Filter = "False";
					assignedGrid.Factory = () => AssignedComponentView.GetAssignedComponents();
					// Follows the order selection: selecting order 42 sets the filter to
					// "ProductionOrderId=42", and clearing the selection goes back to "False".
					pogrid.SelectionChanged += (s, e) => assignedGrid.Filter = e == null ? "False" : "ProductionOrderId=" + e.GetValue<int>("Id");
					assignedGrid.AddRefreshButton();
					assignedGrid.AddRowCountLabel();
					assignedGrid.AllowGridViewsCustomization = true;
					assignedGrid.GridViewLayoutsKey = "GridViews_AssignedParts";
					assignedPanel.Content = assignedGrid;

					// Mirror of the unassigned grid's rule: only ComponentView rows from the
					// unassigned grid can be dropped here, and only while an order is selected.
					assignedGrid.QueryAllowDrop += rows =>
					{
						return pogrid.SelectedId.HasValue && rows.OfType<ComponentView>().Any();
					};

					assignedGrid.HandleDrop += rows =>
					{
						Assign(pogrid, assignedGrid, unassignedGrid, rows);
					};

					if (bRight != null)
					{
						bRight.Click += async (s, e) =>
						{
							var activegrid = unassignedGrid.GetCurrentGrid();
							if (activegrid != null)
							{
								var selectedRows = WpfHelpers.GetSelectedRows(activegrid);

								// Without a first import profile the button assigns exactly one
								// selected component, with quantity 1, directly to the selected
								// order. Any other selection count shows an error and stops.
								if (!settings.ImportProfile1.HasValue)
								{
									if (selectedRows.Count != 1)
									{
										WpfHelpers.ProcessException(new Exception("Please select a single row"));
										return;
									}

									try
									{
										var component = selectedRows.Cast<ComponentView>().Single();
										await Task.Run
										(
											() =>
											{
												ComponentXProductionOrder.AssignComponentQuantity(pogrid.SelectedId.Value, component.Id, 1);
											}
										);
										
										// Both grids reload so the component moves from one list
										// to the other.
										assignedGrid.RefreshData();
										unassignedGrid.RefreshData();
									}
									catch (Exception ex)
									{
										WpfHelpers.ProcessException(ex);
									}
									return;
								}

								// With a profile configured, the selected rows go through
								// EditComponents with that profile, and Assign runs only when it
								// returns true.
								if (LayoutGroups.LayoutProductionOrders.EditComponents(selectedRows, settings.ImportProfile1))
								{
									Assign(pogrid, assignedGrid, unassignedGrid, selectedRows);
								}
							}
						};
					}

					if (bRightPlus != null)
					{
						// Same flow as the profile path of the single-arrow button, but with the
						// second import profile.
						bRightPlus.Click += (s, e) =>
						{
							var activegrid = unassignedGrid.GetCurrentGrid();
							if (activegrid != null)
							{
								var selectedRows = WpfHelpers.GetSelectedRows(activegrid);
								if (LayoutGroups.LayoutProductionOrders.EditComponents(selectedRows, settings.ImportProfile2))
								{
									Assign(pogrid, assignedGrid, unassignedGrid, selectedRows);
								}
							}
						};
					}

					if (bLeft != null)
					{
						// Left-arrow buttons act on the assigned grid's selection and unassign
						// through the third or fourth profile.
						bLeft.Click += (s, e) =>
						{
							var activegrid = assignedGrid.GetCurrentGrid();
							if (activegrid != null)
							{
								var selectedRows = WpfHelpers.GetSelectedRows(activegrid);
								if (LayoutGroups.LayoutProductionOrders.EditComponents(selectedRows, settings.ImportProfile3))
								{
									Unassign(pogrid, assignedGrid, unassignedGrid, selectedRows);
								}
							}
						};
					}

					if (bLeftPlus != null)
					{
						bLeftPlus.Click += (s, e) =>
						{
							var activegrid = assignedGrid.GetCurrentGrid();
							if (activegrid != null)
							{
								var selectedRows = WpfHelpers.GetSelectedRows(activegrid);
								if (LayoutGroups.LayoutProductionOrders.EditComponents(selectedRows, settings.ImportProfile4))
								{
									Unassign(pogrid, assignedGrid, unassignedGrid, selectedRows);
								}
							}
						};
					}
				}

				if (settings.ShowLayoutsGrid)
				{
					// Anonymous object created with nulls only to fix its shape. It is reassigned
					// below once the layouts grid exists, and the editor handlers read it later.
					var layoutsTabTag = new { polg = (MultiGridEditor)null, getItem = (Func<Layout>)null };


					LayoutGroup layoutsGroup = new LayoutGroup()
					{
						Orientation = Orientation.Horizontal
					};

					// With no orders grid, the layouts group replaces the tab control as the
					// panel's content, so layouts appear without a tab strip. In that case the
					// layouts grid also gets no order filter and lists every layout.
					if (pogrid == null)
					{
						Grid layoutsContainer = new Grid();
						layoutsContainer.Children.Add(layoutsGroup);
						tabsPanel.Content = layoutsContainer;
					}
					else
					{
						var layoutsTab = new DXTabItem()
						{
							Margin = new Thickness(0),
						};

						layoutsTab.Header = "Layouts";
						tabControl.Items.Add(layoutsTab);

						layoutsTab.Content = layoutsGroup;
					}
					var layoutGridsPanel = new LayoutPanel()
					{
						AllowHide = false,
						AllowClose = false,
						ShowCaption = false,
						ItemWidth = new GridLength(100, GridUnitType.Star)
					};
					layoutsGroup.Items.Add(layoutGridsPanel);

					var LayoutGrid = new LayoutGroup()
					{
						Orientation = Orientation.Vertical
					};
					layoutGridsPanel.Content = new Grid() { Children = { LayoutGrid } };

					var layoutsPanel = new LayoutPanel()
					{
						AllowHide = false,
						AllowClose = false,
						ShowCaption = false,
						ItemWidth = new GridLength(100, GridUnitType.Star)
					};
					LayoutGrid.Items.Add(layoutsPanel);

					var polg = new MultiGridEditor();
					// getItem loads the full Layout whose Id matches the layouts grid's current
					// SelectedId. SingleOrDefault gives null when nothing is selected.
					layoutsTabTag = new { polg = polg, getItem = ((Func<Layout>)(() => Asms2DbContext.GetThreadContext().Set<Layout>().SingleOrDefault(x => x.Id == polg.SelectedId)))};

					if (pogrid != null)
					{
						polg.Filter = "False";
						pogrid.SelectionChanged += delegate (object s, BusinessEntity e)
						{
							// Example: selecting order 7 sets the filter to "IdPO=7". No selection
							// sets it back to "False", which empties the grid.
							polg.Filter = ((e == null) ? "False" : ("IdPO=" + e.GetValue<int>("Id")));
						};
					}
					polg.GridViewLayoutsKey = "GridViews_Layouts";
					polg.SingleGridCaption = Languages.GetLocalizedString("layouts");
					polg.IsReadOnly = true;
					// Rows are LayoutView projections, so the editor below loads the real Layout
					// entity separately through getItem.
					polg.Factory = () => Asms2DbContext.GetThreadContext().Set<Layout>().CreateProjection<LayoutView>();
					polg.AddRefreshButton();
					polg.AddRowCountLabel();
					polg.AllowGridViewsCustomization = true;
					polg.GridViewLayoutsKey = "GridViews_ProductionOrderLayouts";

					layoutsPanel.Content = polg;

					if (settings.ShowRightEditor)
					{
						var editorPanel = new LayoutPanel()
						{
							AllowHide = false,
							AllowClose = false,
							Caption = "Layout",
							ItemWidth = new GridLength(300)
						};
						layoutsGroup.Items.Add(editorPanel);

						var editor = new ObjectEdit();
						editorPanel.Content = editor;

						layoutsTabTag.polg.SelectionChanged += async delegate (object s, BusinessEntity e)
						{
							// The entity is loaded on a worker thread. The editor gets null when
							// no layout is selected.
							editor.DataContext = await Task.Run(layoutsTabTag.getItem);
						};

						editor.AddButton(Languages.GetLocalizedString("applyButton"), x =>
						{
							// Any BusinessEntity bound to the editor is saved. Only a Layout then
							// reselects its row, refreshes the grid and returns the success text;
							// every other case returns the nothingToSave text with the "w:"
							// prefix.
							if (x is BusinessEntity)
							{
								((BusinessEntity)x).Save();
								if (x is Layout)
								{
									layoutsTabTag.polg.SelectedId = ((Layout)x).Id;
									layoutsTabTag.polg.RefreshData();

									return Languages.GetLocalizedString("successSaveLayout");
								}
							}
							return "w:" + Languages.GetLocalizedString("nothingToSave");
						}, "Apply", false);
					}

					if (settings.ShowLayoutItemsGrid)
					{
						var layoutItemsPanel = new LayoutPanel()
						{
							AllowHide = false,
							AllowClose = false,
							ShowCaption = false,
							ItemWidth = new GridLength(100, GridUnitType.Star)
						};
						LayoutGrid.Items.Add(layoutItemsPanel);

						var poli = new MultiGridEditor();
						// Empty until a layout is selected; selecting layout 5, for example, sets
						// the filter to "IdLayout=5".
						poli.Filter = "False";
						polg.SelectionChanged += delegate (object s, BusinessEntity e)
						{
							poli.Filter = ((e == null) ? "False" : ("IdLayout=" + e.GetValue<int>("Id")));
						};
						poli.SingleGridCaption = Languages.GetLocalizedString("layoutItems");
						poli.IsReadOnly = true;
						poli.Factory = () => Asms2DbContext.GetThreadContext().Set<ComponentItem>().CreateProjection<ComponentItemView>();
						poli.AddRefreshButton();
						poli.AddRowCountLabel();
						poli.AllowGridViewsCustomization = true;
						poli.GridViewLayoutsKey = "GridViews_ProductionOrderLayoutItems";

						layoutItemsPanel.Content = poli;
					}
				}
			}
		}

		/// <summary>
		/// Removes the given assigned rows from the selected order and does nothing when no order
		/// is selected. Only AssignedComponentView rows are sent, so any other row types in the
		/// list are ignored.
		/// </summary>
		async void Unassign(MultiGridEditor pogrid, MultiGridEditor assignedGrid, MultiGridEditor unassignedGrid, IList rows)
        {
			if (pogrid.SelectedId.HasValue)
			{
				// The loading indicator goes on the assigned grid, and all three grids are
				// disabled so neither the selection nor another drag can change during the call.
				assignedGrid.BeginLoading(Languages.GetLocalizedString("unassigning"));
				assignedGrid.IsEnabled = false;
				unassignedGrid.IsEnabled = false;
				pogrid.IsEnabled = false;

				try
				{
					await Task.Run
					(
						() =>
						{
							ComponentXProductionOrder.UnassignComponents(pogrid.SelectedId.Value, rows.OfType<AssignedComponentView>().Select(x => x.Id).ToList());
						}
					);
				}
				catch (Exception ex)
				{
					// Failures are reported and then execution continues, so the grids are
					// re-enabled and refreshed whether or not the call succeeded.
					WpfHelpers.ProcessException(ex);
				}

				assignedGrid.IsEnabled = true;
				unassignedGrid.IsEnabled = true;
				pogrid.IsEnabled = true;

				assignedGrid.EndLoading();
				assignedGrid.RefreshData();
				unassignedGrid.RefreshData();
			}
		}

		/// <summary>
		/// Assigns the given rows to the selected order and does nothing when no order is selected.
		/// Only ComponentView rows are sent, and the loading indicator goes on the unassigned grid
		/// this time.
		/// </summary>
		async void Assign(MultiGridEditor pogrid, MultiGridEditor assignedGrid, MultiGridEditor unassignedGrid, IList rows)
        {
			if (pogrid.SelectedId.HasValue)
			{
                unassignedGrid.BeginLoading(Languages.GetLocalizedString("assigning"));
				assignedGrid.IsEnabled = false;
				unassignedGrid.IsEnabled = false;
				pogrid.IsEnabled = false;

				try
				{
					await Task.Run
					(
						() =>
						{
							ComponentXProductionOrder.AssignComponents(pogrid.SelectedId.Value, rows.OfType<ComponentView>().Select(x => x.Id).ToList());
						}
					);
				}
				catch (Exception ex)
				{
					WpfHelpers.ProcessException(ex);
				}

				assignedGrid.IsEnabled = true;
				unassignedGrid.IsEnabled = true;
				pogrid.IsEnabled = true;

				unassignedGrid.EndLoading();
				assignedGrid.RefreshData();
				unassignedGrid.RefreshData();
			}
		}

		/// <summary>
		/// F2 anywhere inside the control opens the configuration dialog. The key event still goes
		/// to the base handler afterwards.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.F2)
			{
				Configure();
			}

			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// Edits a fresh settings instance in a dialog. Only when the dialog returns true are the
		/// settings saved and the entire control rebuilt, and the rebuild reads the settings back
		/// through Instance.
		/// </summary>
		public void Configure()
        {
			var settings = ProductionOrdersControlSettings.Instance;
			if (Dialog.ShowDialog<ProductionOrdersControlSettings>("Configuration", settings, x => null, false))
			{
				settings.Save();
				ResetControl();
			}
		}

		/// <summary>
		/// Abstract, so instances come from Context as a runtime type. The read-only rules and
		/// triggers in the static constructor are registered with Context against this type.
		/// </summary>
		public abstract class ProductionOrdersControlSettings : BusinessEntity
        {
			public static string Key
            {
                get
                {
					return $"ProductionOrdersControlSettings";
                }
            }

			/// <summary>
			/// Writes this object as JSON into the single configuration record named by Key,
			/// creating that record on the first save. The cache entry is invalidated afterward so
			/// the next Instance read can see the new values. It returns 1 whenever it completes.
			/// </summary>
			public override int Save()
			{
				var setting = CacheFactory.Get<ConfigurationSetting>().Where(x => x.SettingName == Key).FirstOrDefault();
				using (var ctx = Asms2DbContext.CreateContext())
				{
					if (setting != null)
					{
						// The record found in the cache is reloaded by Id into this new context
						// and marked modified, so the save updates it instead of inserting a
						// duplicate.
						setting = ctx.Set<ConfigurationSetting>().FirstOrDefault(x => x.Id == setting.Id);
						ctx.Entry(setting).State = EntityState.Modified;
					}
					else
					{
						setting = ctx.AddNew<ConfigurationSetting>();
						setting.SettingName = Key;
						setting.SettingFormat = "JSON";
						setting.SettingType = "UI";
					}

					setting.Settings = JsonConvert.SerializeObject(this);

					ctx.SaveChanges();
					CacheFactory.Invalidate(setting);
					return 1;
				}
			}

			public static ProductionOrdersControlSettings Instance
			{
				get
				{
					var serializedConfig = CacheFactory.Get<ConfigurationSetting>().Where(x => x.SettingName == Key).Select(x => x.Settings).FirstOrDefault();
					if (!string.IsNullOrWhiteSpace(serializedConfig))
					{
						// Deserializes into the proxy type registered with Context, since the
						// abstract class itself can't be created. Stored values overwrite the
						// constructor defaults, and properties missing from the JSON keep those
						// defaults.
						return (ProductionOrdersControlSettings)JsonConvert.DeserializeObject(serializedConfig, Context.GetRules<ProductionOrdersControlSettings>().ProxyType);
					}
					else
					{
						// No stored record, or a blank one, gives a new instance with the
						// constructor defaults.
						return Context.Create<ProductionOrdersControlSettings>();
					}
				}
			}

			/// <summary>
			/// Defaults: the orders grid and all four arrow-button flags are on. The optimize
			/// button, parts grids, layouts grid, layout-items grid and editor are off, so the
			/// lower tabs stay hidden until configured.
			/// </summary>
			public ProductionOrdersControlSettings()
			{
				ShowGrid = true;
				ShowRightButton = true;
				ShowRightPlusButton = true;
				ShowLeftButton = true;
				ShowLeftPlusButton = true;
			}

			static ProductionOrdersControlSettings()
			{
				// Each import profile can be edited only while the parts grids are shown and its
				// own button is enabled.
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ImportProfile1, x => !x.ShowAssignComponentsGrids || !x.ShowRightButton);
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ImportProfile2, x => !x.ShowAssignComponentsGrids || !x.ShowRightPlusButton);
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ImportProfile3, x => !x.ShowAssignComponentsGrids || !x.ShowLeftButton);
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ImportProfile4, x => !x.ShowAssignComponentsGrids || !x.ShowLeftPlusButton);

				// Options that depend on the orders grid are locked while it is hidden. The
				// trigger below also clears them, so the parts grids can't stay on without the
				// orders grid.
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ShowOptimizeButton, x => !x.ShowGrid);
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ShowAssignComponentsGrids, x => !x.ShowGrid);
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ShowRightButton, x => !x.ShowAssignComponentsGrids);
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ShowRightPlusButton, x => !x.ShowAssignComponentsGrids);
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ShowLeftButton, x => !x.ShowAssignComponentsGrids);
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ShowLeftPlusButton, x => !x.ShowAssignComponentsGrids);

				Context.AddTrigger<ProductionOrdersControlSettings>(x => !x.ShowGrid, x =>
				{
					x.ShowOptimizeButton = false;
					x.ShowAssignComponentsGrids = false;
				});

				// The same dependency for the layouts section: the items grid and editor are
				// locked and cleared while the layouts grid is off.
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ShowLayoutItemsGrid, x => !x.ShowLayoutsGrid);
				Context.AddReadOnlyRule<ProductionOrdersControlSettings>(x => x.ShowRightEditor, x => !x.ShowLayoutsGrid);

				Context.AddTrigger<ProductionOrdersControlSettings>(x => !x.ShowLayoutsGrid, x =>
				{
					x.ShowLayoutItemsGrid = false;
					x.ShowRightEditor = false;
				});
			}

			[Display(Name = "Production Orders/Show Grid")]
			public virtual bool ShowGrid { get; set; }

			[Display(Name = "Production Orders/Show Optimize Button")]
			public virtual bool ShowOptimizeButton { get; set; }

			[Display(Name = "Parts/Show Grids")]
			public virtual bool ShowAssignComponentsGrids { get; set; }

			[Display(Name = "Layouts/Show Grid")]
			public virtual bool ShowLayoutsGrid { get; set; }

			[Display(Name = "Layouts/Show LayoutItems Grid")]
			public virtual bool ShowLayoutItemsGrid { get; set; }

			[Display(Name = "Layouts/Show Layout Editor")]
			public virtual bool ShowRightEditor { get; set; }


			/// <summary>
			/// Derived and hidden from the dialog. It is true when any of the four arrow buttons is
			/// enabled, and it decides whether the button column is built.
			/// </summary>
			[Browsable(false)]
			public virtual bool ShowButtons { get { return ShowLeftButton || ShowLeftPlusButton || ShowRightButton || ShowRightPlusButton; } }

            [Display(Name = "Parts/Assign Profile Button")]
			public virtual bool ShowRightButton { get; set; }

			/// <summary>
			/// Null means no profile, which makes the right-arrow button assign a single component
			/// directly. The selectable values come from ImportExecution.GetComponentProfiles.
			/// </summary>
			[Sydevan.Data.Dynamic.AcceptNull]
			[Lookup(typeof(ImportExecution), "GetComponentProfiles")]
			[Display(Name = "Parts/Assign Profile")]
			public virtual int? ImportProfile1 { get; set; }

			[Display(Name = "Parts/Assign Many Profiles Button")]
			public virtual bool ShowRightPlusButton { get; set; }

			[Sydevan.Data.Dynamic.AcceptNull]
			[Lookup(typeof(ImportExecution), "GetComponentProfiles")]
			[Display(Name = "Parts/Assign Many Profile")]
			public virtual int? ImportProfile2 { get; set; }

			[Display(Name = "Parts/Unassign Profile Button")]
			public virtual bool ShowLeftButton { get; set; }

			[Sydevan.Data.Dynamic.AcceptNull]
			[Lookup(typeof(ImportExecution), "GetComponentProfiles")]
			[Display(Name = "Parts/Unassign Profile")]
			public virtual int? ImportProfile3 { get; set; }

			[Display(Name = "Parts/Unassign Many Profiles Button")]
			public virtual bool ShowLeftPlusButton { get; set; }

			[Sydevan.Data.Dynamic.AcceptNull]
			[Lookup(typeof(ImportExecution), "GetComponentProfiles")]
			[Display(Name = "Parts/Unassign Many Profile")]
			public virtual int? ImportProfile4 { get; set; }
		}
	}
}
