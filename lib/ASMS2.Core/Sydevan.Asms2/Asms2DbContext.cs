/*
 * Sets up the application's Entity Framework context on the configured connection string. The
 * static constructor installs the database initializer and registers GetThreadContext as the
 * current-context provider, so each thread lazily gets one context of its own, reused on later
 * calls.
 */
using System;
using System.Data.Entity;
using ASMS2.Common;
using Sydevan.Asms2.Settings;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2
{
    public partial class Asms2DbContext : DynamicDbContext
    {
        /// <summary>
        /// ThreadStatic gives each thread its own field, null until that thread first calls
        /// GetThreadContext.
        /// </summary>
        [ThreadStatic]
        private static Asms2DbContext mThreadContext;

        static Asms2DbContext()
        {
            Database.SetInitializer(new CreateDatabaseIfAsked<Asms2DbContext>());
            CurrentContextProvider = GetThreadContext;
        }

        public Asms2DbContext() : base(ConfigManager.ConnectionStringASMS2)
        {
        }

        public DbSet<ConfigurationSetting> ConfigurationSettings { get; set; }

        /// <summary>The context the screens of this thread read through; it first takes what other contexts stored.</summary>
        public static Asms2DbContext GetThreadContext()
        {
            if (mThreadContext == null)
            {
                mThreadContext = CreateContext();
                mThreadContext.ReadStoredValues();
            }
            // Runs on every call, not only on creation, so a reused context also takes values
            // stored since its last use.
            mThreadContext.TakeStoredValues();
            return mThreadContext;
        }

        public static Asms2DbContext CreateContext()
        {
            return new Asms2DbContext();
        }
    }
}
