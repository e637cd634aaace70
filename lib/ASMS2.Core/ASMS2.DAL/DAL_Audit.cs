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
            BusinessEntity businessEntity = entity as BusinessEntity;
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                AuditItem item = context.Create<AuditItem>();
                item.EventTime = DateTime.Now;
                item.Author = user;
                item.EntryType = entryType;
                item.EventSource = eventSource;
                item.TableName = entity.GetType().GetCustomAttribute<TableAttribute>()?.Name ?? entity.GetType().Name;
                item.PrimaryKey = businessEntity?.Id.ToString();
                item.Payload = ToPayload(entity);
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
