/*
 * Controls the product-group layout. The constructor creates a LayoutGroupProduct view, stores it
 * in the base LayoutGroup and links the view back to this manager and the workspace. When a
 * product group is picked, SelectedProductGroupChanged checks whether unsaved edits may be
 * dropped. It then records the group, updates the labels, clears the details grid and reloads the
 * parent grid for that group. Exceptions from the constructor and the reload go to
 * ApplicationManager.ManageException and are not rethrown.
 */
using DevExpress.Xpf.Bars;
using ASMS2.Common;
using DevExpress.Xpf.Editors;
using Sydevan.Asms2;
using Sydevan.Asms2.DataModelling;
using Sydevan.Asms2.Reception;
using Sydevan.Asms2.Delete;
using Sydevan.Asms2.Export;
using ASMS2.BO;
using ASMS2.ClientSVC;
using Sydevan.UI;
using Sydevan.UI.Modal;
using ASMS2.UI.Reports;
using ASMS2.BL;
using ASMS2.BO.EF;
using ASMS2.DAL;
using System.Windows;
using System;
using Sydevan.Asms2.Localization;

namespace ASMS2.UI
{
    public class LayoutGroupProductGroupManager : LayoutGroupManagerBase
    {

        /// <summary>
        /// The cast works only while LayoutGroup holds a LayoutGroupProduct, as set in the
        /// constructor; any other type stored there makes this accessor throw InvalidCastException.
        /// </summary>
        public LayoutGroupProduct LayoutGroupProduct { get { return (LayoutGroupProduct)LayoutGroup; } }

        internal ProductGroupTable currentProductGroup;


        #region Layout Controller
        public LayoutGroupProductGroupManager(WorkSpace workSpace)
        {
            try
            {
                WorkSpace = workSpace;
                this.LayoutGroup = new LayoutGroupProduct();
                // These back-references let the view reach this manager and the workspace; they
                // are set after LayoutGroup because the accessor reads LayoutGroup.
                LayoutGroupProduct.LayoutManager = this;
                LayoutGroupProduct.WorkSpace = workSpace;
                
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }
        #endregion

        #region Events handlers
        
        #endregion
        
#pragma warning disable IDE1006 // Naming Styles
        private void barManagerParent_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var command = e.Item as BarButtonItem;
        }
#pragma warning restore IDE1006 // Naming Styles
        #region Actions


        #endregion

        #region Utils
        public override void SelectedLocationTypeChanged(PropertySetTable selectedProductType)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        public override void SelectedProductGroupChanged(ProductGroupTable productGroup)
        {
            // Returning here leaves currentProductGroup and the whole view unchanged, so if the
            // discard is refused the previous group stays on screen.
            if (!this.LayoutGroupProduct.CanContinueIfDirty())    
                return;
            
            currentProductGroup = productGroup;
            
            // productGroup is dereferenced outside the try block, so a null argument throws to the
            // caller after currentProductGroup has already been set.
            this.LayoutGroupProduct.LblDescription.Content =productGroup.Name;
            this.LayoutGroupProduct.DetailsGrid.Children.Clear();
            this.LayoutGroupProduct.PanelMaster.Caption = Languages.GetLocalizedString("productsInGroup","") +" "+ productGroup.Name;
                      
            this.LayoutGroupProduct.EnterLoadingParentGrid();
            try
            {
                this.LayoutGroupProduct.simpleselector.SelectedProductGroupId = productGroup.Id;
                
                this.LayoutGroupProduct.ReloadParentGrid();
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);

            }
            // This runs after the catch, not in a finally; because the catch swallows reload
            // errors, the loading state is still exited on both paths.
            this.LayoutGroupProduct.ExitLoadingParentGrid();
        }
        public override void SelectedLocationTypeChanged(PropertySetTable data, bool leftSide)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (Exception ex)
            {
                ApplicationManager.ManageException(ex);
            }
        }

        #endregion
    }
}
