using Sydevan.Data.Business;

namespace Sydevan.Asms2.DataModelling
{
    /// <summary>A stored product group.</summary>
    public class ProductGroupTable : BusinessEntity
    {
    }
}
