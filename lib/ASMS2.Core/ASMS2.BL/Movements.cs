using System;
using System.Collections.Generic;
using System.Linq;
using Sydevan.Asms2;
using Sydevan.Asms2.ItemLocation;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;
using Stock = Sydevan.Asms2.ItemLocation.ItemLocation;

namespace ASMS2.BL
{
    /// <summary>
    /// Movements of stock between locations, each recorded with its user and reference.
    /// </summary>
    public static class Movements
    {
        /// <summary>
        /// Takes the quantity out of the stock of the product at the location (out of that item's, when an item is given)
        /// and records the movement for the user and the reference.
        /// </summary>
        public static void MoveOut(int productId, int itemId, int fromLocationId, string userName, int quantity, string reference)
        {
            RegisterProductLocationMovements("O", productId, itemId, fromLocationId, 0, userName, quantity, reference);
        }

        /// <summary>
        /// Moves the quantity of the item (of the product, when no item is given) and records it for the user and the reference:
        /// "I" into the destination, "O" out of the origin, "IO" from the origin to the destination.
        /// </summary>
        public static void RegisterProductLocationMovements(string type, int productId, int itemId, int fromLocationId, int toLocationId,
            string userName, int quantity, string reference)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                ProductLocationMovement movement = Register(context, type, productId, itemId, fromLocationId, toLocationId, quantity);
                movement.UserName = userName;
                movement.Reference = reference;
                context.SaveChanges();
            }
        }

        /// <summary>Adds the movement, the stock rows it changes and the ones it makes to the context, unsaved.</summary>
        internal static ProductLocationMovement Register(DynamicDbContext context, string type, int productId, int itemId, int fromLocationId,
            int toLocationId, int quantity)
        {
            List<Item> items = context.Set<Item>().Where(x => itemId > 0 ? x.Id == itemId : x.PS10_Product == productId).ToList();
            List<int> ids = items.Select(x => x.Id).ToList();
            List<Stock> stock = context.Set<Stock>()
                .Where(x => ids.Contains(x.ItemId.Value) && (x.Location == fromLocationId || x.Location == toLocationId)).ToList();
            int known = stock.Count;
            ProductLocationMovement movement = Move(type, productId, itemId, fromLocationId, toLocationId, quantity, items, stock);
            context.Set<Stock>().AddRange(stock.Skip(known));
            context.Set<ProductLocationMovement>().Add(movement);
            return movement;
        }

        /// <summary>
        /// Changes the stock rows of the items (the given item, else the product's) at the origin and the destination; a new item of
        /// the product comes in where the destination holds none, and a new row where the destination holds none of the item.
        /// </summary>
        internal static ProductLocationMovement Move(string type, int productId, int itemId, int fromLocationId, int toLocationId, int quantity,
            List<Item> items, List<Stock> stock)
        {
            if (quantity <= 0)
            {
                throw new BusinessException("The quantity to move must be more than 0");
            }
            List<Item> own = items.Where(x => itemId > 0 ? x.Id == itemId : x.PS10_Product == productId).ToList();
            if (itemId > 0)
            {
                productId = own.FirstOrDefault()?.PS10_Product ?? throw new BusinessException($"There is no item {itemId}");
            }
            if (type == "I")
            {
                Item item = own.FirstOrDefault(x => itemId > 0 || stock.Any(s => s.Location == toLocationId && Holds(s, x)));
                if (item == null)
                {
                    item = new Item { PS10_Product = productId };
                    items.Add(item);
                }
                Put(stock, toLocationId, item, quantity);
                fromLocationId = 0;
            }
            else
            {
                List<Stock> source = stock.Where(x => x.Location == fromLocationId && x.P37_Quantity > 0 && own.Any(i => Holds(x, i))).ToList();
                int available = source.Sum(x => x.P37_Quantity);
                if (available < quantity)
                {
                    throw new BusinessException($"Only {available} of product {productId} are in stock at location {fromLocationId}");
                }
                int left = quantity;
                foreach (Stock row in source.TakeWhile(x => left > 0))
                {
                    int taken = Math.Min(left, row.P37_Quantity);
                    row.P37_Quantity -= taken;
                    left -= taken;
                    if (type == "IO")
                    {
                        Put(stock, toLocationId, own.First(x => Holds(row, x)), taken);
                    }
                }
                toLocationId = type == "IO" ? toLocationId : 0;
            }
            return new ProductLocationMovement
            {
                ProductId = productId,
                FromLocationId = fromLocationId,
                ToLocationId = toLocationId,
                Quantity = quantity,
                Date = DateTime.Now
            };
        }

        private static void Put(List<Stock> stock, int locationId, Item item, int quantity)
        {
            Stock row = stock.FirstOrDefault(x => x.Location == locationId && Holds(x, item));
            if (row == null)
            {
                row = new Stock { Location = locationId, ItemId = item.Id == 0 ? (int?)null : item.Id, Item = item.Id == 0 ? item : null };
                stock.Add(row);
            }
            row.P37_Quantity += quantity;
        }

        private static bool Holds(Stock row, Item item)
        {
            return row.Item == item || item.Id != 0 && row.ItemId == item.Id;
        }
    }
}
