namespace ASMS2.BO
{
    /// <summary>A quantity of a product at a location.</summary>
    public class ItemLocation : ASMS2BusinessObject
    {
        public ItemLocation(BindingRow row) : base(row)
        {
        }
    }
}
