/*
 * Hosts either a data grid or fallback content above an optional footer bar of actions. The
 * constructor fixes the panel in place, optionally turns on multi-row selection, and either drops
 * the footer row or adds search and group toggle buttons. SetContent swaps the hosted content and
 * enables those toggles only while a grid is shown. Each toggle keeps its on/off state as a bool
 * in the button's Tag and flips its caption to match. TableView and GetSelectedFields read from
 * whatever grid SetContent last stored.
 */
using Sydevan.Asms2.Localization;
using DevExpress.Xpf.Bars;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ASMS2.UI.Controls
{
    /// <summary>
    /// Interaction logic for GridContainerControl.xaml
    /// </summary>
    public partial class GridContainerControl
    {
        /// <summary>
        /// Set by SetContent: false when a grid is hosted, true for any other content.
        /// </summary>
        public bool IsEmpty;
        public int RecordsCount;
        private BarButtonItem baritemsearch;
        private BarButtonItem baritemgroup;

        public int ProductTypeId { get; set; }
        public int LocationTypeId { get; set; }
        /// <summary>
        /// The default gives both the footer toggles and multi-row selection.
        /// </summary>
        public GridContainerControl() : this(true, true)
        {
        }

        public GridContainerControl(bool ShowFooter, bool AllowMultipleSelect)
        {
            InitializeComponent();
            AllowDock = false;
            AllowFloat = false;
            AllowDrag = false;
            AllowClose = false;
            AllowFloat = false;
            AllowMove = false;

            if (AllowMultipleSelect)
            {
                Grid.SelectionMode = DevExpress.Xpf.Grid.MultiSelectMode.Row;

            }

            if (!ShowFooter)
            {
                // Removes the container's second row definition. The toggle buttons are then never
                // created, so both fields stay null, and SetContent checks for that.
                this.Container.RowDefinitions.RemoveAt(1);
            }
            else
            {
                baritemsearch = AddAction(Languages.GetLocalizedString("showSearch", ""));
                // Tag holds the toggle state (false means the panel is hidden). The click handler
                // casts it to bool, so it must be set before any click.
                baritemsearch.Tag = false;
                baritemsearch.ItemClick += ShowGridSearch;

                baritemgroup = AddAction(Languages.GetLocalizedString("showGroups", ""));
                baritemgroup.Tag = false;
                baritemgroup.ItemClick += ShowGridGroups;
            }
        }


        public BarButtonItem AddAction(string Caption)
        {
            BarButtonItem action = new BarButtonItem() { Content = Caption };
            Actions.Items.Add(action);
            return action;
        }
        public BarSubItem AddActionAsSubItem(string Caption)
        {
            var action = new BarSubItem() { Content = Caption };
            Actions.Items.Add(action);
            return action;
        }


        public void SetFooterMessage(string Message, int index = 0)
        {
            SetFooterMessage(Message, Colors.Black, index);
        }


        public void SetContent(object content)
        {
            // Disabled first so they stay off unless the new content turns out to be a grid.
            if (baritemsearch != null)  baritemsearch.IsEnabled = false;
            if (baritemgroup != null) baritemgroup.IsEnabled = false;

            if (content is ASMS2DataGrid)
            {
                IsEmpty = false;
                this.Grid = content as ASMS2DataGrid;
                this.ContentWrapper.Content = this.Grid;
                if (baritemsearch != null) baritemsearch.IsEnabled = true;
                if (baritemgroup != null) baritemgroup.IsEnabled = true;
            }
            else
            {
                UIElement Control = null;
                if (content is UIElement)
                {
                    Control = content as UIElement;
                }
                else
                {
                    // Content that is neither a grid nor a UIElement is shown as its ToString
                    // text, with a 10-unit margin.
                    Control = new System.Windows.Controls.TextBlock();
                    (Control as System.Windows.Controls.TextBlock).Text = content.ToString();
                    (Control as System.Windows.Controls.TextBlock).Margin = new Thickness(10);
                }
                // Clearing Grid makes TableView return null, so the toggle handlers do nothing
                // until a grid is set again.
                this.Grid = null;
                this.ContentWrapper.Content = Control;
                IsEmpty = true;
            }
        }
        private void ShowGridSearch(object sender, ItemClickEventArgs e)
        {
            if (TableView == null) return;

            var item = (sender as BarButtonItem);
            // Example: the first click sees Tag false, shows the panel and stores true. The next
            // click hides it and stores false.
            if (!(bool)item.Tag)
            {
                TableView.ShowSearchPanel(true);
                TableView.SearchPanelNullText = Languages.GetLocalizedString("search", "");
                item.Tag = true;
                item.Content = Languages.GetLocalizedString("hideSearch", "");
            }
            else
            {
                TableView.HideSearchPanel();
                item.Tag = false;
                item.Content = Languages.GetLocalizedString("showSearch", "");
            }
        }


        private void ShowGridGroups(object sender, ItemClickEventArgs e)
        {
            if (TableView == null) return;

            var item = (sender as BarButtonItem);
            if (!(bool)item.Tag)
            {
                TableView.ShowGroupPanel = true;
                item.Tag = true;
                item.Content = Languages.GetLocalizedString("hideGroups", "");
            }
            else
            {
                TableView.ShowGroupPanel = false;
                item.Tag = false;
                item.Content = Languages.GetLocalizedString("showGroups", "");
            }
        }


        /// <summary>
        /// Null when no grid is hosted, or when the grid's View is not a TableView, because the
        /// as-cast yields null.
        /// </summary>
        public DevExpress.Xpf.Grid.TableView TableView
        {
            get
            {
                if (Grid != null)
                    return (Grid.View as DevExpress.Xpf.Grid.TableView);
                else
                    return null;
            }
        }

        /// <summary>
        /// Collects one column's value from every selected row, in the order the grid returns the
        /// handles. A null handle array gives an empty list. Each cell value must cast to T.
        /// </summary>
        internal List<T> GetSelectedFields<T>(String field)
        {
            var lst = new List<T>();
            var rows = Grid.GetSelectedRowHandles();
            foreach (var row in rows ?? Enumerable.Empty<int>())
            {
                lst.Add((T)Grid.GetCellValue(row, field));
            }
            return lst;
        }
    }
}
