using System.Linq;
using Sydevan.Asms2;

namespace ASMS2.BL.BarcodeASMS
{
    public static class BCHandler
    {
        /// <summary>
        /// The barcode prefix kept as the configuration setting of that name ("" when there is none).
        /// </summary>
        public static string GetPrefixFromConfig(string name)
        {
            return Asms2DbContext.GetThreadContext().ConfigurationSettings
                .Where(x => x.SettingName == name)
                .Select(x => x.Settings)
                .FirstOrDefault() ?? "";
        }
    }
}
