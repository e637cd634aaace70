using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ASMS2.BO
{
    /// <summary>
    /// The languages of the application: the ones it has strings for (Supported_codes), the ones of the
    /// machine among those (APP_LANGUAGES), the ones the user chose (USED_LANGUAGES), the default and
    /// the current one.
    /// </summary>
    public static class Translation
    {
        public static readonly string[] Supported_codes = { "EN", "NL" };

        public static string DEFAULT_LANGUAGE { get; set; } = "EN";

        public static string CURRENT_LANGUAGE { get; set; } = "EN";

        public static List<AppLanguage> APP_LANGUAGES { get; set; } = new List<AppLanguage>();

        public static List<AppLanguage> USED_LANGUAGES { get; set; }

        public static DataTable APP_LANGUAGES_TABLE => ToTable(APP_LANGUAGES);

        public static DataTable USED_LANGUAGES_TABLE => ToTable(USED_LANGUAGES);

        public static bool IsLanguageUsed(string shortName)
        {
            return USED_LANGUAGES != null && USED_LANGUAGES.Any(x => string.Equals(x.ShortName, shortName, StringComparison.OrdinalIgnoreCase));
        }

        private static DataTable ToTable(IEnumerable<AppLanguage> languages)
        {
            DataTable table = new DataTable("Languages");
            table.Columns.Add("ShortName", typeof(string));
            table.Columns.Add("LongName", typeof(string));
            table.Columns.Add("LCID", typeof(int));
            foreach (AppLanguage language in languages ?? Enumerable.Empty<AppLanguage>())
            {
                table.Rows.Add(language.ShortName, language.LongName, language.LCID);
            }
            return table;
        }
    }
}
