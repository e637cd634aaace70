using System;
using System.Linq;
using Sydevan.Asms2.Reservations;

namespace Sydevan.Asms2.ItemLocation
{
    /// <summary>
    /// The stock of products at locations.
    /// </summary>
    public class ItemLocationView
    {
        /// <summary>The product's quantity in stock, the part of it that open reservations hold, and the rest, which is available.</summary>
        public static (int Stock, int Reserved, int Available) GetAvailability(int productId)
        {
            int stock = Asms2DbContext.GetThreadContext().Set<ItemLocation>().Where(x => x.ProductId == productId).Sum(x => (int?)x.Quantity) ?? 0;
            int reserved = ReservationView.CreateQuery().Where(x => x.ProductId == productId).ToList().Sum(x => Math.Max(0, x.Quantity - x.UsedQuantity));
            return (stock, reserved, stock - reserved);
        }
    }
}
