using System.Collections.Generic;
using System.Linq;
using ASMS2.BL;
using Sydevan.Asms2.ItemLocation;
using Sydevan.Data.Business;
using Xunit;

namespace ASMS2.Tests
{
    public class LocationTests
    {
        [Fact]
        public void MovementsAddMoveAndTakeOutTheQuantitiesOfItemsAtLocations()
        {
            var items = new List<Item> { new Item { Id = 7, PS10_Product = 20 } };
            var stock = new List<ItemLocation> { new ItemLocation { Id = 1, Location = 1, ItemId = 7, P37_Quantity = 4 } };

            Movements.Move("I", 10, 0, 0, 1, 3, items, stock);
            Item added = Assert.Single(items, x => x.PS10_Product == 10);
            // Item 7 supplies product 20. Moving 3 from location 1 to location 2 leaves 1 at
            // location 1 and adds a row at location 2.
            ProductLocationMovement moved = Movements.Move("IO", 0, 7, 1, 2, 3, items, stock);
            ProductLocationMovement removed = Movements.Move("O", 10, 0, 1, 0, 1, items, stock);

            // Location 1 ends with 1 of item 7 and 2 of the new item, whose Id is 0 because it was
            // never saved: 3 put in, 1 taken out. Location 2 holds 3 of item 7.
            Assert.Equal(new[] { (1, 7, 1), (1, 0, 2), (2, 7, 3) },
                stock.Select(x => (x.Location, x.ItemId ?? 0, x.P37_Quantity)).ToArray());
            Assert.Same(added, stock[1].Item);
            Assert.Equal((20, 1, 2, 3), (moved.ProductId, moved.FromLocationId, moved.ToLocationId, moved.Quantity));
            Assert.Equal((10, 1, 0, 1), (removed.ProductId, removed.FromLocationId, removed.ToLocationId, removed.Quantity));
        }

        [Fact]
        public void MovementBeyondTheStockOrOfNothingIsRefusedAndChangesNothing()
        {
            var items = new List<Item> { new Item { Id = 7, PS10_Product = 20 } };
            var stock = new List<ItemLocation> { new ItemLocation { Location = 1, ItemId = 7, P37_Quantity = 2 } };

            // Moving 3 when location 1 holds 2 is refused, as are taking out item 8, which has no
            // stock, and putting in a quantity of 0.
            Assert.Throws<BusinessException>(() => Movements.Move("IO", 20, 0, 1, 2, 3, items, stock));
            Assert.Throws<BusinessException>(() => Movements.Move("O", 0, 8, 1, 0, 1, items, stock));
            Assert.Throws<BusinessException>(() => Movements.Move("I", 20, 0, 0, 1, 0, items, stock));
            Assert.Equal(2, Assert.Single(stock).P37_Quantity);
        }
    }
}
