using System;
using System.Linq;
using Sydevan.Asms2;
using Sydevan.Asms2.ItemLocation;
using Sydevan.Data.Business;
using Stock = Sydevan.Asms2.ItemLocation.ItemLocation;

namespace ASMS2.BL
{
    /// <summary>
    /// Movements of stock between locations, each recorded with its user and reference.
    /// </summary>
    public static class Movements
    {
        /// <summary>
        /// Takes the quantity out of the stock of the product at the location (out of the stock row of that id, when an item is
        /// given) and records the movement for the user and the reference.
        /// </summary>
        public static void MoveOut(int productId, int itemId, int fromLocationId, string userName, int quantity, string reference)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                Stock stock = context.Set<Stock>()
                    .FirstOrDefault(x => itemId > 0 ? x.Id == itemId : x.ProductId == productId && x.LocationId == fromLocationId);
                if (stock == null || stock.Quantity < quantity)
                {
                    throw new BusinessException($"Only {stock?.Quantity ?? 0} of product {productId} are in stock at location {fromLocationId}");
                }
                stock.Quantity -= quantity;
                context.Set<ProductLocationMovement>().Add(new ProductLocationMovement
                {
                    ProductId = stock.ProductId,
                    FromLocationId = stock.LocationId,
                    Quantity = quantity,
                    UserName = userName,
                    Reference = reference,
                    Date = DateTime.Now
                });
                context.SaveChanges();
            }
        }
    }
}
