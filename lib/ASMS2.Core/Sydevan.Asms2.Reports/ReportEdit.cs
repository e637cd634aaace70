using System.Collections.Generic;
using System.ComponentModel;

namespace Sydevan.Asms2.Reports
{
    /// <summary>The editable fields of a stored report: its name, printer (one of AvailablePrinters) and data source.</summary>
    public class ReportEdit
    {
        [Browsable(false)]
        public int Id { get; set; }

        [Browsable(false)]
        public int PropertySetId { get; set; }

        [Browsable(false)]
        public List<string> AvailablePrinters { get; set; }

        public string Name { get; set; }

        public string Printer { get; set; }

        public string ReportSource { get; set; }
    }

    /// <summary>A new report of the property set TypeId.</summary>
    public class AddReport
    {
        public string Name { get; set; }

        [Browsable(false)]
        public int TypeId { get; set; }

        public int Save()
        {
            return new Report { Name = Name.Trim(), PropSetId = TypeId, IsLabel = false }.Save();
        }
    }
}
