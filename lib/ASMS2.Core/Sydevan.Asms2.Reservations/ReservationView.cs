using System.Collections.Generic;
using System.Linq;
using Sydevan.Asms2.ItemLocation;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2.Reservations
{
    /// <summary>
    /// What a project has reserved of a product: the quantity of its reservations (less the negative ones) and the quantity
    /// used, that moved out of stock for the project. Id is the project's latest reservation of the product.
    /// </summary>
    public class ReservationView : BusinessEntity
    {
        public int ProjectId { get; set; }
        public string ProjectName { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public int Quantity { get; set; }
        public int UsedQuantity { get; set; }

        /// <summary>The reservations of products of the product type; of every product when there is none.</summary>
        public static IQueryable<ReservationView> CreateQuery(int? productTypeId = null)
        {
            return CreateQuery<ReservationView>(Asms2DbContext.GetThreadContext(), productTypeId);
        }

        /// <summary>The product types of the reserved products.</summary>
        public static List<PropertySetTable> GetProductTypes()
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            List<int> typeIds = context.Set<Reservation>()
                .Join(context.Set<Product>(), r => r.ProductId, p => p.Id, (r, p) => (int)p.TypeId)
                .Distinct()
                .ToList();
            return CacheFactory.Get<PropertySetTable>().Where(x => typeIds.Contains(x.Id)).ToList();
        }

        internal static IQueryable<T> CreateQuery<T>(DynamicDbContext context, int? productTypeId) where T : ReservationView, new()
        {
            return CreateQuery<T>(context.Set<Reservation>(), context.Set<Project>(), context.Set<Product>(), context.Set<ProductLocationMovement>(), productTypeId);
        }

        internal static IQueryable<T> CreateQuery<T>(IQueryable<Reservation> reservations, IQueryable<Project> projects, IQueryable<Product> products,
            IQueryable<ProductLocationMovement> movements, int? productTypeId) where T : ReservationView, new()
        {
            return from r in reservations
                   join product in products on r.ProductId equals product.Id
                   join project in projects on r.ProjectId equals project.Id
                   where productTypeId == null || product.TypeId == productTypeId
                   group r by new { r.ProjectId, ProjectName = project.Name, r.ProductId, ProductName = product.Name } into g
                   select new T
                   {
                       Id = g.Max(x => x.Id),
                       ProjectId = g.Key.ProjectId,
                       ProjectName = g.Key.ProjectName,
                       ProductId = g.Key.ProductId,
                       ProductName = g.Key.ProductName,
                       Quantity = g.Sum(x => x.Quantity),
                       UsedQuantity = movements
                           .Where(m => m.ProductId == g.Key.ProductId && m.Reference == g.Key.ProjectId.ToString())
                           .Sum(m => (int?)m.Quantity) ?? 0
                   };
        }
    }

    /// <summary>The reservations of every product, read as a custom view of the context.</summary>
    public class ReservationView2 : ReservationView
    {
        public static IQueryable<ReservationView2> Query(DynamicDbContext context)
        {
            return CreateQuery<ReservationView2>(context, null);
        }
    }
}
