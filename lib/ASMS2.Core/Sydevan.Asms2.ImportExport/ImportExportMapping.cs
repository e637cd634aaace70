using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.ImportExport
{
    /// <summary>
    /// Maps one property of a profile's entity type to the file column (or parameter) named by Expression.
    /// </summary>
    [Table("ImportExportMapping")]
    public class ImportExportMapping : BusinessEntity
    {
        public int ProfileId { get; set; }
        public string Property { get; set; }
        public string Expression { get; set; }
    }
}
