using System;
using System.Collections.Generic;
using Sydevan.Reports.DataSource;

namespace Sydevan.Reports.Printer
{
    /// <summary>The state of a print request; NOT_IMPLEMENTED while it is not done yet.</summary>
    public enum PrintResult
    {
        NOT_IMPLEMENTED,
        SUCCESS,
        ERROR
    }

    /// <summary>A print request: the report's data source as encrypted JSON.</summary>
    public class PrintRequestData
    {
        public ClientApp Client { get; set; }
        public string DataSource { get; set; }
    }

    public class PrintResponse
    {
        public Guid RequestId { get; set; }
        public DateTime? ResponseGeneratedAt { get; set; }
        public int FilesCount { get; set; }
        public string Message { get; set; }
        public PrintResult Result { get; set; }
        public List<int> RowsSkipped { get; set; } = new List<int>();
    }
}
