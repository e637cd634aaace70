using System;
using System.Collections.Generic;
using ASMS2.BL;
using Sydevan.Asms2;
using Sydevan.Data.Cache;
using ConfigurationSetting = ASMS2.BO.ConfigurationSetting;
using ConfigurationSettingRow = Sydevan.Asms2.Settings.ConfigurationSetting;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        /// <summary>Readies the database (a missing one is created once the user agrees), checks that it was made from this data model, then regenerates its views.</summary>
        public static void ValidateDatabaseModel()
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            // Runs the database initializer only if it has not yet run for this context type.
            context.Database.Initialize(false);
            // With false, a database that holds no model metadata counts as compatible and passes.
            if (!context.Database.CompatibleWithModel(false))
            {
                throw new InvalidOperationException($"The database '{context.Database.Connection.Database}' does not match the data model of this program");
            }
            // Only reached once the model check passed; a null RegenerateViews is skipped.
            Asms2DbContext.RegenerateViews?.Invoke(context);
        }

        /// <summary>The user's settings and the application-wide ones the user has not set.</summary>
        public static List<ConfigurationSetting> GetConfigurationSettingsForUser(string userName)
        {
            return ConfigurationSettings.ForUser(CacheFactory.Get<ConfigurationSettingRow>(), userName);
        }
    }
}
