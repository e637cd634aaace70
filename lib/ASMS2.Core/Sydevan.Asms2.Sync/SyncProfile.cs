using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Sync
{
    /// <summary>A synchronisation profile: the entity type whose rows it imports from another system.</summary>
    [Table("SyncProfile")]
    public class SyncProfile : BusinessEntity
    {
        public string EntityType { get; set; }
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
