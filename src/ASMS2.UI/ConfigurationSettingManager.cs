/*
 * Holds the current user's configuration settings in static state and exposes lookups and saves
 * for them. Initialize loads the settings from the client service, then copies grid settings and
 * property set settings by name into two dictionaries. GetReportDefs filters the loaded list by
 * setting type, and the save methods pass settings to BL.ConfigurationSettings. Initialize must
 * run before any other member, since all of them read the static collections it fills.
 */
using ASMS2.BO;
using ASMS2.BO.EF;
using ASMS2.ClientSVC;
using ASMS2.Common;
using ASMS2.DAL;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ASMS2.UI
{
    public class ConfigurationSettingManager
    {
        public static List<ConfigurationSetting> ConfiguratonSettings { get; set; }
        public static Dictionary<string, object> TemporaryGridSettings { get; set; }
        public static Dictionary<string, object> TemporaryPropertySetSettings { get; set; }

        public static void Initialize()
        {
            ConfiguratonSettings = ClientServiceManager.GetConfigurationSettingsForUser(ApplicationManager.UserName);

            TemporaryGridSettings = new Dictionary<string, object>();
            foreach (var configSetting in ConfiguratonSettings)
            {
                if (configSetting.IsGridSetting)
                {
                    // The indexer keeps the last value when several grid settings share a name.
                    TemporaryGridSettings[configSetting.SettingName] = configSetting.Settings;
                }
            }

            TemporaryPropertySetSettings = new Dictionary<string, object>();
            foreach(var configSetting in ConfiguratonSettings)
            {
                if(configSetting.IsPropertySetSetting)
                {
                    // Add throws ArgumentException if two property set settings share a name,
                    // which stops Initialize before it logs.
                    TemporaryPropertySetSettings.Add(configSetting.SettingName, configSetting.Settings);
                }
            }

            Common.Logger.Debug("ConfigurationSettingManager.Initialize()");
        }

        public static IList<ConfigurationSetting> GetProductLabelDefs()
        {
            return GetReportDefs("LabelProduct");
        }

        //returns the configuration settings of the given report type
        public static IList<ConfigurationSetting> GetReportDefs(string ReportType)
        {
            // SettingType is matched to the requested type with EqualsNoCase. For example,
            // "LabelProduct" selects product label definitions for GetProductLabelDefs.
            IEnumerable<ConfigurationSetting> settings = ConfiguratonSettings.Where(c => c.SettingType.EqualsNoCase(ReportType));
            if (settings == null) return null;
            
            return settings.ToList();
        }

        public static void SaveModifiedSetting(ConfigurationSetting setting)
        {
            if (setting == null)
                return;

            BL.ConfigurationSettings.SaveConfigurationSettings(new List<ConfigurationSetting> { setting });
        }

        /// <summary>
        /// Every entry in TemporaryGridSettings is saved, not only the changed ones. Each entry
        /// becomes a new grid setting in XML format whose text comes from the value's ToString. No
        /// save call is made when the dictionary is empty.
        /// </summary>
        public static void SaveGridSettings()
        {
            List<ConfigurationSetting> modifiedSettings = new List<ConfigurationSetting>();
            foreach (var setting in TemporaryGridSettings)
            {
                ConfigurationSetting configSetting = new ConfigurationSetting
                {
                    IsGridSetting = true,
                    SettingName = setting.Key,
                    Settings = setting.Value.ToString(),
                    SettingFormat = "XML"
                };

                modifiedSettings.Add(configSetting);
            }

            if (modifiedSettings.Count > 0)
            {
                BL.ConfigurationSettings.SaveConfigurationSettings(modifiedSettings);
            }
        }
    }
}
