using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Production
{
    /// <summary>A person who runs the machines.</summary>
    [Table("Operator")]
    public class Operator : BusinessEntity
    {
        public string Name { get; set; }
    }
}
