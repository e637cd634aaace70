/*
 * A user control with three connected parts: a read-only grid of layouts, an editor for the
 * selected layout, and a read-only grid of component items. Selecting a layout loads the entity
 * into the editor, filters the items grid by the layout's id, and enables the move buttons by
 * comparing the layout's SeqNo with the smallest and largest SeqNo in the grid. Moving a layout up
 * or down swaps its SeqNo with the nearest neighbour's, saves both entities, then reloads the
 * grid. Apply saves the entity being edited and selects it again in the layouts grid.
 */
#nullable enable

using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using Sydevan.Asms2;
using Sydevan.Asms2.Production;
using Sydevan.Asms2.Localization;
using Sydevan.Data;
using Sydevan.Data.Dynamic;
using Sydevan.UI;
using Sydevan.Data.Business;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using System.Linq;

namespace ASMS2.UI.LayoutGroups
{
    public partial class LayoutCuttingMachines : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Kept as fields so SelectedLayoutChanged can turn them on or off each time the selection
        /// changes.
        /// </summary>
        BarButtonItem ButtonLayoutsMoveUp;
        BarButtonItem ButtonLayoutsMoveDown;

        public LayoutCuttingMachines()
        {
            try
            {
                InitializeComponent();
                layoutsGrid.SingleGridCaption = Languages.GetLocalizedString("layouts", "");
                layoutsGrid.IsReadOnly = true;

                ButtonLayoutsMoveUp = layoutsGrid.AddButton(Languages.GetLocalizedString("moveupButton", ""), (x) => ChangeLayoutPrio(true), "Up");
                ButtonLayoutsMoveDown = layoutsGrid.AddButton(Languages.GetLocalizedString("movedownButton", ""), (x) => ChangeLayoutPrio(false), "Down");
                layoutsGrid.AddRefreshButton();
                layoutsGrid.AddDeleteButton();
                layoutsGrid.AddRowCountLabel();
                layoutsGrid.AllowGridViewsCustomization = true;
                layoutsGrid.GridViewLayoutsKey = "GridViews_Layouts";
                layoutsGrid.SelectionChanged += (s, e) =>
                {
                    SelectedLayoutChanged();
                    // With no selection, GetValueOrDefault yields 0, so the filter becomes
                    // "IdLayout = 0". Selecting id 7 gives "IdLayout = 7".
                    this.layoutItemsGrid.Filter = "IdLayout = " + layoutsGrid.SelectedId.GetValueOrDefault().ToString();
                };
                layoutsGrid.Factory = () => Asms2DbContext.GetThreadContext().Set<Layout>().CreateProjection<LayoutView>();
                layoutsGrid.SelectionChanged += (s, e) => SelectedLayoutChanged();

                // The editor passes its current value as x, and the string SaveLayout returns
                // becomes the button's message.
                editor.AddButton(Languages.GetLocalizedString("applyButton", ""), (x) => SaveLayout(x), "Apply");

                layoutItemsGrid.IsReadOnly = true;
                // The constant false filter keeps the items grid empty until a layout is selected.
                layoutItemsGrid.Filter = "False";
                layoutItemsGrid.SingleGridCaption = Languages.GetLocalizedString("layoutItems", "");
                layoutItemsGrid.AddRefreshButton();
                layoutItemsGrid.AddDeleteButton();

                layoutItemsGrid.AddRowCountLabel();
                layoutItemsGrid.AllowGridViewsCustomization = true;
                layoutItemsGrid.GridViewLayoutsKey = "GridViews_LayoutItems";
                layoutItemsGrid.Factory = () => Asms2DbContext.GetThreadContext().Set<ComponentItem>().CreateProjection<ComponentItemView>();
            }
            catch (System.Exception ex)
            {
                // If setup fails, the control is still built but may be only partly configured.
                ApplicationManager.ManageException(ex);
            }
        }

        private void SelectedLayoutChanged()
        {
            var layoutView = layoutsGrid.CurrentItem as LayoutView;
            
            // Both buttons are turned off first, so an empty selection, or a layout that can't be
            // found, leaves them disabled.
            ButtonLayoutsMoveUp.IsEnabled = false;
            ButtonLayoutsMoveDown.IsEnabled = false;
            if (layoutView != null)
            {
                // Reloads the real entity by id from this thread's context, because the grid rows
                // are projections. SingleOrDefault throws if more than one row matches.
                var layout = Asms2DbContext.GetThreadContext().Set<Layout>().SingleOrDefault(x => x.Id == layoutView.Id);
                layout?.SaveState();
                editor.EditValue = layout;

                // Min and max cover only the rows currently loaded in the grid. For SeqNos 1, 3
                // and 5, selecting 3 enables both buttons, while selecting 1 enables only Down.
                var min = ((System.Collections.Generic.IEnumerable<Sydevan.Asms2.Production.LayoutView>)layoutsGrid.GetCurrentGrid().ItemsSource).Min(i => i.SeqNo);
                var max = ((System.Collections.Generic.IEnumerable<Sydevan.Asms2.Production.LayoutView>)layoutsGrid.GetCurrentGrid().ItemsSource).Max(i => i.SeqNo);

                // If layout is null, the lifted comparison is false and the button stays disabled.
                if (layout?.SeqNo > min) ButtonLayoutsMoveUp.IsEnabled = true;
                if (layout?.SeqNo < max) ButtonLayoutsMoveDown.IsEnabled = true;
            }
        }

        /// <summary>
        /// Always returns null, so the button shows no message of its own. Success is shown through
        /// the main window.
        /// </summary>
        UserMessage? ChangeLayoutPrio(bool Up = true)
        {
            LayoutView? sl = layoutsGrid.CurrentItem as LayoutView;
            if (sl != null)
            {
                LayoutView? otherlayout = null;
                if (Up)
                {
                    // Finds the nearest lower SeqNo among the loaded rows. For 1, 3, 5 with 5
                    // selected, this picks 3.
                    otherlayout = ((System.Collections.Generic.IEnumerable<Sydevan.Asms2.Production.LayoutView>)layoutsGrid.GetCurrentGrid().ItemsSource).Where(i => i.SeqNo < sl.SeqNo).OrderByDescending(i => i.SeqNo).FirstOrDefault();
                }
                else
                {
                    otherlayout = ((System.Collections.Generic.IEnumerable<Sydevan.Asms2.Production.LayoutView>)layoutsGrid.GetCurrentGrid().ItemsSource).Where(i => i.SeqNo > sl.SeqNo).OrderBy(i => i.SeqNo).FirstOrDefault();
                }
                if (otherlayout != null)
                {
                    // The id is copied into a local before it is used in the query expression.
                    var slid = sl.Id;
                    var db = Asms2DbContext.GetThreadContext();
                    Layout? layout = db.Set<Layout>().Where(l => l.Id == slid).SingleOrDefault();
                    if (layout != null)
                    {
                        // The swap uses the SeqNo values from the two grid rows. With 5 and 3, the
                        // selected layout gets 3 and the other gets 5. The two entities are saved
                        // one at a time.
                        layout.SeqNo = otherlayout.SeqNo;
                        layout.Save();
                    }
                    layout = db.Set<Layout>().Where(l => l.Id == otherlayout.Id).SingleOrDefault();
                    if (layout != null)
                    {
                        layout.SeqNo = sl.SeqNo;
                        layout.Save();
                    }
                    ApplicationManager.MainWindow?.ShowSuccess(Languages.GetLocalizedString("prioritiesApplied!", ""));
                    // Reloads the rows so the new order and the button states follow the saved
                    // SeqNos.
                    layoutsGrid.RefreshData();
                }
            }

            return null;
        }

        string SaveLayout(object x)
        {
            if (x is BusinessEntity entity)
            {
                entity.Save();
                // Any other BusinessEntity is saved too, but the method then falls through to the
                // "w:"-prefixed nothing-to-save message.
                if (entity is Layout)
                {
                    // The saved layout is selected again by id before the list reloads.
                    layoutsGrid.SelectedId = ((Layout)entity).Id;
                    layoutsGrid.RefreshData();
                    return Languages.GetLocalizedString("successSaveLayout", "");
                }
            }
            return ("w:" + Languages.GetLocalizedString("nothingToSave", ""));
        }

        System.Collections.Generic.List<System.Windows.Media.Imaging.BitmapImage> emfimages = new System.Collections.Generic.List<System.Windows.Media.Imaging.BitmapImage>();
    }
}
