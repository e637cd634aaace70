using System.Linq;

namespace Sydevan.Asms2.ItemLocation
{
    /// <summary>A product with the name of its type and its quantity in stock at all locations.</summary>
    public class ProductView
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public int Quantity { get; set; }

        /// <summary>The products, of the product type when one is given; noscrapped leaves out those of which no stock is left.</summary>
        public static IQueryable<ProductView> Query(bool noscrapped = false, int? subproductTypeId = null)
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            IQueryable<ProductView> rows =
                from product in context.Set<Product>()
                join type in context.Set<PropertySetTable>() on product.TypeId equals (int?)type.Id
                where subproductTypeId == null || product.TypeId == subproductTypeId
                select new ProductView
                {
                    Id = product.Id,
                    Name = product.Name,
                    TypeId = product.TypeId ?? 0,
                    TypeName = type.Name,
                    Quantity = context.Set<ItemLocation>().Where(x => x.Item.PS10_Product == product.Id).Sum(x => (int?)x.P37_Quantity) ?? 0
                };
            return noscrapped ? rows.Where(x => x.Quantity > 0) : rows;
        }
    }
}
