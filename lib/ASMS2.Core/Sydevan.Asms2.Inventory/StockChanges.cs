using System;
using System.ComponentModel;
using ASMS2.BL;

namespace Sydevan.Asms2.Inventory
{
    /// <summary>A quantity of a product added to a location.</summary>
    public class AddItems
    {
        [Browsable(false)]
        public int ProductId { get; set; }

        [Browsable(false)]
        public int LocationId { get; set; }

        public int Quantity { get; set; } = 1;

        public void Save()
        {
            Movements.RegisterProductLocationMovements("I", ProductId, 0, 0, LocationId, Environment.UserName, Quantity, "");
        }
    }

    /// <summary>A quantity of an item (of a product, without one) taken out of a location.</summary>
    public class RemoveItems
    {
        [Browsable(false)]
        public int ItemId { get; set; }

        [Browsable(false)]
        public int ProductId { get; set; }

        [Browsable(false)]
        public int LocationId { get; set; }

        public int Quantity { get; set; } = 1;

        public void Save()
        {
            Movements.RegisterProductLocationMovements("O", ProductId, ItemId, LocationId, 0, Environment.UserName, Quantity, "");
        }
    }

    /// <summary>A quantity of a product moved from one location to another.</summary>
    public class MoveItems
    {
        [Browsable(false)]
        public int ProductId { get; set; }

        [Browsable(false)]
        public int FromLocationId { get; set; }

        [Browsable(false)]
        public int ToLocationId { get; set; }

        public int Quantity { get; set; } = 1;

        public void Save()
        {
            Movements.RegisterProductLocationMovements("IO", ProductId, 0, FromLocationId, ToLocationId, Environment.UserName, Quantity, "");
        }
    }
}
