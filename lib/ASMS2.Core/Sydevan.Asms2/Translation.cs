using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2
{
    /// <summary>
    /// The label and description of a property set, a property or a general label (Type) in a language:
    /// FKId is the set's or property's Id, or the TranslationLabel of a general label.
    /// </summary>
    [Table("Translation")]
    public class Translation : BusinessEntity
    {
        public string LanguageCd { get; set; }
        public string Type { get; set; }
        public int FKId { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
    }
}
