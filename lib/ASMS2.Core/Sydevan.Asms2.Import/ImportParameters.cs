using System;
using System.Data;
using System.Linq;
using ASMS2.BO;
using Sydevan.Asms2.ImportExport;
using Sydevan.Asms2.Reception;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Import
{
    /// <summary>
    /// What an import execution is run with: the source file of a file profile, else the values of the
    /// one entity to import, one per column of the profile's entity (its stored values and the
    /// properties of its property set), which start from the profile's parameters; the prototype, the
    /// entity that the import edits; whether to print labels of the result, and how many.
    /// </summary>
    public class ImportParameters
    {
        private readonly ImportExportProfile mProfile;
        private readonly DataTable mValues = new DataTable();

        public ImportParameters(ImportExportProfile profile, PropertySet propertySet)
        {
            mProfile = profile;
            SourceFile = profile.FilePath;
            Print = profile.PrintLabels;
            Labels = 1;
            foreach (var property in ImportExportProfile.GetValueProperties(profile.GetEntityType()).Where(p => p.Name != nameof(BusinessEntity.Id)))
            {
                mValues.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            }
            foreach (Property property in propertySet?.MergedWithBase.Properties ?? Enumerable.Empty<Property>())
            {
                if (!mValues.Columns.Contains(property.DBColumnName) && property.DBColumnName != nameof(BusinessEntity.Id))
                {
                    mValues.Columns.Add(property.DBColumnName, Nullable.GetUnderlyingType(property.NetType) ?? property.NetType);
                }
            }
            DataRow values = mValues.Rows.Add();
            foreach (var parameter in profile.Parameters.Where(x => mValues.Columns.Contains(x.Key)))
            {
                values[parameter.Key] = parameter.Value;
            }
        }

        public string SourceFile { get; set; }
        public DataRowView Values => mValues.DefaultView[0];
        public int? PrototypeId { get; set; }
        public bool Print { get; set; }
        public int Labels { get; set; }

        public void SetLocationId(int id)
        {
            mValues.Rows[0][nameof(ReceptionEntity.LocationId)] = id;
        }

        public void SetProductId(int id)
        {
            mValues.Rows[0][nameof(ReceptionEntity.ProductId)] = id;
        }

        public void SetQuantity(int quantity)
        {
            mValues.Rows[0][nameof(ReceptionEntity.Quantity)] = quantity;
        }

        public void SetPurchaseOrder(string purchaseOrder)
        {
            mValues.Rows[0][nameof(ReceptionEntity.PurchaseOrder)] = purchaseOrder;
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
            return mValues;
        }
    }
}
