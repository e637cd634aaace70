using System.Collections.Generic;
using System.ComponentModel;

namespace Sydevan.Asms2.Reports
{
    /// <summary>The editable fields of a type's label setting: its report's name and printer (one of AvailablePrinters), and its condition.</summary>
    public class LabelEdit
    {
        [Browsable(false)]
        public int Id { get; set; }

        [Browsable(false)]
        public int TypeId { get; set; }

        [Browsable(false)]
        public int ReportId { get; set; }

        [Browsable(false)]
        public List<string> AvailablePrinters { get; set; }

        [Browsable(false)]
        public bool IsFallbackLabel { get; set; }

        public string Name { get; set; }

        public string Printer { get; set; }

        public string Condition { get; set; }
    }
}
