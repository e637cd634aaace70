using System.Globalization;
using System.Resources;
using ASMS2.BO;

[assembly: NeutralResourcesLanguage("en")]

namespace Sydevan.Asms2.Localization
{
    /// <summary>
    /// The application's strings, kept in Languages.resx (English) and Languages.xx.resx (other languages).
    /// </summary>
    public static class Languages
    {
        private static readonly ResourceManager mResources = new ResourceManager(typeof(Languages));

        public static string GetLocalizedString(string key)
        {
            return GetLocalizedString(key, null);
        }

        /// <summary>
        /// The string in the current language, else in the default language, else the fallback,
        /// else the key itself.
        /// </summary>
        public static string GetLocalizedString(string key, string fallback)
        {
            return Find(ASMS2.BO.Translation.CURRENT_LANGUAGE, key)
                ?? Find(ASMS2.BO.Translation.DEFAULT_LANGUAGE, key)
                ?? (string.IsNullOrEmpty(fallback) ? key : fallback);
        }

        private static string Find(string language, string key)
        {
            if (string.IsNullOrWhiteSpace(language))
            {
                return null;
            }
            return mResources.GetResourceSet(new CultureInfo(language), true, false)?.GetString(key);
        }
    }
}
