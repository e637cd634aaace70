namespace ASMS2.BO
{
    /// <summary>An item of a list of choices: its Id and its Name.</summary>
    public class Code
    {
        public Code(BindingRow row)
        {
            Id = row.GetIntOrZero("Id");
            Name = row["Name"]?.ToString();
        }

        public int Id { get; set; }
        public string Name { get; set; }
    }
}
