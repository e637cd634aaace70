/*
 * Holds a signal's editable fields: Name carries a Required annotation, DeviceId carries none.
 */
using System.ComponentModel.DataAnnotations;

namespace Sydevan.Asms2.Alarms
{
    /// <summary>Edits a signal.</summary>
    public class SignalEdit : EntityEdit<Signal>
    {
        [Required]
        public string Name { get; set; }

        public int DeviceId { get; set; }
    }
}
