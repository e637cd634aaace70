using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2
{
    /// <summary>
    /// A location type (Id) and a location type allowed within its locations (ChildId): one row per allowed child type.
    /// </summary>
    [Table("PropertySetSets")]
    public class PropertySetSets : BusinessEntity
    {
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public override int Id { get; set; }

        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ChildId { get; set; }
    }
}
