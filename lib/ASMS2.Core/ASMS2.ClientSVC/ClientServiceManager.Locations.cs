using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ASMS2.BL;
using ASMS2.BO;
using ASMS2.Common;
using Sydevan.Asms2;
using Sydevan.Asms2.ItemLocation;
using Sydevan.Data.Dynamic;
using ItemLocation = Sydevan.Asms2.ItemLocation.ItemLocation;
using Location = Sydevan.Asms2.Location;
using Product = Sydevan.Asms2.Product;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        /// <summary>The locations as stored now, each a row of its columns and of what it may be and hold.</summary>
        public static Locations GetLocationsNoCache()
        {
            var rows = new BindingList();
            // Untracked, so the rows show the stored values, and no entity stays attached to the
            // thread's context.
            foreach (Location location in Asms2DbContext.GetThreadContext().Set<Location>().AsNoTracking().ToList())
            {
                rows.Add(new BindingRow(new Dictionary<string, object>
                {
                    ["Id"] = location.Id,
                    ["Name"] = location.Name,
                    ["TypeId"] = location.TypeId,
                    ["ParentId"] = location.ParentId,
                    ["IsContainer"] = location.P14.P8_IsContainer,
                    ["CanContainProducts"] = location.P14.P9_CanContainProducts,
                    ["CanContainContainers"] = location.P14.P10_CanContainContainers
                }));
            }
            return new Locations(rows);
        }

        /// <summary>The items at the location with their product and quantity, one row for each item that is there.</summary>
        public static BindingList GetProductLocations(int locationId)
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            // Only positive quantities. The inner joins drop stock rows without a matching item,
            // product or location, and those with a null ItemId.
            var items = from stock in context.Set<ItemLocation>().AsNoTracking()
                        where stock.Location == locationId && stock.P37_Quantity > 0
                        join item in context.Set<Item>() on stock.ItemId equals (int?)item.Id
                        join product in context.Set<Product>() on item.PS10_Product equals product.Id
                        join location in context.Set<Location>() on stock.Location equals location.Id
                        select new { ItemId = item.Id, ProductId = product.Id, ProductName = product.Name, ProductTypeId = product.TypeId, LocationId = location.Id, LocationName = location.Name, stock.P37_Quantity };
            var rows = new BindingList();
            foreach (var row in items.ToList())
            {
                rows.Add(new BindingRow(new Dictionary<string, object>
                {
                    ["ItemId"] = row.ItemId,
                    ["ProductId"] = row.ProductId,
                    ["ProductName"] = row.ProductName,
                    ["ProductTypeId"] = row.ProductTypeId,
                    ["LocationId"] = row.LocationId,
                    ["LocationName"] = row.LocationName,
                    ["P37_Quantity"] = row.P37_Quantity
                }));
            }
            return rows;
        }

        /// <summary>The metadata of a data row as a row of the property set its TypeId names.</summary>
        public static PropertySet GetMetaDataFromData(BindingRow row)
        {
            return row.GetMetaDataFromData();
        }
    
        /// <summary>A new location of the type: its TypeId, and each property of the type (with its base's) empty, which Properties lists.</summary>
        public static BindingRow GetStorageTypeDefaults(int locationTypeId)
        {
            // Validate(true) adds every property column as null. This does not make the row dirty,
            // since a missing initial value counts as null.
            var row = new BindingRow { Properties = PropertySets.Get(locationTypeId).MergedWithBase.Properties.ToList() };
            row.Validate(true);
            // Set after Validate, so a TypeId property is not left null. Id is absent, so
            // SystemUpdateLocation inserts the row.
            row["TypeId"] = locationTypeId;
            return row;
        }

        /// <summary>Saves the location row as SystemUpdateLocation does; false when the database refuses it.</summary>
        public static bool UpdateLocation(BindingRow row)
        {
            try
            {
                SystemUpdateLocation(row);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false; nothing is rethrown.
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the location row's changed columns (a new row, Id 0, is inserted with all its columns and gets its Id),
        /// then takes its values as saved.
        /// </summary>
        public static void SystemUpdateLocation(BindingRow row)
        {
            // Example: for an existing row where only Name was edited, only Name is written. A new
            // row writes every column it holds.
            WriteRow(typeof(Location).GetTableName(), row, row.GetIntOrZero("Id") == 0 ? row.Keys : row.ChangedKeys);
            // Reached only when the write did not throw, so a failed save leaves the row dirty.
            row.AcceptChanges();
        }
    }
}
