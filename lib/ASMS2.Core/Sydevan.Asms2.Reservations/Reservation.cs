using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Reservations
{
    /// <summary>
    /// A quantity of a product reserved for a project; a negative quantity takes back reserved quantity.
    /// </summary>
    [Table("Reservation")]
    public class Reservation : Asms2PersistentEntity
    {
        public int ProjectId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// A new reservation as it is entered: its project or product stays as given when it is made for one. Saved, it adds the
    /// reservation once it has a project, a product and a quantity.
    /// </summary>
    public class CreateReservation : IDataErrorInfo
    {
        static CreateReservation()
        {
            Context.AddReadOnlyRule<CreateReservation>(x => x.ProjectId, x => x.IsProjectReadOnly);
            Context.AddReadOnlyRule<CreateReservation>(x => x.ProductId, x => x.IsProductReadOnly);
        }

        public int ProjectId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }

        [Browsable(false)]
        public bool IsProjectReadOnly { get; set; }

        [Browsable(false)]
        public bool IsProductReadOnly { get; set; }

        public string Error => string.Join(" ", new[] { this[nameof(ProjectId)], this[nameof(ProductId)], this[nameof(Quantity)] }).Trim();

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(ProjectId):
                        return ProjectId > 0 ? null : "Choose a project.";
                    case nameof(ProductId):
                        return ProductId > 0 ? null : "Choose a product.";
                    case nameof(Quantity):
                        return Quantity != 0 ? null : "Enter a quantity.";
                    default:
                        return null;
                }
            }
        }

        public int Save()
        {
            if (Error.Length > 0)
            {
                throw new BusinessException(Error);
            }
            return new Reservation { ProjectId = ProjectId, ProductId = ProductId, Quantity = Quantity }.Save();
        }
    }
}
