using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Production
{
    /// <summary>A cutting layout of a production order; SeqNo is its place in the cutting order.</summary>
    [Table("Layout")]
    public class Layout : BusinessEntity
    {
        public int? IdPO { get; set; }
        public int SeqNo { get; set; }
    }

    /// <summary>A layout as the grids show it.</summary>
    public class LayoutView : BusinessEntity
    {
        public int? IdPO { get; set; }
        public int SeqNo { get; set; }
    }
}
