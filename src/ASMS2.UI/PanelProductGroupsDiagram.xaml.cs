/*
 * Draws the product-group hierarchy as a canvas of toggle buttons joined by lines, reading the
 * cached group and tree tables with group 1 as the root, and builds a matching Item tree for the
 * navigation control. Selecting a button walks the group's ParentId chain and marks the matching
 * Items selected. Selecting an Item scrolls to the button named after its id and activates it, so
 * the two views drive each other. Counters keep the re-entry this causes from notifying the owner
 * (the parent control through reflection, or the layout manager) more than once. IsObsolete
 * compares version snapshots taken at construction so an owner can tell when to rebuild.
 */
using ASMS2.BO;
using Sydevan.Asms2.DataModelling;
using Sydevan.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ASMS2.UI
{
    /// <summary>
    /// Interaction logic for PanelProductGroupsDiagram.xaml
    /// </summary>
    public partial class PanelProductGroupsDiagram : UserControl
    {
        #region Members

        /// <summary>
        /// Snapshots of the product-group and schema versions taken in Initialize; IsObsolete
        /// compares them with the current values.
        /// </summary>
        int MyProductGroupsVersion;
        int MyDatabaseVersion;

        UserControl parent;
        /// <summary>
        /// Static, so the nesting depth counted by itz_ItemSelected is shared by every instance of
        /// this panel.
        /// </summary>
        static int clickCount = 0;
        ICommand _BackCommand;

        #endregion

        #region Construction

        /// <summary>
        /// True once either global version differs from the snapshot, meaning the drawn tree may no
        /// longer match the cached data.
        /// </summary>
        public bool IsObsolete => MyProductGroupsVersion != LayoutProductGroupsModeling.ProductGroupsVersion ||
            MyDatabaseVersion != Sydevan.Data.Metadata.DbSchema.schemaVersion;

        public LayoutGroupManagerBase LayoutManagerProduct { get; set; }

        public List<Item> Items { get; set; }

        public List<ToggleButton> ListButtons { get; set; }

        /// <summary>
        /// Top of the previous sibling's row, read and moved while drawing vertical connectors; it
        /// starts at 35, the root's top.
        /// </summary>
        int lasttop = 35;
        public PanelProductGroupsDiagram(LayoutGroupManagerBase layoutGroupManagerBase)
        {
            InitializeComponent();
            Initialize();

            // The owner is assigned after Initialize has drawn the tree; drawing never notifies
            // owners, and the Loaded selection passes null args, so nothing is missed.
            LayoutManagerProduct = layoutGroupManagerBase;
        }

        public PanelProductGroupsDiagram(UserControl control)
        {    
            InitializeComponent();
            Initialize();

            parent = control;
        }

        /// <summary>
        /// Requires a ProductGroupTable row with Id 1 in the cache; its Label names the main nav
        /// button, and its children, not the root itself, form the top level of Items.
        /// </summary>
        void Initialize()
        {        
            MyDatabaseVersion = Sydevan.Data.Metadata.DbSchema.schemaVersion;
            MyProductGroupsVersion = LayoutProductGroupsModeling.ProductGroupsVersion;

            var rootProduct = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().FirstOrDefault(x => x.Id == 1);

            NavProducts.NavButtons.First(x => x.IsMain).Content = rootProduct.Label;

            Items = new List<Item>();
            CreateItems(rootProduct.Id, Items);
            NavProducts.DataContext = this;

            CreateProductTree(rootProduct, rootProduct.Name);
        }

        /// <summary>
        /// Recursively mirrors the tree table: rows whose Id equals the parent id, ordered by
        /// SeqNb, each name a child through ChildId. Every Item is wired to itz_ItemSelected so
        /// that selecting it in the navigation control moves the diagram.
        /// </summary>
        void CreateItems(int id, List<Item> items)
        {
            foreach (var pg in Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTreeTable>().Where(b => b.Id == id).OrderBy(x => x.SeqNb))
            {
                var l = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().FirstOrDefault(a => a.Id == pg.ChildId);

                Item itm = new Item();
                itm.Items = new List<Item>();
                itm.ItemId = l.Id;
                itm.DisplayName = l.Label;
                itm.ItemSelected += itz_ItemSelected;
                items.Add(itm);
                CreateItems(pg.ChildId, itm.Items);
            }
        }

        /// <summary>
        /// Scrolls to the button named "Btn_" plus the selected ItemId and activates it if
        /// unchecked. Only the outermost call (clickCount 1) passes event args, which makes
        /// ButtonProduct_Click walk the Item tree; calls reached from that walk get null and only
        /// restyle buttons. The finally keeps the counter balanced if an exception escapes.
        /// </summary>
        private void itz_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            clickCount++;

            try
            {
                var itemid = e.Item.ItemId;

                var name = "Btn_" + itemid;

                foreach (var x in ListButtons)
                {
                    if (name == x.Name)
                    {
                        // Places the button 20 units below the position its GetPosition reports.
                        scrvCustom.ScrollToVerticalOffset(x.GetPosition().Y - 20);

                        if ((x.IsChecked ?? false) == false)
                        {
                            ButtonProduct_Click(x, clickCount == 1 ? new RoutedEventArgs() : null);
                        }
                    }
                }
            }
            finally
            {
                clickCount--;
            }
        }

        public void CreateProductTree(ProductGroupTable types, string typeName)
        {
            // A fresh list, filled by DrawTree in drawing order, so the root button is always
            // first.
            ListButtons = new List<ToggleButton>();

            // Layout starts at top 35 and the result is the first free row below the tree. For a
            // root with two childless children the position goes 35, 75, 115, so the canvas
            // becomes 115 high.
            int toppos = DrawTree(0, 35, types);

            canvCustom.Height = toppos;

            // The initial selection waits for Loaded, when the buttons are in the visual tree.
            Loaded += PanelProductGroupsDiagram_Loaded;
        }

        private void PanelProductGroupsDiagram_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the initial selection run once even if the control is loaded
            // again.
            Loaded -= PanelProductGroupsDiagram_Loaded;
            // Highlights a pressed button, else the root; null args mean no Item-tree walk and no
            // owner notification.
            ButtonProduct_Click(ListButtons.FirstOrDefault(x => x.IsPressed) ?? ListButtons.First(), null);
        }

        /// <summary>
        /// Lays out the subtree of ps depth-first and returns the top position for whatever comes
        /// next. The first child shares its parent's row because its recursion starts at the same
        /// top. Each later sibling starts where the previous sibling's subtree ended. Only a node
        /// whose Children is empty advances the position by 40, so each such leaf gets one row. A
        /// null node returns 0.
        /// </summary>
        private int DrawTree(int level, int lastMaxTopPosition, ProductGroupTable ps)
        {
            if (ps == null)
            {
                return 0;
            }

            // Only the outermost call draws its own node; deeper nodes are drawn by their parent's
            // loop before recursing.
            if (level == 0)
            {
                // First node in tree
                createCustomView_ProductButton(canvCustom, 0 , 0, lastMaxTopPosition, ps);
                level = 1;
            }

            // Index among siblings, passed as seq so only non-first siblings get a vertical
            // connector.
            var x = 0;

            var children = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTreeTable>().Where(b => b.Id == ps.Id).OrderBy(x => x.SeqNb).ToList();

            if (children.Count > 0)
            {
                var oldpos = lastMaxTopPosition;

                foreach (var p in children)
                {
                    var child = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>(p.ChildId, false);

                    createCustomView_ProductButton(canvCustom, level, x, lastMaxTopPosition, child);

                    lastMaxTopPosition = DrawTree(level + 1, lastMaxTopPosition, child);
                    x++;
                }

                // Resets lasttop to this node's row, so a later sibling of this node connects
                // upward from here and not from inside this subtree.
                lasttop = oldpos;
            }

            // Uses the group's Children property, not the tree-table rows counted above.
            if (ps.Children.Count() == 0)
            {
                lastMaxTopPosition += 40;
            }

            return lastMaxTopPosition;
        }

        /// <summary>
        /// Adds one 80 by 35 toggle button for prodGroup in column level, plus its connector lines.
        /// The name "Btn_" plus Id is what itz_ItemSelected searches for, and the group stored as
        /// DataContext is what ButtonProduct_Click reads back.
        /// </summary>
        private void createCustomView_ProductButton(Canvas canvas, int level, int seq, int topPosition, ProductGroupTable prodGroup)
        {
            ToggleButton rec = new ToggleButton();
            rec.Height = 35;
            rec.Width = 80;
            rec.Name = "Btn_" + prodGroup.Id;
            rec.DataContext = prodGroup;
            ListButtons.Add(rec);

            TextBlock tb = new TextBlock();
            tb.FontSize = 12;
            tb.TextAlignment = TextAlignment.Center;
            tb.TextWrapping = TextWrapping.Wrap;
            tb.Text = prodGroup.Label;
            rec.Content = tb;

            if (prodGroup.Children != null)
            {
                var i = prodGroup.Children.Count();
            }

            rec.Click += ButtonProduct_Click;
            rec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFCDE6CC");

            // Levels 0 and 3 share one colour, levels 1 and above 3 share another, and level 2 has
            // its own.
            if (level == 0)
            {
                rec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFCDE6CC");
            }
            else if (level == 1)
            {
                rec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFBADBE0");
            }
            else if (level == 2)
            {
                rec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFE6BFBF");
            }
            else if (level == 3)
            {
                rec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFCDE6CC");
            }
            else
            {
                rec.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFBADBE0");
            }

            // Columns are 150 apart starting at 20; level 2 gives left 320.
            var left = (level) * 150 + 20;

            // Set position
            Canvas.SetLeft(rec, left);
            Canvas.SetTop(rec, topPosition);

            // Add to the Children
            canvas.Children.Add(rec);

            // Incoming stub from 40 left of the button to its left edge, at mid-height (top plus
            // 20).
            if (level != 0)
            {
                var line = new Line();
                var bt = new Thickness(2);
                line.StrokeThickness = 2;
                line.Stroke = Brushes.Black;
                line.X1 = left - 40;
                line.X2 = left;
                line.Y1 = topPosition + 20;
                line.Y2 = topPosition + 20;
                canvas.Children.Add(line);
            }

            var children = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTreeTable>().Where(b => b.Id == prodGroup.Id).Count();

            // Outgoing stub from the right edge (left plus 80) to 40 further right, drawn only
            // when the tree table lists children.
            if (children > 0)
            {
                var line = new Line();
                var bt = new Thickness(2);
                line.StrokeThickness = 2;
                line.Stroke = Brushes.Black;
                line.X1 = left +80;
                line.X2 = left + 120;
                line.Y1 = topPosition + 20;
                line.Y2 = topPosition + 20;
                canvas.Children.Add(line);
            }

            // Vertical connector on the column 40 left of the button, running from the previous
            // sibling's mid-height (lasttop plus 20) to this one; Y1 is overwritten with that
            // value, and lasttop moves here for the next sibling.
            if (level != 0 && seq != 0)
            {
                var line = new Line();
                var bt = new Thickness(2);
                line.StrokeThickness = 2;
                line.Stroke = Brushes.Black;
                line.X1 = left - 40;
                line.X2 = left - 40;
                line.Y1 = topPosition - 30;
                line.Y2 = topPosition + 21;

                var oldpos = lasttop;
                lasttop = topPosition;
                line.Y1 = oldpos + 20;
                canvas.Children.Add(line);
            }
        }

        public ICommand BackCommand
        {
            get { return _BackCommand; }
            set { _BackCommand = value; }
        }
        #endregion

        #region Data

        /// <summary>
        /// Hands over to a simple selector on the parent, through a public SwitchToSimpleSelector
        /// found by reflection, and on the layout manager when it is a
        /// LayoutGroupProductGroupManager; both can run.
        /// </summary>
        void Switch()
        {
            if (parent != null)
            {
                parent.GetType().GetMethod("SwitchToSimpleSelector").Invoke(parent, null);
            }

            var layoutgroupproduct = LayoutManagerProduct as LayoutGroupProductGroupManager;
            if (layoutgroupproduct != null)
            {
                layoutgroupproduct.LayoutGroupProduct.SwitchToSimpleSelector();
            }
        }

        public ICommand SimpleViewCommand
        {
            get
            {
                // A new CommandHandler is built on every read.
                return new CommandHandler(() => Switch(), true);
            }
        }
        #endregion Data

        /// <summary>
        /// Depth of ButtonProduct_Click calls made with event args; only the outermost one notifies
        /// owners.
        /// </summary>
        int buttonProductClickCount = 0;
        #region event handler

        /// <summary>
        /// Sets the sender's border to 2 and unchecks every other button, resetting their borders
        /// to 1. With event args it also syncs the Item tree and notifies owners. Setting
        /// IsSelected can raise ItemSelected and re-enter here through itz_ItemSelected, so nested
        /// calls restyle buttons while the counter holds notification back until the outer call
        /// finishes.
        /// </summary>
        private void ButtonProduct_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton rb = sender as ToggleButton;
            rb.BorderThickness = new Thickness(2);

            foreach (var ch in ListButtons)
            {
                if (ch != rb)
                {
                    ch.IsChecked = false;
                    ch.BorderThickness = new Thickness(1);
                }
            }

            // Buttons whose DataContext isn't a group are only restyled.
            var product = rb.DataContext as ProductGroupTable;
            if (product == null)
            {
                return;
            }

            ProductGroupTable SelProd = product;

            // only if user click on button
            if (e != null)
            {
                buttonProductClickCount++;
                // Path in tree
                List<ProductGroupTable> ll = new List<ProductGroupTable>();
                {
                    // collect path in tree
                    while (product != null)
                    {
                        // Climbs through ParentId until the cache lookup yields null, so the list
                        // ends with the topmost group.
                        ll.Add(product);
                        product = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>(product.ParentId, false);
                    }
                }

                var ic = Items;

                // The topmost group is dropped because Items starts at its children.
                ll.RemoveAt(ll.Count - 1);

                // Select item in tree
                while (ll.Count > 0 && ic != null)
                {
                    // Walks the path from the top down, selecting the Item with the same id at
                    // each level and descending into its Items; no match sets ic to null and ends
                    // the walk. Clicking grandchild C under child A of the root gives [C, A,
                    // root], then [C, A], so A and then C are selected.
                    var l = ll[ll.Count - 1];
                    List<Item> q = null;
                    foreach (var item in ic)
                    {
                        if (item.ItemId == l.Id)
                        {
                            item.IsSelected = true;
                            q = item.Items;
                            break;
                        }
                    }
                    ic = q;
                    ll.RemoveAt(ll.Count - 1);
                }

                // unselect sub items
                Unselect(ic);

                // Only the outermost counted call reports, and it reports SelProd, the group it
                // was started for.
                if (--buttonProductClickCount == 0)
                {
                    // Call owner layout selected changed
                    if (parent != null)
                    {
                        // The parent must expose a public SelectedProductGroupChanged taking the
                        // group.
                        parent.GetType().GetMethod("SelectedProductGroupChanged").Invoke(parent, new object[] { SelProd });
                    }

                    // If the add/selection editor is of type document leaf... manage selection
                    if (LayoutManagerProduct != null)
                    {
                        LayoutManagerProduct.SelectedProductGroupChanged(SelProd);
                    }
                }
            }
        }

        /// <summary>
        /// Clears IsSelected depth-first, children before their parent; a null list is ignored.
        /// </summary>
        private void Unselect(List<Item> items)
        {
            if (items != null)
            {
                foreach (var i in items)
                {
                    Unselect(i.Items);
                    i.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Scrolls to the root button and selects it with event args, so the Item tree and owners
        /// are updated too.
        /// </summary>
        private void NavButtonHome_Click(object sender, EventArgs e)
        {
            var btn = ListButtons.First();

            scrvCustom.ScrollToVerticalOffset(btn.GetPosition().Y - 20);

            ButtonProduct_Click(ListButtons.First(), new RoutedEventArgs());
        }
        #endregion
    }
    /// <summary>
    /// Carries the Item whose IsSelected just turned true.
    /// </summary>
    public class ItemSelectedEventArgs : EventArgs
    {
        private Item item;
        public ItemSelectedEventArgs(Item item)
        {
            this.item = item;
        }
        public Item Item
        {
            get { return item; }
            set { item = value; }
        }
    }
    /// <summary>
    /// Navigation node mirroring one product group; ItemId is the group id used in button names.
    /// </summary>
    public class Item : INotifyPropertyChanged
    {
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        private bool mIsSelected;

        public List<Item> Items { get; set; }

        public int ItemId { get; set; }

        public string DisplayName { get; set; }

        public string Products { get; set; }

        public bool ShowDropDown { get; set; }

        public Uri Image { get; set; }

        /// <summary>
        /// ItemSelected fires only on a false-to-true change, so re-selecting an item doesn't
        /// re-enter the diagram; PropertyChanged fires on every set.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                var oldValue = mIsSelected;
                mIsSelected = value;

                if (mIsSelected && !oldValue)
                {
                    ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this));
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
