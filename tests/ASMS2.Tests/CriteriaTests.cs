using System;
using System.Linq;
using Sydevan.Asms2.Settings;
using Sydevan.Data;
using Xunit;

namespace ASMS2.Tests
{
    public class CriteriaTests
    {
        private static readonly ConfigurationSetting[] mRows =
        {
            new ConfigurationSetting { Id = 1, SettingType = "UserParam", SettingFormat = "Text", UserId = "bob" },
            new ConfigurationSetting { Id = 2, SettingType = "UserParam", SettingFormat = "XML", UserId = "bob" },
            new ConfigurationSetting { Id = 3, SettingType = "UserParam", SettingFormat = "Text", UserId = "o'neil" },
            new ConfigurationSetting { Id = 4, SettingType = "AppParam", SettingFormat = "Text", UserId = null },
            new ConfigurationSetting { Id = 5, SettingType = "AppParam", SettingFormat = "Text", UserId = "" }
        };

        private static int[] Ids(string criteria)
        {
            return CriteriaFilter.Apply(mRows.AsQueryable(), criteria).Cast<ConfigurationSetting>().Select(x => x.Id).ToArray();
        }

        [Fact]
        public void ClausesJoinedByAndMustAllMatch()
        {
            Assert.Equal(new[] { 1 }, Ids("SettingType = 'UserParam' And SettingFormat = 'Text' And UserId = 'bob'"));
        }

        [Fact]
        public void DoubledQuoteInValueIsOneQuote()
        {
            Assert.Equal(new[] { 3 }, Ids("UserId = 'o''neil'"));
        }

        [Fact]
        public void ParameterWithoutValueMatchesNull()
        {
            Assert.Equal(new[] { 4 }, Ids("SettingType = 'AppParam' And SettingFormat = 'Text' And UserId = ?"));
        }

        [Fact]
        public void UnknownFieldIsAnError()
        {
            ArgumentException ex = Assert.Throws<ArgumentException>(() => Ids("Owner = 'bob'"));
            Assert.Contains("Owner", ex.Message);
        }

        [Fact]
        public void OtherSyntaxIsAnError()
        {
            Assert.Throws<FormatException>(() => Ids("UserId = 'bob' Or UserId = ?"));
        }
    }
}
