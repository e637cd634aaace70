using System;
using System.Linq;
using ASMS2.BL;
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
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            int stock = context.Set<ItemLocation>().Join(context.Set<Item>().Where(x => x.PS10_Product == productId), s => s.ItemId, i => i.Id, (s, i) => s)
                .Sum(x => (int?)x.P37_Quantity) ?? 0;
            int reserved = ReservationView.CreateQuery().Where(x => x.ProductId == productId).ToList().Sum(x => Math.Max(0, x.Quantity - x.UsedQuantity));
            return (stock, reserved, stock - reserved);
        }

        /// <summary>The quantity of the item at the location.</summary>
        public static int GetQuantity(int locationId, int itemId)
        {
            return Asms2DbContext.GetThreadContext().Set<ItemLocation>().Where(x => x.Location == locationId && x.ItemId == itemId)
                .Sum(x => (int?)x.P37_Quantity) ?? 0;
        }

        /// <summary>Takes the quantity of the item out of the location, recorded as a deletion when showOnlyDeleted is set.</summary>
        public static void Move(int fromLocationId, ItemView itemView, int quantity, bool showOnlyDeleted)
        {
            Movements.RegisterProductLocationMovements("O", itemView.ProductId, itemView.ItemId, fromLocationId, 0, Environment.UserName, quantity,
                showOnlyDeleted ? "Deleted" : "");
        }
    }

    /// <summary>An item and the product it is a lot of.</summary>
    public class ItemView
    {
        public int ItemId { get; set; }

        public int ProductId { get; set; }

        public static ItemView FindByItemId(int itemId)
        {
            return Asms2DbContext.GetThreadContext().Set<Item>().Where(x => x.Id == itemId)
                .Select(x => new ItemView { ItemId = x.Id, ProductId = x.PS10_Product }).FirstOrDefault();
        }
    }
}
