using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Production
{
    /// <summary>A type with a name whose row shares its id with its property set.</summary>
    public interface INamedType
    {
        int Id { get; set; }

        string Name { get; set; }
    }

    /// <summary>A kind of component (its property set has the same id).</summary>
    [Table("ComponentType")]
    public class ComponentType : BusinessEntity, INamedType
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public override int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>A kind of production operation (its property set has the same id).</summary>
    [Table("OperationType")]
    public class OperationType : BusinessEntity, INamedType
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public override int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>A kind of machine (its property set has the same id).</summary>
    [Table("MachineType")]
    public class MachineType : BusinessEntity, INamedType
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public override int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>An operation that components of the type undergo.</summary>
    [Table("OperationTypeXComponentType")]
    public class OperationTypeXComponentType : BusinessEntity
    {
        public int IdComponentType { get; set; }

        public int IdOperationType { get; set; }
    }

    /// <summary>An operation that machines of the type perform.</summary>
    [Table("OperationTypeXMachineType")]
    public class OperationTypeXMachineType : BusinessEntity
    {
        public int MachineTypeId { get; set; }

        public int OperationTypeId { get; set; }
    }
}
