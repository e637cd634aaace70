using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2
{
    /// <summary>
    /// A rule a value must meet, of a Type (List, ListQuery, Query, RangeInt, RangeFloat) with its Rule text,
    /// for a property (of a type, or of all types), and the message shown for a value that fails.
    /// </summary>
    [Table("ValidationRules")]
    public class ValidationRule : BusinessEntity
    {
        public string Type { get; set; }

        [Column("ValidationRule")]
        public string Rule { get; set; }

        public int? MessageId { get; set; }
        public int? PropertyId { get; set; }
        public int? TypeId { get; set; }
    }
}
