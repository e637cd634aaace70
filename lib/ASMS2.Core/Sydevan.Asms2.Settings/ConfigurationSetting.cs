using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using ASMS2.Common;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2.Settings
{
    /// <summary>
    /// One stored setting: application-wide when UserId is empty, else the user's own.
    /// The statics are settings of the current user (ConfigManager.UserName), each kept in a row of type
    /// UserParam; read, they fall back to the application-wide row of type AppParam with the same name.
    /// </summary>
    [Table("ConfigurationSetting")]
    public class ConfigurationSetting : BusinessEntity
    {
        private const string UserParam = "UserParam";
        private const string AppParam = "AppParam";

        public string UserId { get; set; }
        public string SettingName { get; set; }
        public string SettingType { get; set; }
        public string SettingFormat { get; set; }
        public string Settings { get; set; }

        public static bool DisplayScanMessages
        {
            get => ReadBool(ConfigManager.UserName, nameof(DisplayScanMessages)) ?? true;
            set => Write(ConfigManager.UserName, nameof(DisplayScanMessages), value);
        }

        public static bool DisplayHistory
        {
            get => ReadBool(ConfigManager.UserName, nameof(DisplayHistory)) ?? false;
            set => Write(ConfigManager.UserName, nameof(DisplayHistory), value);
        }

        public static bool ShowAllTab
        {
            get => ReadBool(ConfigManager.UserName, nameof(ShowAllTab)) ?? false;
            set => Write(ConfigManager.UserName, nameof(ShowAllTab), value);
        }

        public static string ProductionCustomFormTitle
        {
            get => Read(ConfigManager.UserName, nameof(ProductionCustomFormTitle));
            set => Write(ConfigManager.UserName, nameof(ProductionCustomFormTitle), value);
        }

        /// <summary>The printers of the user's setting (ConfigurationSettings.AvailablePrinters, one a line), a new list each time.</summary>
        public static System.Collections.Generic.List<string> AvailablePrintersList =>
            (ASMS2.BL.ConfigurationSettings.AvailablePrinters ?? "")
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

        /// <summary>The value of the user's parameter, else of the application-wide one; a null user reads only the latter.</summary>
        internal static string Read(string userId, string name)
        {
            var rows = CacheFactory.Get<ConfigurationSetting>();
            ConfigurationSetting row = userId == null ? null : rows.FirstOrDefault(x => x.Matches(userId, UserParam, name));
            return (row ?? rows.FirstOrDefault(x => x.Matches(null, AppParam, name)))?.Settings;
        }

        internal static bool? ReadBool(string userId, string name)
        {
            return bool.TryParse(Read(userId, name), out bool value) ? value : (bool?)null;
        }

        internal static int? ReadInt(string userId, string name)
        {
            return int.TryParse(Read(userId, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : (int?)null;
        }

        /// <summary>Saves a parameter of the user, or an application-wide one when the user is null.</summary>
        internal static void Write(string userId, string name, object value)
        {
            DynamicDbContext context = DynamicDbContext.GetCurrent();
            ConfigurationSetting row = Find(context, userId, userId == null ? AppParam : UserParam, name);
            row.SettingFormat = "Text";
            row.Settings = Convert.ToString(value, CultureInfo.InvariantCulture);
            context.SaveChanges();
        }

        /// <summary>The row of the user (application-wide when null) with that type and name, tracked by the context; a new row when there is none.</summary>
        internal static ConfigurationSetting Find(DynamicDbContext context, string userId, string type, string name)
        {
            ConfigurationSetting cached = CacheFactory.Get<ConfigurationSetting>().FirstOrDefault(x => x.Matches(userId, type, name));
            ConfigurationSetting row = cached == null ? null : context.Set<ConfigurationSetting>().Find(cached.Id);
            if (row == null)
            {
                row = context.Create<ConfigurationSetting>();
                row.UserId = userId;
                row.SettingType = type;
                row.SettingName = name;
            }
            return row;
        }

        internal bool Matches(string userId, string type, string name)
        {
            return SettingName == name && SettingType == type && (userId == null ? string.IsNullOrEmpty(UserId) : UserId == userId);
        }
    }
}
