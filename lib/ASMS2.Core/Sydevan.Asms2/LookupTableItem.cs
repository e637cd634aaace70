using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;

namespace Sydevan.Asms2
{
    /// <summary>A value of a lookup table: its code and the label shown for it.</summary>
    [Table("LookupTableItem")]
    public class LookupTableItem : BusinessEntity
    {
        public int LookupTableId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Label { get; set; }
        public bool IsDisabled { get; set; }

        /// <summary>Adds an item of that name (trimmed) to a lookup table that allows new values; gives its id.</summary>
        public static int Create(int lookupTableId, string name)
        {
            LookupTable table = CacheFactory.Get<LookupTable>(lookupTableId);
            if (table == null || table.IsDisabled || !table.AllowNewValues)
            {
                throw new BusinessException($"The lookup table {table?.Name ?? lookupTableId.ToString()} takes no new values");
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new BusinessException("A new value needs a name");
            }
            LookupTableItem item = Asms2DbContext.GetThreadContext().Create<LookupTableItem>();
            item.LookupTableId = lookupTableId;
            item.Name = name.Trim();
            item.Label = item.Name;
            item.Save();
            return item.Id;
        }
    }
}
