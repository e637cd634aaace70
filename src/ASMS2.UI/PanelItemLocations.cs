/*
 * Builds grid panels that list item location rows from the shared WorkSpace, either for a chosen
 * location and product type or for a single product. Each CreateDocPanel_ItemLocations overload
 * first records the current selection in SelectedLocation, SelectedProduct and IsToLocation. It
 * then finds the product type node in WorkSpace.MetadataProductTypes. Finally it returns either a
 * placeholder panel or a grid, which ASMS2DatagridManager builds from a new WorkSpace holding the
 * rows to show. The placeholder is created once and reused, and its message depends on which
 * selection the last overload call set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ASMS2.UI.Controls;
using Sydevan.Data;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using ASMS2.Common;
using ASMS2.BO;
using ASMS2.BL;
using System.Windows.Controls;
using ASMS2.ClientSVC;
using ASMS2.DAL;
using Sydevan.Asms2.Localization;
using ASMS2.UI.Reports;
using DevExpress.Xpf.Bars;
using Product = ASMS2.BO.Product;

namespace ASMS2.UI
{
    class PanelItemLocations
    {
        /// <summary>
        /// Placeholder created on first use and then shared; later calls only update its type id,
        /// message, margin and caption.
        /// </summary>
        ASMS2.UI.Controls.GridContainerControl _emptyitemsinlocationpanel;

        WorkSpace WorkSpace { get; set; }
        LayoutGroupManagerBase LayoutGroupManager { get; set; }

        Sydevan.Asms2.Location SelectedLocation { get; set; }
        Product SelectedProduct { get; set; }

        bool IsToLocation { get; set; }

        public PanelItemLocations(WorkSpace workSpace, LayoutGroupManagerBase layoutGroupManagerBase)
        {
            WorkSpace = workSpace;
            LayoutGroupManager = layoutGroupManagerBase;
        }

        /// <summary>
        /// Returns the shared placeholder, creating it on the first call. The product message is
        /// applied after the location message, so it wins if both selections are set. If neither is
        /// set, the content left by the previous call stays.
        /// </summary>
        public GridContainerControl GetEmptyItemsPanel(int productTypeId, string productTypeName)
        {
            if (_emptyitemsinlocationpanel == null)
            {
                _emptyitemsinlocationpanel = new Controls.GridContainerControl(true, true);
                _emptyitemsinlocationpanel.IsEmpty = true;
            }

            _emptyitemsinlocationpanel.ProductTypeId = productTypeId;
            if (SelectedLocation != null)
                _emptyitemsinlocationpanel.SetContent(Languages.GetLocalizedString("noItemsForLocation", ""));
            if (SelectedProduct != null)
                _emptyitemsinlocationpanel.SetContent(Languages.GetLocalizedString("noItemsForProduct", ""));

            _emptyitemsinlocationpanel.Margin = new Thickness(5);
            _emptyitemsinlocationpanel.Caption = productTypeName;
            return _emptyitemsinlocationpanel;
        }

        /// <summary>
        /// Builds the item grid for a location. It keeps the rows of WorkSpace.ItemLocations whose
        /// ProductTypeId is among the ids that GetListNodeIdOfChildren returns for the type node.
        /// It returns null when the type is unknown, when there are no item locations and the type
        /// is not named "Product", or when no row matches.
        /// </summary>
        public GridContainerControl CreateDocPanel_ItemLocations(int productTypeId, Sydevan.Asms2.Location location, bool isToLocation)
        {
            if (location == null)
            { throw new ArgumentNullException("location"); }
            TreeNode<PropertySet>? productType = WorkSpace.MetadataProductTypes.Find(p => { return (p.Key == productTypeId); });
            if (productType == null)
            {
                Logger.Error("productType missing");
                return null;
            }

            // The selection is recorded before the empty check, so GetEmptyItemsPanel shows the
            // location message rather than the product one.
            SelectedLocation = location;
            SelectedProduct = null;
            IsToLocation = isToLocation;

            if (WorkSpace.ItemLocations == null || WorkSpace.ItemLocations.Count == 0)
            {
                // Only a type named exactly "Product" (case-sensitive) gets the placeholder; any
                // other type gets no panel when there are no item locations at all.
                if(productType.Data.Name.Equals("Product"))
                {
                    return GetEmptyItemsPanel(productTypeId, productType.Data.Caption);
                }
                else
                return null;
            }

            List<int> subitemstypesIds = productType.GetListNodeIdOfChildren(productType);
            BindingList dataforgridthatareproducts = new BindingList();
            foreach (BindingRow itemrow in WorkSpace.ItemLocations)
            {
                // Rows without a readable ProductTypeId are skipped. For example, with ids [3, 7],
                // a row of type 7 is kept and a row of type 5 is dropped.
                if (itemrow.CanGetInt("ProductTypeId"))
                {
                    int pid = itemrow.GetInt("ProductTypeId");
                    if (subitemstypesIds.Contains(pid))
                    {
                        dataforgridthatareproducts.Add(itemrow);
                    }
                }
            }

            // Unlike the empty-workspace case, a type with item locations but no matching rows
            // gets null, not the placeholder.
            if (dataforgridthatareproducts.Count == 0)
            {
                return null;
            }

            // A separate WorkSpace receives only the filtered rows. Its metadata is derived from
            // the first matching row, which exists because of the count check above.
            WorkSpace ws = new WorkSpace();
            ws.ProductType = productType.Data;
            PropertySet ps = ClientServiceManager.GetMetaDataFromData(dataforgridthatareproducts[0]);
            var hiddencols = new string[] { "LocationId", "X", "Y" };
            ws.MetaData = ps;
            ws.Entity = ps;
            ws.Data = dataforgridthatareproducts;

            var ContainerTablePanel = new GridContainerControl(true, true);
            // The caption comes from the cached PropertySetTable translation, not from the
            // metadata node caption that the product overload uses.
            PropertySetTable productTypeObj = CacheFactory.Get<PropertySetTable>(productTypeId, false);
            ContainerTablePanel.ProductTypeId = productTypeId;
            ContainerTablePanel.Caption = productTypeObj.Translation;


            var manager = new ASMS2DatagridManager(ws);
            manager.CheckColumnsAgainstFirstRow = false;
            manager.ShowEditingColumn = false;
            // The grid is filtered on ProductTypeId against the same collected ids. ProductId and
            // the LocationId, X and Y names are passed along as column names.
            var control = manager.CreateGridControlWithFilters(ContainerTablePanel.Grid, "ProductTypeId", subitemstypesIds, "ProductId", hiddencols);
            control.DataContext = ws;
            return ContainerTablePanel;
        }

        /// <summary>
        /// Builds the item grid for a single product. Clearing SelectedLocation switches
        /// GetEmptyItemsPanel to the product message.
        /// </summary>
        public GridContainerControl CreateDocPanel_ItemLocations(Product product)
        {
            if (product == null)
            { throw new ArgumentNullException("product"); }

            SelectedLocation = null;
            SelectedProduct = product;

            TreeNode<PropertySet>? productType = WorkSpace.MetadataProductTypes.Find(p => { return (p.Key == SelectedProduct.ProductTypeId); });
            if (productType == null)
            {
                Logger.Error("productType missing");
                return null;
            }

            // Here an empty ItemLocations list always gives the placeholder, whatever the type
            // name, unlike the location overload.
            if (WorkSpace.ItemLocations == null || WorkSpace.ItemLocations.Count == 0)
            {
                return GetEmptyItemsPanel(SelectedProduct.ProductTypeId, SelectedProduct.ProductTypeName);
            }
            else
            {
                WorkSpace ws = new WorkSpace();
                ws.ProductType = productType.Data;
                // The whole ItemLocations list is bound, not a filtered copy. The grid filters it
                // to the product's own type id only, and descendant types are not included.
                PropertySet ps = ClientServiceManager.GetMetaDataFromData(WorkSpace.ItemLocations.First());
                ws.MetaData = ps;
                ws.Entity = ps;
                ws.Data = WorkSpace.ItemLocations;

                // This panel uses the parameterless constructor and leaves ShowEditingColumn at
                // the manager's setting, unlike the location overload.
                var ContainerTablePanel = new GridContainerControl();
                ContainerTablePanel.ProductTypeId = SelectedProduct.ProductTypeId;
                ContainerTablePanel.Caption = productType.Data.Caption;


                var manager = new ASMS2DatagridManager(ws);
                manager.CheckColumnsAgainstFirstRow = false;
                var filterids = new List<int>();
                filterids.Add(SelectedProduct.ProductTypeId);
                var control = manager.CreateGridControlWithFilters(ContainerTablePanel.Grid, "ProductTypeId", filterids, "ProductId");
                control.DataContext = ws;

                return ContainerTablePanel;
            }
        }
    }
}
