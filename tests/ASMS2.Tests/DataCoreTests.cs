/*
 * Tests how per-user settings are merged and how a missing database is created.
 * ConfigurationSettings.ForUser keeps one setting per type and name, and a user's own row replaces
 * the application-wide one. CreateMissingDatabase uses two static callbacks: one asks before
 * creating, the other reports afterwards. The database tests set those callbacks and reset them to
 * null in finally, so no other test sees them.
 */
using System;
using System.Linq;
using ASMS2.BL;
using Sydevan.Asms2.Settings;
using Sydevan.Data.Dynamic;
using Xunit;

namespace ASMS2.Tests
{
    public class DataCoreTests
    {
        private const string ConnectionString = "Data Source=dbhost;Initial Catalog=Stock;Integrated Security=True";

        [Fact]
        public void UserSettingsOverrideApplicationWideOnesOfSameTypeAndName()
        {
            ConfigurationSetting[] rows =
            {
                new ConfigurationSetting { UserId = null, SettingType = "Grid", SettingName = "products", Settings = "app" },
                new ConfigurationSetting { UserId = "bob", SettingType = "Grid", SettingName = "products", Settings = "bob" },
                new ConfigurationSetting { UserId = "", SettingType = "PropSetUI", SettingName = "7", Settings = "True" },
                new ConfigurationSetting { UserId = "ann", SettingType = "Grid", SettingName = "locations", Settings = "ann" }
            };

            // For bob, his Grid/products row replaces the application-wide one. The PropertySetUI
            // row with an empty UserId counts as application-wide and stays. Ann's row is dropped.
            var settings = ConfigurationSettings.ForUser(rows, "bob");

            Assert.Equal(new[] { "bob", "True" }, settings.Select(x => x.Settings));
        }

        [Fact]
        public void RefusedDatabaseCreationFailsWithoutCreating()
        {
            bool created = false;
            string shown = null;
            DynamicDbContext.AskCreateNewDatabase = x => false;
            DynamicDbContext.ShowMessageCreatedNewDatabase = x => shown = x;
            try
            {
                // When the ask callback refuses, the exception must name the catalog 'Stock' from
                // the connection string. The create action must not run, and no message may be
                // shown.
                var ex = Assert.Throws<InvalidOperationException>(() => DynamicDbContext.CreateMissingDatabase(ConnectionString, () => created = true));
                Assert.Contains("'Stock'", ex.Message);
                Assert.False(created);
                Assert.Null(shown);
            }
            finally
            {
                DynamicDbContext.AskCreateNewDatabase = null;
                DynamicDbContext.ShowMessageCreatedNewDatabase = null;
            }
        }

        [Fact]
        public void AcceptedDatabaseCreationCreatesThenTells()
        {
            string asked = null;
            string shown = null;
            bool createdBeforeShown = false;
            DynamicDbContext.AskCreateNewDatabase = x => { asked = x; return true; };
            DynamicDbContext.ShowMessageCreatedNewDatabase = x => shown = x;
            try
            {
                // The create action records whether the message was still unshown, which proves
                // creation comes before the message. Both callbacks receive the full connection
                // string.
                DynamicDbContext.CreateMissingDatabase(ConnectionString, () => createdBeforeShown = shown == null);
                Assert.Equal(ConnectionString, asked);
                Assert.Equal(ConnectionString, shown);
                Assert.True(createdBeforeShown);
            }
            finally
            {
                DynamicDbContext.AskCreateNewDatabase = null;
                DynamicDbContext.ShowMessageCreatedNewDatabase = null;
            }
        }
    }
}
