/*
 * Tests localized string lookup and label translation. The fixture saves the static current,
 * default and used languages when it is constructed and puts them back in Dispose, because each
 * test changes this global state.
 */
using System;
using System.Collections.Generic;
using ASMS2.BO;
using ASMS2.UI;
using Sydevan.Asms2.Localization;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    public class LocalizationTests : IDisposable
    {
        private readonly string mCurrent = Translation.CURRENT_LANGUAGE;
        private readonly string mDefault = Translation.DEFAULT_LANGUAGE;
        private readonly List<AppLanguage> mUsed = Translation.USED_LANGUAGES;

        public void Dispose()
        {
            Translation.CURRENT_LANGUAGE = mCurrent;
            Translation.DEFAULT_LANGUAGE = mDefault;
            Translation.USED_LANGUAGES = mUsed;
        }

        [Fact]
        public void StringComesInTheCurrentLanguage()
        {
            Translation.CURRENT_LANGUAGE = "NL";
            Translation.DEFAULT_LANGUAGE = "EN";

            // With NL as the current language, the key error comes back in Dutch.
            Assert.Equal("Fout", Languages.GetLocalizedString("error"));
        }

        [Fact]
        public void LanguageWithoutStringsFallsBackToTheDefaultLanguage()
        {
            Translation.CURRENT_LANGUAGE = "FR";
            Translation.DEFAULT_LANGUAGE = "EN";

            // FR has no strings here, so the default language's EN text is used rather than the
            // given fallback.
            Assert.Equal("Error", Languages.GetLocalizedString("error", "fallback"));
        }

        [Fact]
        public void AGeneralLabelIsTheTranslationOfThatLabel()
        {
            // Both NL label rows share the language and type but differ in FKId, so the lookup
            // must pick the one whose FKId is the Name label.
            CacheFactory.Put(new[]
            {
                new Sydevan.Asms2.Translation { Id = 1, LanguageCd = "NL", Type = "Label", FKId = (int)TranslationLabel.Name + 1, Label = "Omschrijving" },
                new Sydevan.Asms2.Translation { Id = 2, LanguageCd = "NL", Type = "Label", FKId = (int)TranslationLabel.Name, Label = "Naam" }
            });

            Assert.Equal("Naam", TranslationManager.GetTranslationGeneralLabel("Name", "NL", TranslationLabel.Name));
        }

        [Fact]
        public void UnknownKeyGivesTheFallbackElseTheKey()
        {
            Assert.Equal("License has been expired since", Languages.GetLocalizedString("noSuchKey", "License has been expired since"));
            // With an empty fallback, the key itself comes back.
            Assert.Equal("noSuchKey", Languages.GetLocalizedString("noSuchKey", ""));
        }
    }
}
