using Sydevan.Data.Business;

namespace ASMS2.BO.EF
{
    /// <summary>The values of a lookup table as its screen edits them.</summary>
    public class LookupTable : BusinessEntity
    {
        public string Name { get; set; }
        public bool HasCode { get; set; }
        public bool AllowTranslations { get; set; }
        public bool AllowNewValues { get; set; }
        public bool IsDisabled { get; set; }
    }
}
