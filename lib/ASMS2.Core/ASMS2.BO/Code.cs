namespace ASMS2.BO
{
    /// <summary>A value of a list: its id and name.</summary>
    public class Code
    {
        /// <summary>The code of a row's Id and Name.</summary>
        public Code(BindingRow row)
        {
            Id = row.GetIntOrZero("Id");
            Name = row["Name"]?.ToString();
        }

        public int Id { get; }

        public string Name { get; }
    }
}
