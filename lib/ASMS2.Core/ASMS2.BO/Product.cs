/*
 * Wraps a product BindingRow, reading its Id, Name and TypeId columns.
 */
using Sydevan.Asms2;
using Sydevan.Data.Cache;

namespace ASMS2.BO
{
    /// <summary>A product row; its TypeId column is its product type.</summary>
    public class Product : ASMS2BusinessObject
    {
        public Product(BindingRow row) : base(row)
        {
        }

        public int Id => BindingRow.GetIntOrZero("Id");

        public string Name => BindingRow["Name"] as string;

        public int ProductTypeId => BindingRow.GetIntOrZero("TypeId");

        /// <summary>
        /// Looks the type's translated name up in the cache by TypeId; null when the cache returns
        /// no table.
        /// </summary>
        public string ProductTypeName => CacheFactory.Get<PropertySetTable>(ProductTypeId)?.Translation;
    }
}
