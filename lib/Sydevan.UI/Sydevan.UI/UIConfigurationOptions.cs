using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ASMS2.BL;
using ASMS2.ClientSVC;
using ASMS2.Common;
using DevExpress.Xpf.Docking;
using ConfigurationSetting = ASMS2.BO.ConfigurationSetting;

namespace Sydevan.UI
{
    /// <summary>
    /// Applies the saved layout options to the screens' controls.
    /// </summary>
    public static class UIConfigurationOptions
    {
        private const string DockLayoutType = "DockLayout";

        /// <summary>
        /// Restores the user's saved layout of a screen's dock manager, and saves its layout when the screen
        /// is left with another one, as the user's setting named after the dock manager.
        /// </summary>
        public static void InitializeLayoutManager(this DockLayoutManager manager)
        {
            string saved = ClientServiceManager.GetConfigurationSettingsForUser(ConfigManager.UserName)
                .FirstOrDefault(x => x.SettingType == DockLayoutType && x.SettingName == manager.Name)?.Settings;
            if (!string.IsNullOrEmpty(saved))
            {
                manager.RestoreLayoutFromStream(new MemoryStream(Encoding.UTF8.GetBytes(saved)));
            }
            manager.Unloaded += (s, e) =>
            {
                try
                {
                    var stream = new MemoryStream();
                    manager.SaveLayoutToStream(stream);
                    string layout = Encoding.UTF8.GetString(stream.ToArray());
                    if (layout != saved)
                    {
                        ConfigurationSettings.SaveConfigurationSettings(new List<ConfigurationSetting>
                        {
                            new ConfigurationSetting { SettingType = DockLayoutType, SettingName = manager.Name, SettingFormat = "XML", Settings = layout }
                        });
                        saved = layout;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            };
        }
    }
}
