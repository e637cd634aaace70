using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Reports.DataAccess
{
    /// <summary>A stored report layout, found by its unique layout id (the id of its report).</summary>
    [Table("ReportLayout")]
    public class ReportLayout : BusinessEntity
    {
        [Required]
        [MaxLength(64)]
        [Index(IsUnique = true)]
        public string UniqueLayoutId { get; set; }

        public string Layout { get; set; }
    }
}
