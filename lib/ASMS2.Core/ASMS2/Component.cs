using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Asms2;

namespace ASMS2
{
    /// <summary>
    /// A part to be produced, in the given quantity; production orders take their share of it.
    /// </summary>
    [Table("Component")]
    public class Component : Asms2PropertySet
    {
        public int Quantity { get; set; }

        /// <summary>The sales order the component is a part of.</summary>
        public int? IdProject { get; set; }
    }
}
