using System.ComponentModel.DataAnnotations.Schema;

namespace Sydevan.Asms2
{
    /// <summary>
    /// A place in the warehouse; TypeId is its location type (a property set), ParentId the location it lies in.
    /// </summary>
    [Table("Location")]
    public class Location : Asms2PersistentEntity
    {
        public string Name { get; set; }
        public int? TypeId { get; set; }
        public int? ParentId { get; set; }
    }

    /// <summary>A location as the grids list it.</summary>
    public class LocationView
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? TypeId { get; set; }
        public int? ParentId { get; set; }
    }
}
