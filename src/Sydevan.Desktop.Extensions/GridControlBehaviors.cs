/*
 * Keeps an attached CurrentItemId value in step with the focused row of a DevExpress grid, in both
 * directions. When the grid's current item changes, the instance handler writes the focused row's
 * Id into the attached property. When the property is set from outside, for example by a binding
 * or by GridExtensions.SetItemsSource, the static change callback moves focus to the row whose Id
 * matches. Both directions go through the same attached property, and the callback's comparison
 * stops a grid-originated change from refocusing the row.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Xaml;

namespace Sydevan.Desktop.Extensions
{
    public class GridControlBehaviors : Behavior<GridControl>
    {
        public static readonly DependencyProperty CurrentItemIdProperty =
            Define<object>("CurrentItemIdProperty", OnCurrentItemIdChanged);

        /// <summary>
        /// Strips a trailing "Property" before registering, so "CurrentItemIdProperty" is
        /// registered under the name "CurrentItemId".
        /// </summary>
        private static DependencyProperty Define<T>(string name, PropertyChangedCallback callback = null)
        {
            if (name.EndsWith("Property"))
            {
                name = name.Substring(0, name.Length - "Property".Length);
            }
            return DependencyProperty.RegisterAttached(name, typeof(T), typeof(GridControlBehaviors), new UIPropertyMetadata(callback));
        }

        public GridControlBehaviors()
        {
        }

        public int? CurrentItemId
        {
            get
            {
                // The "as int?" conversion yields null when the stored value is not an int, for
                // example an Id stored as another numeric type.
                return AssociatedObject.GetValue(CurrentItemIdProperty) as int?;
            }
            set
            {
                AssociatedObject.SetValue(CurrentItemIdProperty, value);
            }
        }


        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.CurrentItemChanged += AssociatedObject_CurrentItemChanged;
            AssociatedObject.CurrentColumnChanged += AssociatedObject_CurrentColumnChanged;
        }

        private void AssociatedObject_CurrentColumnChanged(object sender, CurrentColumnChangedEventArgs e)
        {
            
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject != null)
            {
                AssociatedObject.CurrentItemChanged -= AssociatedObject_CurrentItemChanged;
                AssociatedObject.CurrentColumnChanged -= AssociatedObject_CurrentColumnChanged;
            }
        }

        /// <summary>
        /// Static callback shared by every grid using the attached property; the sender is the grid
        /// whose value changed.
        /// </summary>
        private static void OnCurrentItemIdChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var grid = sender as GridControl;
            if (grid != null)
            {
                int? oldValue = null;
                if(grid.GetCurrentRow() != null)
                {
                    oldValue = grid.GetCurrentRow().Id;
                }
                int? newvalue = e.NewValue as int?;
                // When the change came from the grid itself, the current row already has the new
                // Id, so focus is left alone; this avoids re-focusing the row that triggered the
                // change.
                if (oldValue != newvalue)
                {
                    grid.View.FocusedRowHandle = grid.FindRowByValue("Id", newvalue);
                }
            }
        }

        private void AssociatedObject_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Writes the focused row's Id cell value, which in turn runs OnCurrentItemIdChanged;
            // that call finds old and new Ids equal and does nothing more.
            AssociatedObject.SetValue(CurrentItemIdProperty, AssociatedObject.GetCurrentItemId());
        }
    }
}
