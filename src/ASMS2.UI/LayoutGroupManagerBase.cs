/*
 * Abstract base for layout-group managers. It holds the managed control and a shared WorkSpace,
 * and it declares the selection callbacks that subclasses must handle. It also offers a recursive
 * visual-tree search, property-change notification and a helper that runs actions on the UI
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DevExpress.Xpf.Docking;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Grid;


using Sydevan.Asms2;
using Sydevan.Asms2.DataModelling;
using Sydevan.Asms2.Localization;


using ASMS2.BO;
using System.Windows.Media;
using System.ComponentModel;


namespace ASMS2.UI
{
    public abstract class LayoutGroupManagerBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Derived managers assign this field and cast it to their own group type.
        /// </summary>
        protected UserControl LayoutGroup;

        public abstract void SelectedProductGroupChanged(ProductGroupTable productGroup);
        public abstract void SelectedLocationTypeChanged(PropertySetTable locationType);
        public abstract void SelectedLocationTypeChanged(PropertySetTable data, bool leftSide);


        /// <summary>
        /// Depth-first search that returns the first element of type T whose Name equals childName.
        /// When childName is null or empty, it returns the first T it finds. It returns null if
        /// nothing matches.
        /// </summary>
        public static T FindChild<T>(FrameworkElement parent, string childName)
            where T : FrameworkElement
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            T foundChild = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            // An element with no visual children is searched through its Content instead, if it is
            // a ContentControl.
            if (childrenCount == 0)
            {
                var ctrl = parent as ContentControl;

                if (ctrl != null && ctrl.Content != null)
                {
                    FrameworkElement child = ctrl.Content as FrameworkElement;
                    if (child != null)
                    {
                        // In this branch the name must match even when childName is empty.
                        if (child is T && child.Name == childName)
                        {
                            foundChild = child as T;

                        }
                        else
                        {
                            foundChild = FindChild<T>(child, childName);
                        }
                    }

                }
            }
            else
            {

                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    T childType = child as T;

                    FrameworkElement fChild = child as FrameworkElement;

                    if (childType == null)
                    {
                        if (fChild == null)
                            continue;

                        // A child that is not a T is searched recursively, and the first match
                        // ends the loop.
                        foundChild = FindChild<T>(fChild, childName);

                        if (foundChild == null)
                            continue;
                        else
                            break;

                    }
                    else if (!string.IsNullOrEmpty(childName))
                    {
                        
                        // A T with the wrong name is not returned; its own subtree is searched
                        // instead.
                        if (fChild == null || fChild.Name != childName)
                        {
                            foundChild = FindChild<T>(fChild, childName);
                            if (foundChild == null)
                                continue;
                            break;
                        }
                        else
                        {
                            foundChild = (T)child;
                            break;
                        }
                    }
                    else
                    {
                        // With no name given, the first T child wins.
                        foundChild = (T)child;
                        break;
                    }
                }
            }

            return foundChild;
        }
        public WorkSpace WorkSpace { get; set; }

        #region implement INotifyPropertyChanged interface

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name, only if something is listening.
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        public void UIInvoke(System.Action a)
        {
            // Dispatcher.Invoke is synchronous: the caller waits until the action has run on the
            // UI thread. This requires Application.Current to be set.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, a);
        }

    }
}
