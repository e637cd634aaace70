using System;
using System.ComponentModel.DataAnnotations.Schema;
using ASMS2.BO.EF;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Audit
{
    /// <summary>
    /// One audited event: who did what, from where, to which row; Payload holds the row's data as JSON.
    /// </summary>
    [Table(DbTable)]
    public class AuditItem : BusinessEntity
    {
        internal const string DbTable = "AuditItem";

        public DateTime EventTime { get; set; }
        public string Author { get; set; }
        public string TableName { get; set; }
        public AuditEntryType EntryType { get; set; }
        public AuditEventSource EventSource { get; set; }
        public string PrimaryKey { get; set; }
        public string Payload { get; set; }
    }
}
