using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Sydevan.Asms2.Import;
using Sydevan.Asms2.ImportExport;
using Sydevan.Data.Business;
using Sydevan.Data.Dynamic;

namespace Sydevan.Asms2.Sync
{
    /// <summary>
    /// A synchronisation profile: the entity type whose rows it imports from another system, and where it reads
    /// them: a view of this database, else a table of an ODBC source, else a file of its format. The key column
    /// holds a row's key in the other system; its alias finds the entity it was imported into, which the next
    /// synchronisation updates. Mappings (JSON) give the source column of each property.
    /// </summary>
    [Table("SyncProfile")]
    public class SyncProfile : BusinessEntity
    {
        public string Name { get; set; }
        public string EntityType { get; set; }
        public string KeyColumn { get; set; }
        public string ViewName { get; set; }
        public string OdbcConnectionString { get; set; }
        public string OdbcTable { get; set; }
        public FileFormat Format { get; set; }
        public string Mappings { get; set; }

        /// <summary>Tells a saved synchronisation profile from a saved import, export or delete profile.</summary>
        public string Type => "sync";

        /// <summary>
        /// Writes each row of the profile's source (the file, when it reads one) into the entity that its alias names,
        /// else into a new one that it then names; with resetAliases, the aliases are dropped first. Gives the number
        /// of rows written.
        /// </summary>
        public static int SyncNow(int id, string fileName, bool resetAliases)
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            SyncProfile profile = context.Set<SyncProfile>().Single(x => x.Id == id);
            if (resetAliases)
            {
                context.Set<SyncAlias>().RemoveRange(context.Set<SyncAlias>().Where(x => x.SyncProfileId == id));
                context.SaveChanges();
            }
            Type type = profile.ToImportProfile().GetEntityType();
            var aliases = context.Set<SyncAlias>().Where(x => x.SyncProfileId == id).ToList();
            var rows = new List<(SyncAlias Alias, ImportRow Row)>();
            foreach (DataRow source in profile.ReadSource(fileName).Rows)
            {
                string key = Convert.ToString(source[profile.KeyColumn], CultureInfo.InvariantCulture);
                SyncAlias alias = aliases.FirstOrDefault(x => x.OtherKey == key) ?? new SyncAlias { SyncProfileId = id, OtherKey = key };
                object entity = alias.Asms2Key == null ? null : context.Set(type).Find(int.Parse(alias.Asms2Key.Trim('[', ']')));
                rows.Add((alias, profile.Apply(source, (BusinessEntity)entity)));
            }
            foreach (var (alias, row) in rows.Where(x => x.Row.ErrorMessage != null && x.Alias.Asms2Key != null))
            {
                context.Entry(row.Entity).State = EntityState.Detached;
            }
            new ImportResults(rows.Select(x => x.Row).ToList()).Save();
            foreach (var (alias, row) in rows.Where(x => x.Row.Success))
            {
                alias.Asms2Key = "[" + row.Id + "]";
                if (alias.Id == 0)
                {
                    context.Set<SyncAlias>().Add(alias);
                }
            }
            context.SaveChanges();
            return rows.Count(x => x.Row.Success);
        }

        /// <summary>An unsaved copy of the profile, named as a copy.</summary>
        public SyncProfile Copy()
        {
            SyncProfile copy = JsonConvert.DeserializeObject<SyncProfile>(ToJson());
            copy.Id = 0;
            copy.Name += " (copy)";
            return copy;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public Dictionary<string, string> GetMappings()
        {
            return Mappings == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(Mappings);
        }

        /// <summary>The rows of the source.</summary>
        internal DataTable ReadSource(string fileName)
        {
            if (!string.IsNullOrWhiteSpace(ViewName))
            {
                return Read(Asms2DbContext.GetThreadContext().Database.Connection, "SELECT * FROM " + DynamicDbContext.QuoteName(ViewName.Split('.')));
            }
            if (!string.IsNullOrWhiteSpace(OdbcTable))
            {
                using (var connection = new OdbcConnection(OdbcConnectionString))
                {
                    return Read(connection, "SELECT * FROM " + OdbcTable);
                }
            }
            return ImportExportFile.Read(fileName, Format);
        }

        /// <summary>The source row written into the entity (a new one when null) through the mappings; its error, if a value does not fit.</summary>
        internal ImportRow Apply(DataRow source, BusinessEntity entity)
        {
            ImportExportProfile profile = ToImportProfile();
            var columns = source.Table.Columns.Cast<DataColumn>().Select(x => x.ColumnName);
            return ImportExecution.ToRow(source, entity ?? profile.CreateEntity(), profile.GetMappings(ImportHeader.GetColumns(profile).Intersect(columns)).ToList());
        }

        /// <summary>The import profile of the entity type and mappings.</summary>
        internal ImportExportProfile ToImportProfile()
        {
            var profile = new ImportExportProfile { Type = "I", EntityType = EntityType };
            profile.SetMappings(GetMappings());
            return profile;
        }

        private static DataTable Read(DbConnection connection, string sql)
        {
            return connection.WhileOpen(() =>
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ReadTable();
                }
            });
        }
    }

    /// <summary>The key a row imported by a profile has here (Asms2Key, e.g. "[12]") for its key in the other system.</summary>
    [Table("SyncAlias")]
    public class SyncAlias : BusinessEntity
    {
        public int SyncProfileId { get; set; }
        public string OtherKey { get; set; }
        public string Asms2Key { get; set; }
    }
}
