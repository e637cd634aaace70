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
}
