using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Sydevan.Asms2.Reservations
{
    /// <summary>
    /// The completion of what a project has reserved of a product: at most the open quantity (reserved, not yet used) either
    /// moves out of a location's stock for the project (RemoveStock), or a negative reservation takes it off the project.
    /// </summary>
    public class ProjectCompletion : IDataErrorInfo
    {
        private List<ReservationView> mProducts;
        private int mProductsProjectId;

        public int ProjectId { get; set; }
        public int Product { get; set; }
        public int Location { get; set; }
        public int Quantity { get; set; }
        public bool RemoveStock { get; set; }

        public string Error => string.Join(" ", new[] { nameof(ProjectId), nameof(Product), nameof(Location), nameof(Quantity) }
            .Select(x => this[x]).Where(x => x != null));

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(ProjectId):
                        return ProjectId > 0 ? null : "Choose a project.";
                    case nameof(Product):
                        return Product > 0 ? null : "Choose a product.";
                    case nameof(Location):
                        return !RemoveStock || Location > 0 ? null : "Choose the location the stock leaves.";
                    case nameof(Quantity):
                        int open = OpenQuantity;
                        return Quantity > 0 && Quantity <= open ? null : $"The quantity must be from 1 to the open quantity, {open}.";
                    default:
                        return null;
                }
            }
        }

        /// <summary>What the project has reserved and not used of the product.</summary>
        internal int OpenQuantity
        {
            get
            {
                if (mProducts == null || mProductsProjectId != ProjectId)
                {
                    RefreshProducts();
                }
                return mProducts.Where(x => x.ProductId == Product).Sum(x => x.Quantity - x.UsedQuantity);
            }
        }

        /// <summary>Reads again what the project has reserved of each product.</summary>
        public void RefreshProducts()
        {
            RefreshProducts(ReservationView.CreateQuery());
        }

        internal void RefreshProducts(IQueryable<ReservationView> reservations)
        {
            mProducts = reservations.Where(x => x.ProjectId == ProjectId).ToList();
            mProductsProjectId = ProjectId;
        }
    }
}
