using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using ASMS2.BO.EF;
using Newtonsoft.Json;
using Sydevan.Asms2;
using Sydevan.Asms2.Audit;
using Sydevan.Data.Business;

namespace ASMS2.DAL
{
    /// <summary>
    /// Writes the audit trail.
    /// </summary>
    public static class DAL_Audit
    {
        private static readonly JsonSerializerSettings mPayloadSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Error = (sender, args) => args.ErrorContext.Handled = true
        };

        /// <summary>Records that the user did the entry's action on the object, with the object's data as payload.</summary>
        public static void InsertAuditEntry(string user, AuditEntryType entryType, AuditEventSource eventSource, object entity)
        {
            Insert(user, entryType, eventSource, (entity as BusinessEntity)?.Id.ToString(), entity);
        }

        /// <summary>Records that the user did the entry's action on the row of that id, with the object's data (if any) as payload.</summary>
        public static void InsertAuditEntry(string user, AuditEntryType entryType, AuditEventSource eventSource, int id, object entity)
        {
            Insert(user, entryType, eventSource, id.ToString(), entity);
        }

        private static void Insert(string user, AuditEntryType entryType, AuditEventSource eventSource, string primaryKey, object entity)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                AuditItem item = context.Create<AuditItem>();
                item.EventTime = DateTime.Now;
                item.Author = user;
                item.EntryType = entryType;
                item.EventSource = eventSource;
                item.TableName = entity == null ? null : entity.GetType().GetCustomAttribute<TableAttribute>()?.Name ?? entity.GetType().Name;
                item.PrimaryKey = primaryKey;
                item.Payload = entity == null ? null : ToPayload(entity);
                context.SaveChanges();
            }
        }

        /// <summary>The object's data as JSON: an entity's values, else the object's public properties.</summary>
        internal static string ToPayload(object entity)
        {
            return JsonConvert.SerializeObject(entity is BusinessEntity businessEntity ? businessEntity.ToDictionary() : entity, mPayloadSettings);
        }
    }
}
