using System;
using System.Data;
using Sydevan.Asms2.ImportExport;

namespace Sydevan.Asms2.Import
{
    /// <summary>
    /// What an import execution is run with: the source file of a file profile, else the values of a
    /// reception (location, product, quantity, purchase order); the prototype whose values a new entity
    /// starts from; whether to print labels of the result, and how many.
    /// </summary>
    public class ImportParameters
    {
        private readonly ImportExportProfile mProfile;

        public ImportParameters(ImportExportProfile profile)
        {
            mProfile = profile;
            SourceFile = profile.FilePath;
            Print = profile.PrintLabels;
            Labels = 1;
        }

        public string SourceFile { get; set; }
        public int? LocationId { get; set; }
        public int? ProductId { get; set; }
        public int? Quantity { get; set; }
        public string PurchaseOrder { get; set; }
        public int? PrototypeId { get; set; }
        public bool Print { get; set; }
        public int Labels { get; set; }

        public void SetLocationId(int id)
        {
            LocationId = id;
        }

        public void SetProductId(int id)
        {
            ProductId = id;
        }

        public void SetQuantity(int quantity)
        {
            Quantity = quantity;
        }

        public void SetPurchaseOrder(string purchaseOrder)
        {
            PurchaseOrder = purchaseOrder;
        }

        public void SetPrototype(int? id)
        {
            PrototypeId = id;
        }

        public bool HasSourceFile()
        {
            return mProfile.Format != FileFormat.None;
        }

        public bool ShouldPrint()
        {
            return Print;
        }

        public int LabelCount()
        {
            return Labels;
        }

        /// <summary>The values as the one row of an import without source file.</summary>
        public DataTable ToTable()
        {
            var table = new DataTable();
            table.Columns.Add(nameof(LocationId), typeof(int));
            table.Columns.Add(nameof(ProductId), typeof(int));
            table.Columns.Add(nameof(Quantity), typeof(int));
            table.Columns.Add(nameof(PurchaseOrder), typeof(string));
            table.Rows.Add(LocationId ?? (object)DBNull.Value, ProductId ?? (object)DBNull.Value,
                Quantity ?? (object)DBNull.Value, PurchaseOrder ?? (object)DBNull.Value);
            return table;
        }
    }
}
