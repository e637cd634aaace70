using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2
{
    /// <summary>A stored list of values (its items) that lookup properties choose from.</summary>
    [Table("LookupTable")]
    public class LookupTable : BusinessEntity
    {
        public string Name { get; set; }
    }

    /// <summary>A value of a lookup table: its name, and the label it is shown with.</summary>
    [Table("LookupTableItem")]
    public class LookupTableItem : BusinessEntity
    {
        public int LookupTableId { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
    }
}
