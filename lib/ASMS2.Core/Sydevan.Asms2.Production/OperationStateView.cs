using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Production
{
    /// <summary>A state that a production operation can be in; the production side keeps these rows, this program only reads them.</summary>
    [Table("OperationStateView")]
    public class OperationStateView : BusinessEntity
    {
        public string Name { get; set; }
    }
}
