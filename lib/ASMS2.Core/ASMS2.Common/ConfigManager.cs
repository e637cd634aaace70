/*
 * Reads the client's settings from App.config. A missing or blank appSettings value counts as
 * unset, so the user and machine names fall back to the Windows environment, and numbers fall back
 * to null or 0.
 */
using System;
using System.Configuration;

namespace ASMS2.Common
{
    /// <summary>
    /// The client's settings, read from the appSettings and connectionStrings of App.config.
    /// </summary>
    public static class ConfigManager
    {
        public static string ConnectionStringASMS2 => ConfigurationManager.ConnectionStrings["ASMS2"]?.ConnectionString;

        public static string UserName => Setting("UserName") ?? Environment.UserName;

        public static string MachineName => Setting("MachineName") ?? Environment.MachineName;

        public static string SydevanLicensePath => Setting("SydevanLicensePath");

        public static string ProductLicense => Setting("ProductLicense");

        public static string AskProductLicense => Setting("AskProductLicense");

        public static int RestServicesPort => Int("RestServicesPort").GetValueOrDefault();

        public static int DbCleanupDaysBefore => Int("DbCleanupDaysBefore").GetValueOrDefault();

        public static int? ReceptionProfileId => Int("ReceptionProfileId");

        /// <summary>The import profile that edits a product (creates an offcut of it).</summary>
        public static int? EditProductProfileId => Int("EditProductProfileId");

        private static string Setting(string name)
        {
            string value = ConfigurationManager.AppSettings[name];
            // Whitespace-only values become null here, so the ?? fallbacks and TryParse treat them
            // as absent.
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        private static int? Int(string name)
        {
            // A value that is not an integer, such as "abc" or "12.5", gives null, which
            // RestServicesPort and DbCleanupDaysBefore turn into 0.
            return int.TryParse(Setting(name), out int value) ? value : (int?)null;
        }
    }
}
