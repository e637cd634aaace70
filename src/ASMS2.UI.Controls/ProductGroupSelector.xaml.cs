/*
 * Lets the user pick one product group from a lookup list. It raises SelectionChanged when a group
 * becomes selected and BackPressed when the back button is clicked. Callers assign ProductGroups
 * to fill the list before setting SelectedProductGroupId, because that setter searches the
 * assigned list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Sydevan.Asms2.DataModelling;
using Sydevan.Asms2.Localization;

namespace ASMS2.UI.Controls
{
    /// <summary>
    /// Interaction logic for ProductGroupSelector.xaml
    /// </summary>
    public partial class ProductGroupSelector : UserControl
    {
        public event RoutedPropertyChangedEventHandler<ProductGroupTable> SelectionChanged;			
        public event EventHandler BackPressed;
        List<ProductGroupTable> productgroups;
		
        public List<ProductGroupTable> ProductGroups
        {
            get { return productgroups; }
            set
            {
                // The items are copied into a new list, so later changes to the caller's list do
                // not show in the lookup; a null value throws in the foreach.
                productgroups = new List<ProductGroupTable>();
                foreach (ProductGroupTable pg in value)
                {
                    productgroups.Add(pg);
                }
                LookUpProductGroups.ItemsSource = productgroups;
            }
        }

        
        /// <summary>Constructor</summary>
        /// <param name="HideBackButton">if <c>true</c> the back button is collapsed.</param>
        public ProductGroupSelector(bool HideBackButton)
        {
            InitializeComponent();
            // The parameterless constructor passes true, so the back button is only shown when
            // false is passed here.
            if (HideBackButton)
            {
                Back.Visibility = Visibility.Collapsed;
            }
            // The handlers are attached after InitializeComponent, because the named controls
            // exist only from then on.
            LookUpProductGroups.SelectedIndexChanged += new RoutedEventHandler(LookUpProductGroups_SelectedIndexChanged);
            Back.Click += new RoutedEventHandler(Back_Click);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductGroupSelector"/> class.
        /// Creates a non back button, default instance. For back button use <see cref="ProductGroupSelector.ProductGroupSelector(bool)"/> constructor.
        /// </summary>
        public ProductGroupSelector() : this(true) { }
        
        
        
        /// <summary>
        /// Gets the id of the selected original product group.
        /// </summary>
        /// <value>The id of the selected product group, or -1 if none is selected.</value>
        public int SelectedOriginalProductGroupId { get { if (SelectedProductGroup != null) return SelectedProductGroup.Id; return -1; } }

        public int SelectedProductGroupId
        {
            get
            {
                if (SelectedProductGroup == null)
                    return -1;
                return SelectedProductGroup.Id;
            }
            set
            {


                // ProductGroups must be assigned first, or this loop throws on the null list. An
                // id with no match leaves the selection unchanged, and with duplicate ids the last
                // match wins.
                foreach (ProductGroupTable pg in ProductGroups)
                {
                    if (pg.Id == value)
                        LookUpProductGroups.SelectedItem = pg;

                }
            }
        }

        public ProductGroupTable SelectedProductGroup
        {
            get
            {
                if (LookUpProductGroups.SelectedItem == null) return null;
                // An item of any other type is logged and treated as no selection, so callers see
                // null or -1.
                var selectedItem = LookUpProductGroups.SelectedItem as ProductGroupTable;
                if (selectedItem == null)
                {
                    ASMS2.Common.Logger.Error("Selected item is not a ProductGroup");
                    return null;
                }
                return selectedItem;
            }
        }

        void LookUpProductGroups_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            ProductGroupTable pg=this.SelectedProductGroup;
            // Clearing the selection raises nothing, and the old value is always passed as null.
            if (pg!= null && this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new RoutedPropertyChangedEventArgs<ProductGroupTable>(null, pg));
            }
        }



        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (BackPressed != null)
            {
                // Null is passed as the event arguments, so handlers must not read them.
                BackPressed(this, null);
            }
        }

    }
}
