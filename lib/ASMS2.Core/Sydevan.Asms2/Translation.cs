using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2
{
    /// <summary>
    /// The label and description, in one language, of a row of the type named by Type (PropertySet, Property, Label)
    /// whose id is FKId.
    /// </summary>
    [Table("Translation")]
    public class Translation : BusinessEntity
    {
        public string LanguageCd { get; set; }
        public int FKId { get; set; }
        public string Type { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
    }
}
