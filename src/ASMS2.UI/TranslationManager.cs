/*
 * Looks up translated labels and descriptions in the cached Translation rows, matching the
 * resolved language, the Type text ("PropertySet", "Property" or "Label") and FKId, the id of the
 * translated entity. Each lookup takes the first match. Overloads given an original or default
 * value return it when no match is found or the match is empty; the others return null when
 * nothing matches.
 */
using ASMS2.BO;
using Sydevan.Data.Cache;
using System.Linq;

namespace ASMS2.UI
{
    public static class TranslationManager
    {
        public static string Language(string languageCd)
        {
            // A null, empty or whitespace code falls back to Translation.DEFAULT_LANGUAGE.
            return !string.IsNullOrWhiteSpace(languageCd) ? languageCd : Translation.DEFAULT_LANGUAGE;
        }

        public static string GetTranslationPropertySetLabel(string languageCd, int propertySetId)
        {
            return CacheFactory.Get<Sydevan.Asms2.Translation>().Where(
                x => x.LanguageCd == Language(languageCd) && x.FKId == propertySetId && x.Type == "PropertySet").Select(y => y.Label).FirstOrDefault();
        }

        public static string GetTranslationPropertySetLabel(string originalValue, string languageCd, int propertySetId)
        {
            var result = CacheFactory.Get<Sydevan.Asms2.Translation>().Where(
                x => x.LanguageCd == Language(languageCd) && x.FKId == propertySetId && x.Type == "PropertySet").Select(y => y.Label).FirstOrDefault();

            return string.IsNullOrEmpty(result) ? originalValue : result;
        }

        public static string GetTranslationPropertySetTooltip(string languageCd, int propertySetId)
        {
            return CacheFactory.Get<Sydevan.Asms2.Translation>().Where(
                x => x.LanguageCd == Language(languageCd) && x.FKId == propertySetId && x.Type == "PropertySet").Select(y => y.Description).FirstOrDefault();
        }

        public static string GetTranslationPropertyTooltip(string languageCd, int propertyId)
        {
            return CacheFactory.Get<Sydevan.Asms2.Translation>().Where(
                x => x.LanguageCd == Language(languageCd) && x.FKId == propertyId && x.Type == "Property").Select(y => y.Description).FirstOrDefault();
        }

        /// <summary>
        /// Same query as GetTranslationPropertyTooltip, but a missing or empty description yields
        /// defmsg, which is null unless passed.
        /// </summary>
        public static string GetTranslationMessage(string languageCd, int propertyId, string defmsg = null)
        {
            var result = CacheFactory.Get<Sydevan.Asms2.Translation>().Where(x => x.LanguageCd == Language(languageCd) && x.FKId == propertyId && x.Type == "Property").Select(y => y.Description).FirstOrDefault();
            return string.IsNullOrEmpty(result) ? defmsg : result;
        }

        public static string GetTranslationGeneralLabel(string originalValue, string languageCd, TranslationLabel translationLabel)
        {
            // The enum value cast to int serves as FKId for Label rows.
            var result = CacheFactory.Get<Sydevan.Asms2.Translation>().Where(x => x.LanguageCd == Language(languageCd) &&
                                                                            x.Type == "Label" && x.FKId == (int)translationLabel)
                .Select(y => y.Label).FirstOrDefault();


            return string.IsNullOrEmpty(result) ? originalValue : result;
        }
    }
}
