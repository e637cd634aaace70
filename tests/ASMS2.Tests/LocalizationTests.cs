using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ASMS2.BO;
using Sydevan.Asms2.Localization;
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

            Assert.Equal("Fout", Languages.GetLocalizedString("error"));
        }

        [Fact]
        public void LanguageWithoutStringsFallsBackToTheDefaultLanguage()
        {
            Translation.CURRENT_LANGUAGE = "FR";
            Translation.DEFAULT_LANGUAGE = "EN";

            Assert.Equal("Error", Languages.GetLocalizedString("error", "fallback"));
        }

        [Fact]
        public void UnknownKeyGivesTheFallbackElseTheKey()
        {
            Assert.Equal("License has been expired since", Languages.GetLocalizedString("noSuchKey", "License has been expired since"));
            Assert.Equal("noSuchKey", Languages.GetLocalizedString("noSuchKey", ""));
        }

        [Fact]
        public void UsedLanguagesTableHoldsTheUsedLanguages()
        {
            Translation.USED_LANGUAGES = new List<AppLanguage> { new AppLanguage { ShortName = "NL", LongName = "Nederlands (Dutch)", LCID = 19 } };

            DataRow row = Translation.USED_LANGUAGES_TABLE.Rows.Cast<DataRow>().Single();
            Assert.Equal("NL", row["ShortName"]);
            Assert.Equal(19, row["LCID"]);
            Assert.True(Translation.IsLanguageUsed("nl"));
            Assert.False(Translation.IsLanguageUsed("EN"));
        }
    }
}
