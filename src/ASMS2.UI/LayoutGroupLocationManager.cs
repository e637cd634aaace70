/*
 * Builds and feeds the product grid of a locations layout. On the first product-group selection it
 * creates a read-only multi-grid in the layout's left products panel. Every later selection only
 * swaps the grid's data factory for a query filtered by that group. Selecting a grid row writes
 * the chosen product to the shared workspace. A location-type change asks the layout to build a
 * container grid, on the left side by default.
 */
using Sydevan.Asms2;
using Sydevan.Asms2.DataModelling;
using Sydevan.Data.Business;
using Sydevan.UI;
using ASMS2.UI.LayoutGroups;
using DevExpress.Xpf.Grid;
using System;
using Sydevan.Data.Dynamic;

namespace ASMS2.UI;

public class LayoutGroupLocationManager : LayoutGroupManagerBase
{
    MultiGridEditor productsGrid;

    public LayoutGroupLocationManager(WorkSpace workSpace)
    {
        try
        {
            WorkSpace = workSpace;
        }
        catch (Exception exc)
        {
            ApplicationManager.ManageException(exc);
        }
    }

    public LayoutLocations LayoutLocations
    {
        // The cast throws if the base LayoutGroup holds some other layout type.
        get => (LayoutLocations)LayoutGroup;
        set => LayoutGroup = value;
    }

    public override void SelectedProductGroupChanged(ProductGroupTable productGroup)
    {
        try
        {
            // Removing grid from layout, Cretaing and Adding to layout on first time only
            if (productsGrid == null)
            {
                LayoutLocations.GridProductsLeft.Children.Clear();
                productsGrid = new MultiGridEditor();
                productsGrid.ResetLayoutInterceptor = LayoutProducts.ResetGridLayout;
                productsGrid.AddRefreshButton();
                productsGrid.AddRowCountLabel();
                productsGrid.IsReadOnly = true;
                productsGrid.IncludeColumns.Add("Quantity");
                productsGrid.IncludeColumns.Add("AvailableQuantity");
                productsGrid.IncludeColumns.Add("ReservedQuantity");
                // This unfiltered factory is set up together with the grid but is replaced below,
                // in the same call, by the group-filtered one.
                productsGrid.Factory = () => ((DynamicDbContext)Asms2DbContext.GetThreadContext()).Set<Product>().SelectAll();
                LayoutLocations.GridProductsLeft.Children.Add(productsGrid);

                productsGrid.SelectionChanged += ((object? s, BusinessEntity? e) =>
                {
                    // The cast assumes the grid only yields Product entities; a null selection
                    // sets WorkSpace.Product to null.
                    WorkSpace.Product = (Product)e;
                });

                productsGrid.AddSearchAndGroupButtons();
            }
            productsGrid.Factory = () =>
            {
                // The lambda captures productGroup, so every refresh re-runs this group's filter
                // until the next group change.
                return ((DynamicDbContext)Asms2DbContext.GetThreadContext()).Set<Product>().Where(LayoutProducts.GenerateFilter(productGroup)).Rewrite().SelectAll();
            };
        }
        catch (Exception exc)
        {
            exc.ProcessException();
        }
    }

    public override void SelectedLocationTypeChanged(PropertySetTable locationType)
    {
        SelectedLocationTypeChanged(locationType, true);
    }

    public override void SelectedLocationTypeChanged(PropertySetTable locationType, bool leftSide)
    {
        LayoutLocations.CreateContainerGrid(leftSide, locationType.Id);
    }
}
