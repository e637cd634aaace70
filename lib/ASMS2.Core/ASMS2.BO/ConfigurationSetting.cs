namespace ASMS2.BO
{
    /// <summary>
    /// A stored setting as the client sees it; whether it holds a grid's layout or a property set's
    /// panel state follows from its type.
    /// </summary>
    public class ConfigurationSetting
    {
        internal const string GridType = "Grid";
        private const string PropertySetType = "PropSetUI";

        public string SettingName { get; set; }
        public string SettingType { get; set; }
        public string SettingFormat { get; set; }
        public string Settings { get; set; }

        /// <summary>The user whose setting it is; the current user when empty.</summary>
        public string UserName { get; set; }

        public bool IsGridSetting
        {
            get => SettingType == GridType;
            set
            {
                if (value)
                {
                    SettingType = GridType;
                }
                else if (IsGridSetting)
                {
                    SettingType = null;
                }
            }
        }

        public bool IsPropertySetSetting => SettingType == PropertySetType;
    }
}
