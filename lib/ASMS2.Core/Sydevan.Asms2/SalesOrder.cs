using System.ComponentModel.DataAnnotations.Schema;
using Sydevan.Asms2.Localization;

namespace Sydevan.Asms2
{
    /// <summary>
    /// A sales order (a row of the sales orders' property set); its components name it as their project.
    /// </summary>
    [Table("SalesOrder")]
    public class SalesOrder : Asms2PropertySet
    {
        public static class Metadata
        {
            public static string SalesOrder => Languages.GetLocalizedString("salesOrders", "Sales orders");
        }
    }
}
