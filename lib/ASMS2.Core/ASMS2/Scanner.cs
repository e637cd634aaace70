using System;
using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace ASMS2
{
    /// <summary>
    /// A barcode scanner: its id, the serial settings of its port ("COM3:9600,N,8,1"), whether it takes
    /// replies, and the machine, Windows user and application user it is for (empty matches any).
    /// </summary>
    [Table("Scanner")]
    public class Scanner : BusinessEntity
    {
        public const int DefaultReadTimeout = 500;
        public const int DefaultWriteTimeout = 500;

        public string ScannerId { get; set; }
        public string COMSettings { get; set; }
        public bool TwoWays { get; set; }
        public string MachineName { get; set; }
        public string WindowsUser { get; set; }
        public string AppUser { get; set; }

        /// <summary>Serial read timeout in milliseconds.</summary>
        public int ReadTimeout { get; set; }

        /// <summary>Serial write timeout in milliseconds.</summary>
        public int WriteTimeout { get; set; }

        public bool IsForClientUser(string machine, string windowsUser, string appUser)
        {
            return Matches(MachineName, machine) && Matches(WindowsUser, windowsUser) && Matches(AppUser, appUser);
        }

        public void SetDefaultTimeOuts()
        {
            if (ReadTimeout <= 0)
            {
                ReadTimeout = DefaultReadTimeout;
            }
            if (WriteTimeout <= 0)
            {
                WriteTimeout = DefaultWriteTimeout;
            }
        }

        private static bool Matches(string criterion, string value)
        {
            return string.IsNullOrWhiteSpace(criterion) || string.Equals(criterion.Trim(), value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
