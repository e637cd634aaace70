using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Cache;

namespace Sydevan.Asms2
{
    /// <summary>
    /// A row of the location table: a place of the warehouse, of a location type (TypeId), inside its parent location.
    /// </summary>
    [Table("Location")]
    public class Location : Asms2PropertySet
    {
        public int? TypeId { get; set; }

        public int? ParentId { get; set; }

        /// <summary>The columns of the location root set: what a location may be and hold.</summary>
        public LocationProperties P14 { get; set; } = new LocationProperties();

        /// <summary>The location's type.</summary>
        [NotMapped]
        public PropertySetTable RefType => TypeId == null ? null : CacheFactory.Get<PropertySetTable>(TypeId.Value);
    }

    /// <summary>What a location may be and hold, as the location root set's columns.</summary>
    [ComplexType]
    public class LocationProperties
    {
        public bool? P8_IsContainer { get; set; }

        public bool? P9_CanContainProducts { get; set; }

        public bool? P10_CanContainContainers { get; set; }
    }

    /// <summary>A location as a grid row.</summary>
    public class LocationView
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int? TypeId { get; set; }

        public int? ParentId { get; set; }
    }
}
