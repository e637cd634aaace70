using System.ComponentModel.DataAnnotations.Schema;

namespace Sydevan.Asms2.Production
{
    /// <summary>A production machine.</summary>
    [Table("Machine")]
    public class Machine : Asms2PropertySet
    {
    }
}
