using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Production
{
    /// <summary>A component placed on a layout.</summary>
    [Table("ComponentItem")]
    public class ComponentItem : BusinessEntity
    {
        public int IdLayout { get; set; }
    }

    /// <summary>A layout's component as the grids show it.</summary>
    public class ComponentItemView : BusinessEntity
    {
        public int IdLayout { get; set; }
    }
}
