using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Sydevan.Data.Cache;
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

        /// <summary>Stores the labels (language to label) of the set or property of that id and kind ("PropertySet", "Property").</summary>
        public static void SaveLabels(int fkId, string type, IEnumerable<KeyValuePair<string, string>> labels)
        {
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                foreach (KeyValuePair<string, string> label in labels)
                {
                    Translation row = context.Set<Translation>().FirstOrDefault(x => x.FKId == fkId && x.Type == type && x.LanguageCd == label.Key);
                    if (row == null)
                    {
                        row = context.Set<Translation>().Add(new Translation { FKId = fkId, Type = type, LanguageCd = label.Key });
                    }
                    row.Label = label.Value;
                }
                context.SaveChanges();
            }
            CacheFactory.Invalidate<Translation>();
        }
    }
}
