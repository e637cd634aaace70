using Sydevan.Asms2.Settings;

namespace Sydevan.Asms2.Optimizer
{
    /// <summary>
    /// The settings of Cowin, the external optimiser, kept as application-wide settings rows.
    /// </summary>
    public static class Cowin
    {
        public static string CowinPath
        {
            get => ConfigurationSetting.Read(null, nameof(CowinPath));
            set => ConfigurationSetting.Write(null, nameof(CowinPath), value);
        }

        public static int CowinPort
        {
            get => ConfigurationSetting.ReadInt(null, nameof(CowinPort)) ?? 0;
            set => ConfigurationSetting.Write(null, nameof(CowinPort), value);
        }

        public static string CowinArgs
        {
            get => ConfigurationSetting.Read(null, nameof(CowinArgs));
            set => ConfigurationSetting.Write(null, nameof(CowinArgs), value);
        }

        public static string CowinOptimizePOScript
        {
            get => ConfigurationSetting.Read(null, nameof(CowinOptimizePOScript));
            set => ConfigurationSetting.Write(null, nameof(CowinOptimizePOScript), value);
        }
    }
}
