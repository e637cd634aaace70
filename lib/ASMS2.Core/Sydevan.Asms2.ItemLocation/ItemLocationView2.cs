/*
 * Builds a query, not yet run, that turns each stock row into a readable line by joining it to its
 * item, the item's product and the stock row's location.
 */
using System.Linq;

namespace Sydevan.Asms2.ItemLocation
{
    /// <summary>An item's quantity at a location, with the item's product and the location's name.</summary>
    public class ItemLocationView2
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public double? Quantity { get; set; }

        public static IQueryable<ItemLocationView2> CreateQuery()
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            // Inner joins leave out stock rows with a null ItemId and those whose item, product or
            // location has no row; the cast lets the nullable ItemId be compared.
            return from stock in context.Set<ItemLocation>()
                   join item in context.Set<Item>() on stock.ItemId equals (int?)item.Id
                   join product in context.Set<Product>() on item.PS10_Product equals product.Id
                   join location in context.Set<Location>() on stock.Location equals location.Id
                   select new ItemLocationView2
                   {
                       // Id is the stock row's, so there is one result per stock row.
                       Id = stock.Id,
                       ItemId = item.Id,
                       ProductId = product.Id,
                       ProductName = product.Name,
                       LocationId = location.Id,
                       LocationName = location.Name,
                       Quantity = stock.P37_Quantity
                   };
        }
    }
}
