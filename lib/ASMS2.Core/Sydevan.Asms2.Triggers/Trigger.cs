using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Triggers
{
    /// <summary>An action run on the rows of a property set when its condition holds.</summary>
    [Table("Trigger")]
    public class Trigger : BusinessEntity
    {
        public int PropertySetId { get; set; }

        public string Name { get; set; }

        public string Condition { get; set; }

        public string Action { get; set; }
    }
}
