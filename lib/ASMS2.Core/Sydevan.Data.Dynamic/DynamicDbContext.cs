using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;

namespace Sydevan.Data.Dynamic
{
    /// <summary>
    /// Registers the SQL Server provider in code: EF6 on .NET reads no machine.config.
    /// </summary>
    public class DynamicDbConfiguration : DbConfiguration
    {
        public DynamicDbConfiguration()
        {
            SetProviderFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            SetProviderServices(SqlProviderServices.ProviderInvariantName, SqlProviderServices.Instance);
            SetDefaultConnectionFactory(new SqlConnectionFactory());
        }
    }

    /// <summary>
    /// On the first use of a context for a connection: a missing database is created from the model
    /// once AskCreateNewDatabase agrees.
    /// </summary>
    public class CreateDatabaseIfAsked<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        public void InitializeDatabase(TContext context)
        {
            if (!context.Database.Exists())
            {
                DynamicDbContext.CreateMissingDatabase(context.Database.Connection.ConnectionString, () => context.Database.Create());
            }
        }
    }

    [DbConfigurationType(typeof(DynamicDbConfiguration))]
    public abstract class DynamicDbContext : DbContext
    {
        private static readonly List<WeakReference<DynamicDbContext>> mReaders = new List<WeakReference<DynamicDbContext>>();

        private readonly ConcurrentDictionary<EntityKey, object> mStoredElsewhere = new ConcurrentDictionary<EntityKey, object>();

        /// <summary>Asked with the connection string before a missing database is created.</summary>
        public static Func<string, bool> AskCreateNewDatabase { get; set; }

        /// <summary>Told the connection string once a new database has been created.</summary>
        public static Action<string> ShowMessageCreatedNewDatabase { get; set; }

        /// <summary>Gives the current thread's context to entities that have none.</summary>
        public static Func<DynamicDbContext> CurrentContextProvider { get; set; }

        protected DynamicDbContext(string connectionString) : base(new SqlConnection(connectionString), true)
        {
            Configuration.ProxyCreationEnabled = false;
            ((IObjectContextAdapter)this).ObjectContext.ObjectMaterialized += OnObjectMaterialized;
        }

        public static DynamicDbContext GetCurrent()
        {
            if (CurrentContextProvider == null)
            {
                throw new InvalidOperationException("No data context is available on this thread");
            }
            return CurrentContextProvider();
        }

        public T Create<T>(bool addToContext = true) where T : BusinessEntity, new()
        {
            T entity = new T { DbContext = this };
            if (addToContext)
            {
                Set<T>().Add(entity);
            }
            return entity;
        }

        public T AddNew<T>() where T : BusinessEntity, new()
        {
            return Create<T>();
        }

        /// <summary>The rows of the set with the entities of their collections.</summary>
        public IQueryable<T> SetIncluding<T>() where T : class
        {
            IQueryable<T> rows = Set<T>();
            foreach (var property in typeof(T).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(ICollection<>)))
            {
                rows = rows.Include(property.Name);
            }
            return rows;
        }

        /// <summary>The rows of the set, without the entities of their collections.</summary>
        public IQueryable<T> SetNoInclude<T>() where T : class
        {
            return Set<T>();
        }

        /// <summary>
        /// The rows of a view that this program reads and never writes: those of T's static Query(context) where the program
        /// defines the view, else those of T's table.
        /// </summary>
        public IQueryable<T> CustomView<T>() where T : BusinessEntity
        {
            MethodInfo query = typeof(T).GetMethod("Query", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(DynamicDbContext) }, null);
            return query != null ? (IQueryable<T>)query.Invoke(null, new object[] { this }) : Set<T>().AsNoTracking();
        }

        /// <summary>The entity of that key; null when there is none.</summary>
        public T Find<T>(object id) where T : class
        {
            return Set<T>().Find(id);
        }

        /// <summary>
        /// Saves, then drops the cached rows of every entity type that changed; the contexts that read for the
        /// screens take the stored values of the entities this one changed or deleted (see TakeStoredValues).
        /// </summary>
        public override int SaveChanges()
        {
            List<DbEntityEntry> entries = ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList();
            List<Type> changed = entries
                .Select(e => ObjectContext.GetObjectType(e.Entity.GetType()))
                .Distinct()
                .ToList();
            ObjectStateManager states = ((IObjectContextAdapter)this).ObjectContext.ObjectStateManager;
            var stored = entries
                .Where(e => e.State == EntityState.Modified || e.State == EntityState.Deleted)
                .Select(e => (states.GetObjectStateEntry(e.Entity).EntityKey, Entry: e.State == EntityState.Deleted ? null : e))
                .ToList();
            int count = base.SaveChanges();
            changed.ForEach(CacheFactory.Invalidate);
            List<DynamicDbContext> readers;
            lock (mReaders)
            {
                mReaders.RemoveAll(x => !x.TryGetTarget(out _));
                readers = mReaders.Select(x => x.TryGetTarget(out DynamicDbContext reader) ? reader : null).Where(x => x != null && x != this).ToList();
            }
            if (readers.Count > 0)
            {
                foreach (var (key, entry) in stored)
                {
                    object values = entry?.CurrentValues.ToObject();
                    readers.ForEach(x => x.mStoredElsewhere[key] = values);
                }
            }
            return count;
        }

        /// <summary>
        /// Makes this context one that reads for the screens: the entities that other contexts store are kept
        /// for it, to take at its next TakeStoredValues.
        /// </summary>
        protected void ReadStoredValues()
        {
            lock (mReaders)
            {
                mReaders.Add(new WeakReference<DynamicDbContext>(this));
            }
        }

        /// <summary>
        /// The entities this context holds take the values that other contexts stored of them since; those deleted
        /// there leave it. Its queries, which keep the values of the entities it holds, then read what is stored.
        /// </summary>
        protected void TakeStoredValues()
        {
            if (mStoredElsewhere.IsEmpty)
            {
                return;
            }
            foreach (EntityKey key in mStoredElsewhere.Keys)
            {
                mStoredElsewhere.TryRemove(key, out object values);
                if (((IObjectContextAdapter)this).ObjectContext.ObjectStateManager.TryGetObjectStateEntry(key, out ObjectStateEntry state) && state.Entity != null)
                {
                    DbEntityEntry entry = Entry(state.Entity);
                    if (values == null)
                    {
                        entry.State = EntityState.Detached;
                    }
                    else
                    {
                        entry.OriginalValues.SetValues(values);
                        entry.CurrentValues.SetValues(values);
                        entry.State = EntityState.Unchanged;
                    }
                }
            }
        }

        /// <summary>The tables of the model that exist in the database.</summary>
        public IList<EntitySet> GetDatabaseTables()
        {
            var existing = new HashSet<string>(
                Database.SqlQuery<string>("SELECT SCHEMA_NAME(schema_id) + '.' + name FROM sys.tables").ToList(),
                StringComparer.OrdinalIgnoreCase);
            return ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace
                .GetItems<EntityContainer>(DataSpace.SSpace)
                .SelectMany(c => c.EntitySets)
                .Where(s => existing.Contains(s.Schema + "." + s.Table))
                .ToList();
        }

        /// <summary>A T-SQL name: each part in brackets, joined by dots.</summary>
        public static string QuoteName(params string[] parts)
        {
            return string.Join(".", parts.Select(p => "[" + p.Replace("]", "]]") + "]"));
        }

        internal static void CreateMissingDatabase(string connectionString, Action create)
        {
            if (AskCreateNewDatabase == null || !AskCreateNewDatabase(connectionString))
            {
                string database = new SqlConnectionStringBuilder(connectionString).InitialCatalog;
                throw new InvalidOperationException($"The database '{database}' does not exist and was not created");
            }
            create();
            ShowMessageCreatedNewDatabase?.Invoke(connectionString);
        }

        private void OnObjectMaterialized(object sender, ObjectMaterializedEventArgs e)
        {
            if (e.Entity is BusinessEntity entity)
            {
                entity.DbContext = this;
            }
        }
    }
}
