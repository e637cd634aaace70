namespace Sydevan.Data.QueryModel
{
    /// <summary>A data source of a query: its id and name.</summary>
    public class SourceModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
