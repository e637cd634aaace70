/*
 * Prints report requests in the background through spool files. Enqueue writes the request to a
 * file named by a new id and posts that id to a queue. Process reads the file back, decrypts it
 * and prints it, then writes the response file and deletes the request. Callers poll
 * ReadPrintResponseFile or listen to PrintingDone with the same id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks.Dataflow;
using ASMS2.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sydevan.Asms2;
using Sydevan.Reports.DataSource;
using Sydevan.Reports.Utils;

namespace Sydevan.Reports.Printer
{
    /// <summary>
    /// The in-process printer: a request is written to the spool folder and printed in the background,
    /// one page per data row, each page the labels of the report's stored layout (a label's text, then the
    /// value of its field); the response is written beside it and PrintingDone is raised with the request id.
    /// </summary>
    public static class PrinterUtils
    {
        /// <summary>
        /// An ActionBlock with default options runs Process for one id at a time, in the order the
        /// ids were posted.
        /// </summary>
        private static readonly ActionBlock<Guid> mQueue = new ActionBlock<Guid>(Process);

        public static event EventHandler<Guid> PrintingDone;

        public static string SpoolFolder { get; } = Path.Combine(Path.GetTempPath(), "Sydevan.Reports", "Printer");

        /// <summary>Queues a request; the answer holds its id and the result NOT_IMPLEMENTED until it is printed.</summary>
        public static PrintResponse Enqueue(PrintRequestData request)
        {
            Guid requestId = Guid.NewGuid();
            Directory.CreateDirectory(SpoolFolder);
            // The request file is written before the id is posted, so Process can read it.
            File.WriteAllText(RequestFile(requestId), JsonConvert.SerializeObject(request));
            mQueue.Post(requestId);
            return new PrintResponse
            {
                RequestId = requestId,
                ResponseGeneratedAt = DateTime.Now,
                Message = "Queued",
                Result = PrintResult.NOT_IMPLEMENTED
            };
        }

        /// <summary>The response of a done request; null while there is none.</summary>
        public static PrintResponse ReadPrintResponseFile(Guid requestId)
        {
            string file = ResponseFile(requestId);
            // A missing file gives null, whether the request is still pending or its id is
            // unknown.
            return File.Exists(file) ? JsonConvert.DeserializeObject<PrintResponse>(File.ReadAllText(file)) : null;
        }

        private static void Process(Guid requestId)
        {
            var response = new PrintResponse { RequestId = requestId };
            try
            {
                // A failure in reading, decrypting, building the table or printing is logged and
                // becomes an ERROR response carrying the exception's message.
                var request = JsonConvert.DeserializeObject<PrintRequestData>(File.ReadAllText(RequestFile(requestId)));
                ReportDataSource dataSource = ReportDataSource.FromJSON(UtilHelper.Decrypt(request.DataSource));
                DataTable table = dataSource.GenerateDataTable();
                // Rows whose values did not convert are reported back by index instead of failing
                // the whole request.
                response.RowsSkipped = dataSource.RowsSkipped;
                response.FilesCount = Print(dataSource.Parameters, table);
                response.Result = PrintResult.SUCCESS;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.Result = PrintResult.ERROR;
                response.Message = ex.Message;
            }
            try
            {
                response.ResponseGeneratedAt = DateTime.Now;
                // Writing to .tmp and then moving means a poller finds either no file or a
                // complete one. A failure here is only logged: PrintingDone is not raised and the
                // request file stays.
                File.WriteAllText(ResponseFile(requestId) + ".tmp", JsonConvert.SerializeObject(response));
                File.Move(ResponseFile(requestId) + ".tmp", ResponseFile(requestId));
                File.Delete(RequestFile(requestId));
                PrintingDone?.Invoke(null, requestId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private static int Print(ReportParameters parameters, DataTable table)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException("Printing needs Windows");
            }
            // An empty table counts 0 and never touches a printer.
            return table.Rows.Count == 0 ? 0 : PrintPages(parameters, table);
        }

        [SupportedOSPlatform("windows")]
        private static int PrintPages(ReportParameters parameters, DataTable table)
        {
            using (var document = new PrintDocument())
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
                document.DocumentName = parameters.DisplayName;
                document.PrinterSettings.PrinterName = parameters.PrinterName;
                // IsValid is false for a name with no installed printer, and that is reported
                // before any page is drawn.
                if (!document.PrinterSettings.IsValid)
                {
                    throw new InvalidOperationException("Printer not found: " + parameters.PrinterName);
                }
                List<(string Text, string Field)> labels = ReadLayout(parameters.UniqueLayoutId, table);
                int index = 0;
                // Each PrintPage call draws the next row, one page per row: with three rows,
                // HasMorePages goes true, true, false.
                document.PrintPage += (sender, e) =>
                {
                    DataRow row = table.Rows[index++];
                    // A label shows its text, then its field's value in the current culture; a
                    // label with no field, or with a field missing from the table, shows its text
                    // alone.
                    string text = string.Join(Environment.NewLine, labels.Select(x => x.Text
                        + (!string.IsNullOrEmpty(x.Field) && table.Columns.Contains(x.Field)
                            ? Convert.ToString(row[x.Field], CultureInfo.CurrentCulture)
                            : "")));
                    e.Graphics.DrawString(text, font, Brushes.Black, e.MarginBounds);
                    e.HasMorePages = index < table.Rows.Count;
                };
                document.Print();
                return table.Rows.Count;
            }
        }

        /// <summary>The labels of the report's stored layout, band after band; without one, each field as "name: value".</summary>
        private static List<(string Text, string Field)> ReadLayout(string uniqueLayoutId, DataTable table)
        {
            string layout;
            using (var context = new Asms2DbContext(DataAccess.ASMS2.ConnectionString))
            {
                layout = context.ReportLayouts.Where(x => x.UniqueLayoutId == uniqueLayoutId).Select(x => x.Layout).FirstOrDefault();
            }
            // A stored layout is a JSON array of bands with Controls arrays, and "[*].Controls[*]"
            // yields every control in band order. Without a layout, a column Name gives the label
            // "Name: " bound to Name.
            return string.IsNullOrEmpty(layout)
                ? table.Columns.Cast<DataColumn>().Select(x => (x.ColumnName + ": ", x.ColumnName)).ToList()
                : JArray.Parse(layout).SelectTokens("[*].Controls[*]").Select(x => ((string)x["Text"], (string)x["Field"])).ToList();
        }

        private static string RequestFile(Guid requestId)
        {
            return Path.Combine(SpoolFolder, requestId + ".request.json");
        }

        private static string ResponseFile(Guid requestId)
        {
            return Path.Combine(SpoolFolder, requestId + ".response.json");
        }
    }
}
