namespace ASMS2.BO
{
    /// <summary>A business object over one data row.</summary>
    public abstract class ASMS2BusinessObject
    {
        protected ASMS2BusinessObject(BindingRow row)
        {
            BindingRow = row;
        }

        public BindingRow BindingRow { get; }
    }
}
