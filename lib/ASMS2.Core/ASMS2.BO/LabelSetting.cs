using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using ASMS2.BO.Generic;
using Sydevan.Asms2;
using Sydevan.Asms2.Reports;

namespace ASMS2.BO
{
    /// <summary>
    /// A label of a product, location or component type: the report LabelId printed for the rows of the type
    /// that meet Condition (DataTable filter syntax; empty: every row). Position orders a type's labels;
    /// the default label (IsDefault 1) is printed when no other fits.
    /// </summary>
    [Table("LabelSetting")]
    public class LabelSetting : Asms2PersistentEntity
    {
        private Report mReport;

        public int? ProductTypeId { get; set; }
        public int Position { get; set; }
        public int LabelId { get; set; }
        public int IsDefault { get; set; }
        public string Condition { get; set; }

        /// <summary>The label's report, read through the label's context.</summary>
        [NotMapped]
        public Report Report => mReport ?? (mReport = ((Asms2DbContext)DbContext ?? Asms2DbContext.GetThreadContext()).Reports.Find(LabelId));

        [NotMapped]
        public bool IsDefaultAsBool
        {
            get => IsDefault == 1;
            set => IsDefault = value ? 1 : 0;
        }

        [NotMapped]
        public bool Default => IsDefaultAsBool;

        [NotMapped]
        public int ReportId => LabelId;

        [NotMapped]
        public string Name => Report?.Name;

        [NotMapped]
        public string Printer => Report?.Printer;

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
