/*
 * Builds a product-group picker from the cached ProductGroupTable and ProductGroupTreeTable rows,
 * rooted at the group with Id 1. Initialize fills Items, a three-level list of Item entries for
 * the navigation bar, then DrawTree lays out the whole hierarchy recursively on canvCustom as
 * toggle buttons joined by lines. Choosing an Item scrolls to the button whose name encodes the
 * same id and clicks it. A click marks that button, unmarks the others and passes its group to
 * LayoutManagerProduct and, by reflection, to the parent control. IsObsolete compares version
 * numbers taken at construction with the current static ones.
 */
using Sydevan.Asms2.DataModelling;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Navigation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ASMS2.UI
{
    public partial class PanelProductGroups : UserControl
    {
        /// <summary>
        /// Snapshots taken in Initialize; IsObsolete becomes true once either static counter moves
        /// past them.
        /// </summary>
        private int MyProductGroupsVersion;
        private int MyDatabaseVersion;
        private UserControl parent;
        private ICommand _BackCommand;

        public bool IsObsolete { get => LayoutProductGroupsModeling.ProductGroupsVersion != MyProductGroupsVersion || Sydevan.Data.Metadata.DbSchema.schemaVersion != MyDatabaseVersion; }

        public LayoutGroupManagerBase LayoutManagerProduct { get; set; }
        public List<Item> Items { get; set; }

        public List<ToggleButton> ListButtons { get; set; }

        /// <summary>
        /// Top of the previous sibling's button, so the next sibling's vertical connector starts
        /// there; it starts at 35 because the root is drawn at top 35.
        /// </summary>
        private int lasttop = 35;

        /// <summary>
        /// Initialize runs before the manager is assigned, but the first selection happens in the
        /// Loaded handler, so it still reaches LayoutManagerProduct.
        /// </summary>
        public PanelProductGroups(LayoutGroupManagerBase layoutGroupManagerBase)
        {
            InitializeComponent();
            Initialize();
            LayoutManagerProduct = layoutGroupManagerBase;
        }

        /// <summary>
        /// Same as the other constructor, except that selections are forwarded to this control by
        /// reflection instead of to a layout manager.
        /// </summary>
        public PanelProductGroups(UserControl control)
        {
            InitializeComponent();
            Initialize();
            parent = control;
        }

        private void Initialize()
        {
            MyDatabaseVersion = Sydevan.Data.Metadata.DbSchema.schemaVersion;
            MyProductGroupsVersion = LayoutProductGroupsModeling.ProductGroupsVersion;
            // The root is the group with Id 1; if it is absent, rootProductGroup is null and the
            // next line throws.
            var rootProductGroup = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().FirstOrDefault(x => x.Id == 1);
            NavProducts.NavButtons.First(x => x.IsMain).Content = rootProductGroup.Label;
            this.Items = new List<Item>();
            var item = new Item();
            item.Image = new System.Uri(string.Format("pack://application:,,,/ASMS2UI;component/Images/Menu/Home_32x32.png"));
            item.ItemId = rootProductGroup.Id;
            // The root item only scrolls to the root button, so it shows no drop-down.
            item.DisplayName = "All Products";
            item.ItemSelected += itz_ItemSelected;
            
            item.ShowDropDown = false;
            this.Items.Add(item);

            // Tree rows whose Id is the root give its direct children; each child item gets its
            // own children and grandchildren, so the list goes three levels below the root.
            var lpg1 = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTreeTable>().Where(b => b.Id == rootProductGroup.Id);
            
            foreach (var pg in lpg1)
            {
                var x = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().FirstOrDefault(a => a.Id == pg.ChildId);
                var p = new Item();
                p.Items = new List<Item>();
                p.ItemId = x.Id;
                p.DisplayName = x.Label;
                p.ItemSelected += itz_ItemSelected;
                // The drop-down flag comes from Children, while the nested entries come from tree
                // rows.
                p.ShowDropDown = x.Children.Count() > 0;
                var luflChildrenPg = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTreeTable>().Where(b => b.Id == x.Id);

                foreach (var childPg in luflChildrenPg)
                {
                    var childrenX = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().FirstOrDefault(a => a.Id == childPg.ChildId);
                    var childp = new Item();
                    childp.ItemId = childrenX.Id;
                    childp.DisplayName = childrenX.Label;
                    childp.ItemSelected += itz_ItemSelected;
                    childp.Items = new List<Item>();
                    childp.ShowDropDown = childrenX.Children.Count() > 0;
                    var luflgrandChildrenPg = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTreeTable>().Where(b => b.Id == childrenX.Id);

                    // Grandchild items get no Items list and keep the default ShowDropDown.
                    foreach (var grandchildPg in luflgrandChildrenPg)
                    {
                        var grandchildrenX = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().FirstOrDefault(a => a.Id == grandchildPg.ChildId);
                        var childc = new Item();
                        childc.ItemId = grandchildrenX.Id;
                        childc.DisplayName = grandchildrenX.Label;
                        childc.ItemSelected += itz_ItemSelected;
                        childp.Items.Add(childc);
                    }
                    p.Items.Add(childp);
                }

                this.Items.Add(p);
            }

            // Makes this control the binding source for Items and the commands inside Grid.
            this.Grid.DataContext = this;

            TileBarProducts.SelectionChanged += new SelectionChangedEventHandler(TileBarProducts_SelectionChanged);

            CreateProductTree(rootProductGroup, rootProductGroup.Name);
        }

        /// <summary>
        /// Clears IsSelected on every item and then sets it on the new selection, so at most one
        /// Item is flagged.
        /// </summary>
        private void TileBarProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TileBar lb = sender as TileBar;

            foreach (var item in lb.Items)
            {
                ((Item)item).IsSelected = false;
            }

            (lb.SelectedItem as Item).IsSelected = true;
        }

        private void itz_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            Item item = e.Item;
            var id = item.ItemId;
            // Must match the name createCustomView_ProductButton gives each button.
            var dbutton = "Btn_" + id.ToString();
            foreach (var button in ListButtons)
            {
                if (dbutton == button.Name)
                {
                    // Scrolls the matching button into view, 20 units below the top edge.
                    this.scrvCustom.ScrollToVerticalOffset(button.GetPosition().Y - 20);
                    // Called with null args; ButtonProduct_Click does not read them.
                    ButtonProduct_Click(button, null);
                }
            }
        }

        /// <summary>
        /// custom toggle button product groups diagram
        /// </summary>
        /// <param name="types"></param>
        /// <param name="typeName"></param>
        public void CreateProductTree(ProductGroupTable types, string typeName)
        {
            // A new list is made for each diagram, and every button drawn is added to it.
            ListButtons = new List<ToggleButton>();
            // DrawTree returns the lowest top position reached; that becomes the canvas height so
            // the scroll viewer covers every row.
            int max = DrawTree(0, 35, types);
            this.canvCustom.Height = max;
            // The initial selection waits for Loaded, by which time the constructor has set the
            // manager or parent.
            this.Loaded += PanelProductGroups_Loaded;
        }

        /// <summary>
        /// selects the pressed button, or the first one, once the panel is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PanelProductGroups_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the initial selection happen only once, even if the panel
            // is loaded again.
            this.Loaded -= PanelProductGroups_Loaded;
            // Keeps a pressed button if there is one, else takes the first, the root, which
            // DrawTree always draws for a non-null group.
            var x = (ListButtons.FirstOrDefault(b => b.IsPressed) ?? ListButtons.First());
            ButtonProduct_Click(x, null);
        }

        /// <summary>
        /// here is the custom controls created programmatically
        /// </summary>
        /// <param name="level"></param>
        /// <param name="lastMaxTopPosition"></param>
        /// <param name="ps"></param>
        private int DrawTree(int level, int lastMaxTopPosition, ProductGroupTable ps)
        {
            // Each child is placed at the current top and drawn recursively; only groups with an
            // empty Children add 40 to the top. Example: a root with two leaf children, starting
            // at 35: root and first child at 35, first child returns 75, second child at 75
            // returns 115, canvas height 115.
            if (ps == null)
                return 0;
            if (level == 0)
            {
                createCustomView_ProductButton(this.canvCustom, 0, 0, lastMaxTopPosition, ps);
                level = 1;
            }

            // Position among siblings; 0 means the first child, which gets no vertical connector.
            int seq = 0;

            var lpg1 = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTreeTable>().Where(b => b.Id == ps.Id);
            
            if (lpg1.Count() > 0)
            {
                // The first child sits level with its parent, so this value is the parent's top.
                int tmpLastTop = lastMaxTopPosition;
                foreach (var pg in lpg1)
                {
                    ProductGroupTable p = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTable>().FirstOrDefault(a => a.Id == pg.ChildId);
                    createCustomView_ProductButton(this.canvCustom, level, seq, lastMaxTopPosition, p);
                    int levelinc = level + 1;
                    // The returned top is where the next sibling goes, below all of this child's
                    // descendants.
                    lastMaxTopPosition = DrawTree(levelinc, lastMaxTopPosition, p);
                    seq++;
                }
                // Restoring lasttop to this node's top lets the next sibling of this node draw its
                // vertical line up from here rather than from a deep descendant.
                lasttop = tmpLastTop;
            }

            if (ps.Children.Count() == 0)
            {
                lastMaxTopPosition = lastMaxTopPosition + 40;
            }
            return lastMaxTopPosition;
        }


        /// <summary>
        /// Custom controls: custom buttons plus custom lines
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="level"></param>
        /// <param name="seq"></param>
        /// <param name="topPosition"></param>
        /// <param name="prodGroup"></param>
        private void createCustomView_ProductButton(Canvas canvas, int level, int seq, int topPosition, ProductGroupTable prodGroup)
        {

            ToggleButton cb = new ToggleButton();
            cb.Height = 35;
            cb.Width = 80;
            cb.Name = "Btn_" + prodGroup.Id.ToString();
            cb.DataContext = prodGroup;
            ListButtons.Add(cb);

            TextBlock tb = new TextBlock();
            tb.FontSize = 12;
            tb.TextAlignment = TextAlignment.Center;
            tb.TextWrapping = TextWrapping.Wrap;
            tb.Text = prodGroup.Label;
            cb.Content = tb;

            cb.Click += ButtonProduct_Click;
         
            // Levels 0 to 3 each get a colour; deeper levels keep this default.
            cb.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFCDE6CC");
            if (level == 0)
                cb.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFCDE6CC");

            if (level == 1)
                cb.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFBADBE0");

            if (level == 2)
                cb.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFE6BFBF");

            if (level == 3)
                cb.Background = new SolidColorBrush(Colors.LightGray);

            // Columns are 150 apart, 20 from the left: level 0 at 20, level 1 at 170, level 2 at
            // 320.
            int leftPosition = level * 150 + 20;
            Canvas.SetLeft(cb, leftPosition);
            Canvas.SetTop(cb, topPosition);
            canvas.Children.Add(cb);
            if (level != 0)
            {
                Line line = new Line();
                line.StrokeThickness = 2;
                line.Stroke = Brushes.Black;
                // Incoming stub from 40 left of the button to its edge, at top+20, about
                // mid-height of the 35-high button.
                line.X1 = leftPosition - 40;
                line.X2 = leftPosition + 0;
                line.Y1 = topPosition + 20;
                line.Y2 = topPosition + 20;
                canvas.Children.Add(line);
            }

            // Outgoing stub from the 80-wide button's right edge across 40 units, drawn only when
            // tree rows list children.
            var ch = Sydevan.Data.Cache.CacheFactory.Get<ProductGroupTreeTable>().Where(b => b.Id == prodGroup.Id);
            if (ch.Count() > 0)
            {
                Line line = new Line();
                line.StrokeThickness = 2;
                line.Stroke = Brushes.Black;
                line.X1 = leftPosition + 80;
                line.X2 = leftPosition + 120;
                line.Y1 = topPosition + 20;
                line.Y2 = topPosition + 20;
                canvas.Children.Add(line);
            }

            if (level != 0)
            {
                // Vertical connector at the incoming stub's x, from the previous sibling's top+20
                // down to this button's top+21, joining the two stubs.
                if (seq != 0)
                {
                    Line line = new Line();
                    line.StrokeThickness = 2;
                    line.Stroke = Brushes.Black;
                    line.X1 = leftPosition - 40;
                    line.X2 = leftPosition - 40;
                    line.Y1 = topPosition - 30;
                    line.Y2 = topPosition + 21;

                    // Records this button's top as the start for the next sibling's connector.
                    int tmp = lasttop;
                    lasttop = topPosition;
                    line.Y1 = tmp + 20;
                    canvas.Children.Add(line);
                }
            }
        }


        public ICommand BackCommand
        {
            get
            {
                return _BackCommand;
            }
            set
            {
                _BackCommand = value;
            }
        }

        private void Switch()
        {
            // Calls the parent's public parameterless SwitchToSimpleSelector by reflection; the
            // call fails if the parent has no such method.
            if (parent != null)
                parent.GetType().GetMethod("SwitchToSimpleSelector").Invoke(parent, new object[] { });

            var s = LayoutManagerProduct as LayoutGroupProductGroupManager;
            if (s != null)
            {
                s.LayoutGroupProduct.SwitchToSimpleSelector();
            }
        }

        public ICommand SimpleViewCommand
        {
            get
            {
                // Each read returns a new handler that calls Switch.
                return new CommandHandler(() =>
                {
                    Switch();
                }, true);
            }
        }

        private void ButtonProduct_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            // A thicker border marks the chosen button even when the call is programmatic, where
            // IsChecked is not changed.
            tb.BorderThickness = new Thickness(2);

            foreach (var b in ListButtons)
            {
                if (b != tb)
                {
                    // Unchecks every other button, so at most the clicked one stays checked.
                    b.IsChecked = false;
                    b.BorderThickness = new Thickness(1);
                }
            }
            var p = tb.DataContext as ProductGroupTable;
            if (p == null)
                return;

            // Both listeners are told if both are set; the parent must expose a public
            // SelectedProductGroupChanged that takes one argument.
            if (this.LayoutManagerProduct != null)
                this.LayoutManagerProduct.SelectedProductGroupChanged(p);
            if (parent != null)
                parent.GetType().GetMethod("SelectedProductGroupChanged").Invoke(parent, new object[] { p });
        }

        private void GrandChildBar_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }
    }
}
