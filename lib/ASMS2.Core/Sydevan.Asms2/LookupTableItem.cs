using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2
{
    /// <summary>A value of a lookup table: its code and the label shown for it.</summary>
    [Table("LookupTableItem")]
    public class LookupTableItem : BusinessEntity
    {
        public int LookupTableId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Label { get; set; }
    }
}
