/*
 * Draws a tree of location types on a canvas, starting from the root property set with Id 1 and
 * placing one toggle button per type, joined by connector lines, with each depth in its own
 * column. Both constructors do the same work and differ only in which receiver is told about a
 * click. DrawTree recurses depth first, advancing a running top position. It shares the lasttop
 * field with the button builder so that each sibling's vertical connector starts at the previous
 * sibling's row. A separate three-level Items list is built for the navigation control. Clicking a
 * button unchecks every other button, then notifies the layout receivers and the
 * LocationTypeSelected event.
 */
namespace ASMS2.UI
{
    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.Navigation;
    using Sydevan.Asms2;
    using Sydevan.Asms2.Localization;
    using Sydevan.Data.Cache;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Interaction logic for PanelLocationTypesDiagram.xaml
    /// </summary>
    public partial class PanelLocationTypesDiagram : UserControl
    {
        /// <summary>
        /// Top position of the most recently drawn sibling at the current depth; the vertical
        /// connector for the next sibling starts here.
        /// </summary>
        private int lasttop = 50;
        /// <summary>
        /// Passed to LayoutManager on every click so the receiver knows which side this panel
        /// serves.
        /// </summary>
        private bool LeftSide = false;

        /// <summary>
        /// Set only by the first constructor; clicks notify it when it is not null.
        /// </summary>
        public LayoutGroupManagerBase LayoutManager { get; set; }
        /// <summary>
        /// Set only by the second constructor; clicks select the type on it when it is not null.
        /// </summary>
        public LayoutLocationType LayoutLocTypes { get; set; }

        public event EventHandler<LocationTypeSelectedEventArgs> LocationTypeSelected;

        /// <summary>
        /// Filled by CreateStorageTree with the root type's name.
        /// </summary>
        public String TypeName { get; set; }
        public List<Item> Items { get; set; }
        /// <summary>
        /// Holds every button drawn on the canvas, so a click can uncheck all the others.
        /// </summary>
        public List<ToggleButton> ListButtons { get; set; }

        public PanelLocationTypesDiagram(LayoutGroupManagerBase layoutGroupManagerBase, bool showOnlyContainers = false, bool isLeftSide = false)
        {
            InitializeComponent();
            LeftSide = isLeftSide;
            // Localizes the caption of the main navigation button.
            NavLocationTypes.NavButtons.First(x => x.IsMain).Content = Languages.GetLocalizedString("locations", "");
            ListButtons = new List<ToggleButton>();

            // Default initial configuration
            var defaultType = CacheFactory.Get<PropertySetTable>().FirstOrDefault(x => x.Id == 1);

            LayoutManager = layoutGroupManagerBase;
            // The root is assumed present in the cache; defaultType.Name is read before any null
            // check.
            CreateStorageTree(defaultType, defaultType.Name, showOnlyContainers);

            Items = new List<Item>();
            foreach (var typeId in defaultType.GetChildPropertySets())
            {
                var type = CacheFactory.Get<PropertySetTable>().FirstOrDefault(a => a.Id == typeId);

                // Outside container mode, "Container" types are shown only when the
                // LOC_ALLOWCONTAINER module is enabled; in container mode only "Container" passes.
                // Children and grandchildren below are added without this filter.
                if ((!showOnlyContainers && (type.Name != "Container" || ApplicationManager.HasModule("LOC_ALLOWCONTAINER"))) ||
                    (showOnlyContainers && type.Name == "Container"))
                {
                    var itemToAdd = new Item();
                    itemToAdd.Items = new List<Item>();
                    itemToAdd.ItemId = type.Id;
                    itemToAdd.DisplayName = type.Name;
                    foreach (var childId in type.GetChildPropertySets())
                    {
                        var childType = CacheFactory.Get<PropertySetTable>().FirstOrDefault(a => a.Id == childId);
                        var itemToAddChildren = new Item();
                        itemToAddChildren.ItemId = childType.Id;
                        itemToAddChildren.DisplayName = childType.Name;
                        itemToAddChildren.Items = new List<Item>();

                        foreach (var grandchildId in childType.GetChildPropertySets())
                        {
                            var grandchildType = CacheFactory.Get<PropertySetTable>().FirstOrDefault(a => a.Id == grandchildId);
                            var itemToAddGrandchildren = new Item();
                            itemToAddGrandchildren.ItemId = grandchildType.Id;
                            itemToAddGrandchildren.DisplayName = grandchildType.Name;
                            itemToAddChildren.Items.Add(itemToAddGrandchildren);
                        }

                        itemToAdd.Items.Add(itemToAddChildren);
                    }

                    Items.Add(itemToAdd);
                }
            }

            // Lets bindings in NavLocationTypes resolve against this panel, for example against
            // Items.
            NavLocationTypes.DataContext = this;
            this.Loaded += PanelLocationTypesDiagram_Loaded;
        }

        public PanelLocationTypesDiagram(LayoutLocationType locType, bool showOnlyContainers = false, bool isLeftSide = false)
        {
            InitializeComponent();
            LeftSide = isLeftSide;
            NavLocationTypes.NavButtons.First(x => x.IsMain).Content = Languages.GetLocalizedString("locations", "");
            ListButtons = new List<ToggleButton>();

            // Default initial configuration
            var defaultType = CacheFactory.Get<PropertySetTable>().FirstOrDefault(x => x.Id == 1);

            LayoutLocTypes = locType;
            CreateStorageTree(defaultType, defaultType.Name, showOnlyContainers);

            Items = new List<Item>();
            foreach (var typeId in defaultType.GetChildPropertySets())
            {
                var type = CacheFactory.Get<PropertySetTable>().FirstOrDefault(a => a.Id == typeId);

                if ((!showOnlyContainers && (type.Name != "Container" || ApplicationManager.HasModule("LOC_ALLOWCONTAINER"))) ||
                    (showOnlyContainers && type.Name == "Container"))
                {
                    var itemToAdd = new Item();
                    itemToAdd.Items = new List<Item>();
                    itemToAdd.ItemId = type.Id;
                    itemToAdd.DisplayName = type.Name;
                    foreach (var childId in type.GetChildPropertySets())
                    {
                        var childType = CacheFactory.Get<PropertySetTable>().FirstOrDefault(a => a.Id == childId);
                        var itemToAddChildren = new Item();
                        itemToAddChildren.ItemId = childType.Id;
                        itemToAddChildren.DisplayName = childType.Name;
                        itemToAddChildren.Items = new List<Item>();

                        foreach (var grandchildId in childType.GetChildPropertySets())
                        {
                            var grandchildType = CacheFactory.Get<PropertySetTable>().FirstOrDefault(a => a.Id == grandchildId);
                            var itemToAddGrandchildren = new Item();
                            itemToAddGrandchildren.ItemId = grandchildType.Id;
                            itemToAddGrandchildren.DisplayName = grandchildType.Name;
                            itemToAddChildren.Items.Add(itemToAddGrandchildren);
                        }

                        itemToAdd.Items.Add(itemToAddChildren);
                    }

                    Items.Add(itemToAdd);
                }
            }

            NavLocationTypes.DataContext = this;
            this.Loaded += PanelLocationTypesDiagram_Loaded;
        }

        /// <summary>
        /// Once the control has loaded, detaches its content and sets the same content again.
        /// </summary>
        private void PanelLocationTypesDiagram_Loaded(object sender, RoutedEventArgs e)
        {
            var curr = this.Content;
            this.Content = null;
            this.Content = curr;
        }

        /// <summary>
        /// Sizes the canvas to the bottom-most top position that DrawTree returns. Example: a root
        /// with two leaf children starts at 50; the first leaf ends at 100 and the second at 150,
        /// so the height is 150.
        /// </summary>
        public void CreateStorageTree(PropertySetTable types, string typeName, bool showOnlyContainers)
        {
            TypeName = typeName;
            var maxTopPosition = DrawTree(0, 50, types, showOnlyContainers);
            canvCustom.Height = maxTopPosition;
        }

        /// <summary>
        /// Draws one button per visible child of ps at the given level, recursing into each child
        /// with the same running top. It returns the top position reached after the whole subtree.
        /// A first child shares its parent's row, while later siblings start at the top returned by
        /// the previous sibling's subtree.
        /// </summary>
        private int DrawTree(int level, int lastMaxTopPosition, PropertySetTable ps, bool showOnlyContainers)
        {
            if (ps == null)
            {
                return 0;
            }

            if (level == 0)
            {
                // Callers pass 0 for the root, but the root itself is not drawn, so its children
                // start in column 1.
                level = 1;
            }

            int seq = 0;
            // Display button
            if (ps.GetChildPropertySets().Count >= 0)
            {
                // Remembered so that lasttop can be restored after this level's children are
                // drawn. A recursive call into a child resets lasttop to the child's own row,
                // which is what the next sibling's connector needs.
                var lstop = lastMaxTopPosition;
                foreach (var t in ps.GetChildPropertySets())
                {
                    // Get PropertySet
                    var ps1 = CacheFactory.Get<PropertySetTable>().Where(x => x.Id == t).FirstOrDefault();

                    // In tree mode with showOnlyContainers, only types named "Location" or "Space"
                    // are excluded. This differs from the Items filter in the constructors.
                    if (ps1 != null &&
                        ((!showOnlyContainers && (ps1.Name != "Container" || ApplicationManager.HasModule("LOC_ALLOWCONTAINER"))) ||
                        (showOnlyContainers && ps1.Name != "Location" && ps1.Name != "Space")))
                    {
                        createCustomView_LocationButton(canvCustom, level, seq, lastMaxTopPosition, ps1);

                        var lev = level + 1;

                        // The child's subtree returns the next free top, which the following
                        // sibling uses as its row.
                        lastMaxTopPosition = DrawTree(lev, lastMaxTopPosition, ps1, showOnlyContainers);
                        seq++;
                    }
                }

                // Example: children A and B at top 50. A is drawn at 50, and its subtree returns
                // 150 and resets lasttop to 50. B is then drawn at 150 with a connector from 70
                // down to 171.
                lasttop = lstop;
            }

            // End Node contains 0 or N childs
            if (ps.GetChildPropertySets().Count == 0)
            {
                // Only a type with no child ids at all takes up a 50-unit row. A type whose
                // children are all filtered out adds no height.
                lastMaxTopPosition += 50;
            }

            return lastMaxTopPosition;
        }

        /// <summary>
        /// Creates an 80×40 toggle button for locationType at column x = 150·level + 20, for
        /// example 170 for level 1 and 320 for level 2. It then adds the connector lines around the
        /// button, using and updating lasttop.
        /// </summary>
        private void createCustomView_LocationButton(Canvas canvas, int level, int seq, int topPosition, PropertySetTable locationType)
        {
            ToggleButton button = new ToggleButton();
            ListButtons.Add(button);
            button.Height = 40;
            button.Width = 80;
            button.DataContext = locationType;

            TextBlock txt = new TextBlock();
            txt.FontSize = 12;
            txt.TextAlignment = TextAlignment.Center;
            txt.TextWrapping = TextWrapping.Wrap;

            // Uses the translated label and falls back to the raw type name when it is blank.
            var typeName = TranslationManager.GetTranslationPropertySetLabel(null, locationType.Id);

            if (string.IsNullOrWhiteSpace(typeName))
            {
                typeName = locationType.Name;
            }

            txt.Text = typeName;
            button.Content = txt;

            var tooltip = TranslationManager.GetTranslationPropertySetTooltip(null, locationType.Id);
            if (tooltip != null)
            {
                button.ToolTip = tooltip;
            }

            button.Click += new RoutedEventHandler(ButtonLocationType_Click);
            // Default background; levels 1 to 3 override it below, and deeper levels keep it.
            button.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFCDE6CC"));

            if (level == 0)
            {
                button.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFCDE6CC"));
            }

            if (level == 1)
            {
                button.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFBADBE0"));
            }

            if (level == 2)
            {
                button.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFE6BFBF"));
            }

            if (level == 3)
            {
                button.Background = new SolidColorBrush(Colors.LightGray);
            }

            int left = 150 * level + 20;
            Canvas.SetLeft(button, left);
            Canvas.SetTop(button, topPosition);

            canvas.Children.Add(button);

            if (level != 0)
            {
                // Horizontal stub from the parent's column gap into the button, at the button's
                // vertical middle (top + 20).
                Line left1 = new Line();
                left1.StrokeThickness = 2;
                left1.Stroke = System.Windows.Media.Brushes.Black;
                left1.X1 = left - 40;
                left1.X2 = (left);
                left1.Y1 = topPosition + 20;
                left1.Y2 = topPosition + 20;
                canvas.Children.Add(left1);
            }

            if (locationType.GetChildPropertySets().Count > 0)
            {
                // Outgoing stub from the button's right edge (left + 80) toward the next column,
                // drawn only when the type has child ids.
                Line right1 = new Line();
                right1.StrokeThickness = 2;
                right1.Stroke = System.Windows.Media.Brushes.Black;
                right1.X1 = left + 80;
                right1.X2 = left + 120;
                right1.Y1 = topPosition + 20;
                right1.Y2 = topPosition + 20;
                canvas.Children.Add(right1);
            }

            if (level != 0 && seq != 0)
            {
                // For siblings after the first, draws a vertical line in the column gap from the
                // previous sibling's middle (lasttop + 20) down to this button's middle. It then
                // records this row as the new lasttop.
                Line left2 = new Line();
                left2.StrokeThickness = 2;
                left2.Stroke = System.Windows.Media.Brushes.Black;
                left2.X1 = left - 40;
                left2.X2 = (left) - 40;
                left2.Y1 = topPosition - 30;
                left2.Y2 = (topPosition) + 21;
                var pos = lasttop;

                left2.Y1 = pos + 20;
                lasttop = topPosition;
                canvas.Children.Add(left2);
            }
        }

        /// <summary>
        /// Marks the clicked button with a thicker border and unchecks and thins every other
        /// button. It then tells LayoutManager, LayoutLocTypes and event subscribers which type was
        /// chosen; DataContext holds the PropertySetTable set when the button was built.
        /// </summary>
        private void ButtonLocationType_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as ToggleButton;
            var type = button.DataContext as PropertySetTable;
            button.BorderThickness = new Thickness(2);
            foreach (ToggleButton but in ListButtons)
            {
                if (but != button)
                {
                    but.IsChecked = false;
                    but.BorderThickness = new Thickness(1);
                }
            }

            if (LayoutManager != null)
            {
                LayoutManager.SelectedLocationTypeChanged(type, LeftSide);
            }

            if (LayoutLocTypes != null)
            {
                LayoutLocTypes.SelectLocationType(type);
            }

            OnLocationTypeSelected(new LocationTypeSelectedEventArgs(type));
        }

        protected virtual void OnLocationTypeSelected(LocationTypeSelectedEventArgs e)
        {
            LocationTypeSelected?.Invoke(this, e);
        }

        private void ButtonAddProductType_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>Product Type</summary>
        public class SelectedProductType : EventArgs
        {
            public PropertySetTable ProductType { get; set; }
        }
    }
}
