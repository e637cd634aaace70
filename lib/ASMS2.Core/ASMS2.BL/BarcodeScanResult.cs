namespace ASMS2.BL
{
    /// <summary>
    /// The answer to a scan: the message for the user, the short reply for a two-way scanner and,
    /// for an article scan, what the client is to open (a new article or an existing one, with the
    /// import profile) and the workstation to forward it to when that is not this one.
    /// </summary>
    public class BarcodeScanResult
    {
        public bool Error { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// The text sent back to a two-way scanner; Answer sets it to the same text as Message.
        /// </summary>
        public string ScannerMessage { get; set; }
        /// <summary>
        /// The scanner id followed by ";", or empty when the scan named no scanner.
        /// </summary>
        public string ScannerPrefix { get; set; }
        public int? ArticleId { get; set; }
        public int ProfileId { get; set; }
        public bool NewArticleAction { get; set; }
        public bool EditArticleAction { get; set; }
        /// <summary>
        /// Null when the scan is handled at this workstation.
        /// </summary>
        public string MachineName { get; set; }
    }
}
