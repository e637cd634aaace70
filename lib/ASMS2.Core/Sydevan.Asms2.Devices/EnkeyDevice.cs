using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Devices
{
    /// <summary>An Enkey device, known by its device number.</summary>
    [Table("EnkeyDevice")]
    public class EnkeyDevice : BusinessEntity
    {
        public int DeviceId { get; set; }
        public string Name { get; set; }
    }
}
