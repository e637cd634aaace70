using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Production
{
    /// <summary>An operation of the production of a component.</summary>
    [Table("Operation")]
    public class Operation : BusinessEntity
    {
        public int ComponentId { get; set; }
        public string Name { get; set; }
    }
}
