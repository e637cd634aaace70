using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ASMS2.BL;
using ASMS2.ClientSVC;
using ASMS2.Common;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using ConfigurationSetting = ASMS2.BO.ConfigurationSetting;

namespace Sydevan.UI
{
    /// <summary>
    /// Applies the saved layout options to the screens' controls.
    /// </summary>
    public static class UIConfigurationOptions
    {
        private const string DockLayoutType = "DockLayout";
        private const string GridLayoutType = "Grid";

        /// <summary>Caption of a screen's root dock group: its panels carry their own captions.</summary>
        public static string DockManager_Caption => string.Empty;

        /// <summary>Font size of a screen's header labels.</summary>
        public static double HeaderFontSize => 16;

        public enum ApplyLayoutType
        {
            /// <summary>The user's saved layout, else the application-wide one.</summary>
            InitialLayout,

            /// <summary>As InitialLayout.</summary>
            Default
        }

        /// <summary>
        /// Restores the user's saved layout of a screen's dock manager, and saves its layout when the screen
        /// is left with another one, as the user's setting named after the dock manager.
        /// </summary>
        public static void InitializeLayoutManager(this DockLayoutManager manager)
        {
            Restore(DockLayoutType, manager.Name, manager.RestoreLayoutFromStream);
            manager.Unloaded += (s, e) => Save(DockLayoutType, manager.Name, manager.SaveLayoutToStream);
        }

        /// <summary>Restores the grid's layout saved as the setting named after the grid.</summary>
        public static void ApplyGridLayout(GridControl grid, ApplyLayoutType type = ApplyLayoutType.InitialLayout)
        {
            RestoreGridLayout(grid, grid.Name);
        }

        /// <summary>Saves the grid's layout, when the grid is left, as the user's setting named after the grid.</summary>
        public static void IntializeGridOptions(GridControl grid)
        {
            grid.Unloaded += (s, e) => SaveGridLayout(grid, grid.Name);
        }

        /// <summary>Shows every column but the hidden ones, the first columns first in their order, unsorted.</summary>
        public static void ResetGridLayout(GridControl grid, string[] hiddenColumns, string[] firstColumns)
        {
            grid.ClearSorting();
            List<GridColumn> columns = grid.Columns.ToList();
            int index = 0;
            foreach (GridColumn column in firstColumns.Select(x => columns.FirstOrDefault(c => c.FieldName == x)).Where(x => x != null))
            {
                column.DisplayIndex = index++;
            }
            foreach (GridColumn column in columns)
            {
                column.Visible = !hiddenColumns.Contains(column.FieldName);
            }
        }

        internal static void RestoreGridLayout(GridControl grid, string name)
        {
            Restore(GridLayoutType, name, grid.RestoreLayoutFromStream);
        }

        internal static void SaveGridLayout(GridControl grid, string name)
        {
            Save(GridLayoutType, name, grid.SaveLayoutToStream);
        }

        private static string GetSaved(string type, string name)
        {
            return ClientServiceManager.GetConfigurationSettingsForUser(ConfigManager.UserName)
                .FirstOrDefault(x => x.SettingType == type && x.SettingName == name)?.Settings;
        }

        /// <summary>Hands the user's saved layout, when there is one, to the reader.</summary>
        private static void Restore(string type, string name, Action<Stream> read)
        {
            string saved = GetSaved(type, name);
            if (!string.IsNullOrEmpty(saved))
            {
                read(new MemoryStream(Encoding.UTF8.GetBytes(saved)));
            }
        }

        /// <summary>Saves the layout that the writer gives as the user's setting, when it differs from the saved one.</summary>
        private static void Save(string type, string name, Action<Stream> write)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    return;
                }
                var stream = new MemoryStream();
                write(stream);
                string layout = Encoding.UTF8.GetString(stream.ToArray());
                if (layout != GetSaved(type, name))
                {
                    ConfigurationSettings.SaveConfigurationSettings(new List<ConfigurationSetting>
                    {
                        new ConfigurationSetting { SettingType = type, SettingName = name, SettingFormat = "XML", Settings = layout }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
