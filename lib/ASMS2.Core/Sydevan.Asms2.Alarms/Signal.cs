using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Alarms
{
    /// <summary>A signal that an Enkey device (by its device number) gives.</summary>
    [Table("Signal")]
    public class Signal : BusinessEntity
    {
        public string Name { get; set; }
        public int DeviceId { get; set; }
    }
}
