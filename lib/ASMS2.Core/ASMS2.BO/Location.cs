namespace ASMS2.BO
{
    /// <summary>A location row of the View_Location view, read by its column names.</summary>
    public class Location
    {
        private readonly BindingRow mRow;

        public Location(BindingRow row)
        {
            mRow = row;
        }

        public int LocationId => mRow.GetIntOrZero("Id");

        public string LocationName => mRow.TryGetValue("Name", out object name) ? name?.ToString() : null;

        public int LocationTypeId => mRow.GetIntOrZero("TypeId");
    }
}
