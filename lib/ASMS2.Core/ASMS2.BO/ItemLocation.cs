/*
 * Wraps one BindingRow as a quantity of an item of a product at a location. Each property reads or
 * writes a single named column of that row, so the row holds all of the object's state.
 */
using System;

namespace ASMS2.BO
{
    /// <summary>A quantity of an item of a product at a location.</summary>
    public class ItemLocation : ASMS2BusinessObject
    {
        /// <summary>
        /// Starts from a new, empty row; values set through the properties go into it.
        /// </summary>
        public ItemLocation() : base(new BindingRow())
        {
        }

        public ItemLocation(BindingRow row) : base(row)
        {
        }

        public int ItemId => BindingRow.GetIntOrZero("ItemId");

        public int ProductId
        {
            get => BindingRow.GetIntOrZero("ProductId");
            set => BindingRow["ProductId"] = value;
        }

        public string ProductName
        {
            get => BindingRow["ProductName"] as string;
            set => BindingRow["ProductName"] = value;
        }

        public int LocationId
        {
            get => BindingRow.GetIntOrZero("LocationId");
            set => BindingRow["LocationId"] = value;
        }

        public string LocationName => BindingRow["LocationName"] as string;

        public int Quantity
        {
            // The column name follows the P{id}_{name} form of a saved property's column, so the
            // quantity is stored under that name.
            get => BindingRow.GetIntOrZero("P37_Quantity");
            set => BindingRow["P37_Quantity"] = value;
        }

        public DateTime? DeliveryDt
        {
            // The as cast gives null for any value that is not a DateTime, such as DBNull.
            get => BindingRow["DeliveryDt"] as DateTime?;
            set => BindingRow["DeliveryDt"] = value;
        }
    }
}
