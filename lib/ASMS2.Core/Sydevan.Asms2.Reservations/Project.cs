using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Reservations
{
    /// <summary>
    /// A project (a row of the reservations' property set) for which products are reserved.
    /// </summary>
    [Table("Project")]
    public class Project : Asms2PersistentEntity
    {
        public string Name { get; set; }
    }

    /// <summary>A project as the grids show it.</summary>
    public class ProjectView : BusinessEntity
    {
        public string Name { get; set; }
    }
}
