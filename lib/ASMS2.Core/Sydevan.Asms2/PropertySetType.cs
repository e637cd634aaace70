/*
 * Names the integer kinds that PropertySetTable.Type stores, for querying and creating sets of a
 * single kind.
 */
namespace Sydevan.Asms2
{
    /// <summary>The kinds of property set, as PropertySetTable.Type stores them.</summary>
    public static class PropertySetType
    {
        public const int Product = 0;
        public const int ProductForm = 1;
        public const int Location = 2;
        public const int Assembly = 3;
        public const int SalesOrder = 4;
        public const int ProductionOrder = 5;
        public const int ComponentType = 6;
        public const int OperationType = 7;
        public const int MachineType = 8;
        public const int Layout = 9;
        /// <summary>
        /// The numbers are stored in the database, so changing one would misread existing rows.
        /// </summary>
        public const int SalesReservation = 11;
    }
}
