namespace Sydevan.Reports.DataSource
{
    /// <summary>The licence facts a report carries: the reference of the licence document.</summary>
    public class LicenseInfo
    {
        public string SydevanLicenseDocumentRef { get; set; }
    }
}
