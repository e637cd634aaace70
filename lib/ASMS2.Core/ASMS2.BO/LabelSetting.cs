using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using ASMS2.BO.Generic;
using Sydevan.Data.Business;

namespace ASMS2.BO
{
    /// <summary>
    /// A label of a product type: the report ReportId printed on Printer for the products of the type
    /// that meet Condition (DataTable filter syntax; empty: every product). Position orders a type's labels.
    /// </summary>
    [Table("LabelSetting")]
    public class LabelSetting : BusinessEntity
    {
        public int ProductTypeId { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public int ReportId { get; set; }
        public string Printer { get; set; }
        public string Condition { get; set; }

        /// <summary>Whether the label is the type's one printed when no label's condition fits.</summary>
        public bool Default { get; set; }

        public bool Matches(BindingRow row)
        {
            if (string.IsNullOrWhiteSpace(Condition))
            {
                return true;
            }
            var table = new DataTable();
            ExtendedDataTable.AddColumns(table, row);
            row.AddToTable(table);
            return table.Select(Condition).Length > 0;
        }
    }
}
