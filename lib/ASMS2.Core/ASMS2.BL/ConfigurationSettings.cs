/*
 * Each printer property reads or writes one row through ConfigurationSettingRow, keyed by
 * ConfigManager.UserName and the property's own name. SaveConfigurationSettings finds a row for
 * each client setting in one DynamicDbContext, copies its format and value into that row, and
 * calls SaveChanges once after the loop. The default grid layout comes from the cached rows
 * matched with no user. ForUser merges a user's rows over the application-wide ones.
 */
using System.Collections.Generic;
using System.Linq;
using ASMS2.BO;
using ASMS2.Common;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;
using ConfigurationSetting = ASMS2.BO.ConfigurationSetting;
using ConfigurationSettingRow = Sydevan.Asms2.Settings.ConfigurationSetting;

namespace ASMS2.BL
{
    /// <summary>
    /// The current user's printing settings, and the saving of the client's settings as the user's rows.
    /// </summary>
    public static class ConfigurationSettings
    {
        /// <summary>
        /// nameof makes the stored setting name equal to the property name, so renaming the
        /// property leaves existing rows under the old name.
        /// </summary>
        public static string AvailablePrinters
        {
            get => ConfigurationSettingRow.Read(ConfigManager.UserName, nameof(AvailablePrinters));
            set => ConfigurationSettingRow.Write(ConfigManager.UserName, nameof(AvailablePrinters), value);
        }

        public static string DefaultPrinter
        {
            get => ConfigurationSettingRow.Read(ConfigManager.UserName, nameof(DefaultPrinter));
            set => ConfigurationSettingRow.Write(ConfigManager.UserName, nameof(DefaultPrinter), value);
        }

        public static bool PrintReportsInProcess
        {
            // When ReadBool gives null, in-process printing counts as on.
            get => ConfigurationSettingRow.ReadBool(ConfigManager.UserName, nameof(PrintReportsInProcess)) ?? true;
            set => ConfigurationSettingRow.Write(ConfigManager.UserName, nameof(PrintReportsInProcess), value);
        }

        public static string RemotePrinterAddress
        {
            get => ConfigurationSettingRow.Read(ConfigManager.UserName, nameof(RemotePrinterAddress));
            set => ConfigurationSettingRow.Write(ConfigManager.UserName, nameof(RemotePrinterAddress), value);
        }

        public static int? RemotePrinterPort
        {
            get => ConfigurationSettingRow.ReadInt(ConfigManager.UserName, nameof(RemotePrinterPort));
            set => ConfigurationSettingRow.Write(ConfigManager.UserName, nameof(RemotePrinterPort), value);
        }

        /// <summary>Saves each setting as its user's row (the current user's when it names none) of that type and name.</summary>
        public static void SaveConfigurationSettings(List<ConfigurationSetting> settings)
        {
            DynamicDbContext context = DynamicDbContext.GetCurrent();
            foreach (ConfigurationSetting setting in settings)
            {
                // A setting with a null UserName goes to the current user. The row comes from this
                // context, so the SaveChanges after the loop stores the edits made to it.
                ConfigurationSettingRow row = ConfigurationSettingRow.Find(context, setting.UserName ?? ConfigManager.UserName, setting.SettingType, setting.SettingName);
                row.SettingFormat = setting.SettingFormat;
                row.Settings = setting.Settings;
            }
            context.SaveChanges();
        }

        /// <summary>The application-wide layout of the grid of that name; null when there is none.</summary>
        public static GridSetting GetDefaultConfigurationSettingForGridWithName(string gridName)
        {
            // A missing row and an empty layout both give null rather than an empty GridSetting.
            string layout = CacheFactory.Get<ConfigurationSettingRow>()
                .FirstOrDefault(x => x.Matches(null, ConfigurationSetting.GridType, gridName))?.Settings;
            return string.IsNullOrEmpty(layout) ? null : new GridSetting(layout);
        }

        /// <summary>The user's rows, then the application-wide rows whose type and name the user has no row for.</summary>
        internal static List<ConfigurationSetting> ForUser(IEnumerable<ConfigurationSettingRow> rows, string userName)
        {
            // For example, if user "ann" has Grid/Orders and the application-wide rows are
            // Grid/Orders and Grid/Stock, the result is ann's Orders and then the shared Stock.
            // UserName is not copied into the results, so saving them through
            // SaveConfigurationSettings stores all of them as the current user's rows.
            List<ConfigurationSettingRow> own = rows.Where(x => x.UserId == userName).ToList();
            return own
                .Concat(rows.Where(x => string.IsNullOrEmpty(x.UserId) && !own.Any(o => o.SettingType == x.SettingType && o.SettingName == x.SettingName)))
                .Select(x => new ConfigurationSetting
                {
                    SettingName = x.SettingName,
                    SettingType = x.SettingType,
                    SettingFormat = x.SettingFormat,
                    Settings = x.Settings
                })
                .ToList();
        }
    }
}
