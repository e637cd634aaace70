using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Sydevan.Asms2.Devices
{
    /// <summary>Edits an Enkey device: with RulesEnabled, setting DeviceId loads the device with that number.</summary>
    public class EnkeyEdit : EntityEdit<EnkeyDevice>, IValidatableObject
    {
        private int mDeviceId;

        public int DeviceId
        {
            get => mDeviceId;
            set
            {
                mDeviceId = value;
                if (RulesEnabled)
                {
                    Load(Entities.FirstOrDefault(x => x.DeviceId == value));
                }
            }
        }

        [Required]
        public string Name { get; set; }

        /// <summary>A new device must be within the licence's number of Enkey devices.</summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return ValidateLicensedCount("EXT_NOOFENKEY", "errorMaxAmountOfEnkeys");
        }
    }
}
