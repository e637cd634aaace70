namespace Sydevan.Reports.DataAccess
{
    /// <summary>The ASMS2 database of the reports: where their layouts are stored.</summary>
    public static class ASMS2
    {
        public static string ConnectionString { get; set; }
    }
}
