namespace ASMS2.BO
{
    /// <summary>A language the application can show: its code ("EN"), its name and its Windows LCID.</summary>
    public class AppLanguage
    {
        public string ShortName { get; set; }
        public string LongName { get; set; }
        public int LCID { get; set; }
    }
}
