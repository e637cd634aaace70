using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ASMS2;

namespace Sydevan.Asms2.Devices
{
    /// <summary>Edits a barcode scanner (a Scanner row, which the start connects when it is for the workstation and user).</summary>
    public class ScannerEdit : EntityEdit<Scanner>, IValidatableObject
    {
        [Required]
        public string ScannerId { get; set; }

        /// <summary>The serial port and its settings, as "COM3:9600,N,8,1".</summary>
        [Required]
        public string COMSettings { get; set; }

        public bool TwoWays { get; set; }
        public string MachineName { get; set; }
        public string WindowsUser { get; set; }
        public string AppUser { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }

        /// <summary>A new scanner must be within the licence's number of scanners.</summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return ValidateLicensedCount("EXT_NOOFScanners", "errorMaxAmountOfScanners");
        }
    }
}
