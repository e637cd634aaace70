using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ASMS2.BL;
using ASMS2.BO.EF;
using ASMS2.Common;
using ASMS2.DAL;
using ASMS2.Licensing;
using Newtonsoft.Json;
using Sydevan.Asms2.Delete;
using Sydevan.Asms2.Export;
using Sydevan.Asms2.ImportExport;
using Sydevan.Data.Cache;

namespace Sydevan.Asms2.Rest
{
    /// <summary>
    /// The workstation's REST services: /barcode?scan= takes a scan forwarded by another workstation,
    /// /export/{name} and /delete/{name} run a profile with CreateServiceEndpoint, /locations lists the locations as JSON
    /// (for the warehouse diagram's page), /html/ serves the files of the html folder beside the program. Each request runs on its own thread, with its own data context.
    /// Profiles run only under a licence that grants import or export profiles, as on the screens that run them.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// There is one listener per process. Start does nothing while it exists.
        /// </summary>
        private static HttpListener mListener;

        /// <summary>Processes a scan as the main window does.</summary>
        public static Func<string, BarcodeScanResult> ProcessBarcode { get; set; }

        public static void Start()
        {
            Start(ConfigManager.RestServicesPort);
        }

        internal static void Start(int port)
        {
            if (mListener != null)
            {
                return;
            }
            try
            {
                mListener = new HttpListener();
                // "+" accepts every host name. Without the right to register the prefix, Start
                // throws, and the catch below handles it.
                mListener.Prefixes.Add($"http://+:{port}/");
                mListener.Start();
                new Thread(Listen) { IsBackground = true }.Start();
            }
            catch (Exception ex)
            {
                // Closing and clearing the listener frees the prefix and lets a later Start try
                // again.
                mListener.Close();
                mListener = null;
                Logger.Error(ex);
            }
        }

        private static void Listen()
        {
            // Once the listener is stopped, GetContext throws and is logged, and the loop then
            // ends.
            while (mListener.IsListening)
            {
                try
                {
                    HttpListenerContext context = mListener.GetContext();
                    // Each request gets its own thread, so a slow export holds up no other
                    // request, and each thread gets its own data context.
                    new Thread(() => Answer(context)) { IsBackground = true }.Start();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            try
            {
                (int Status, string Type, byte[] Body) reply;
                // The inner catch turns a failure of the service into a 500 carrying its message.
                // The outer catch covers failures while writing the reply.
                try
                {
                    reply = Run(context.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    reply = Text(500, ex.Message);
                }
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.Type;
                context.Response.Close(reply.Body, false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private static (int, string, byte[]) Run(HttpListenerRequest request)
        {
            // The count of 3 keeps further slashes in the name: "/html/css/a.css" gives
            // "css/a.css". AbsolutePath starts with "/", so path[1] always exists, and it is ""
            // for "/".
            string[] path = request.Url.AbsolutePath.Split('/', 3);
            // AbsolutePath keeps percent escapes, so "My%20Profile" becomes "My Profile".
            string name = path.Length > 2 ? Uri.UnescapeDataString(path[2]) : "";
            switch (path[1])
            {
                case "barcode":
                    BarcodeScanResult result = ProcessBarcode(request.QueryString["scan"]);
                    return result == null ? Text(500, "The scan was not processed") : Text(200, result.Message);
                // These guarded labels must come before the plain export and delete cases, or the
                // licence check is skipped.
                case "export" when !HasProfileModule():
                case "delete" when !HasProfileModule():
                    return Text(403, "The licence grants no import or export profiles");
                case "export":
                    return Export(name);
                case "delete":
                    return Delete(name);
                case "locations":
                    List<LocationView> locations = CacheFactory.Get<Location>()
                        .Select(x => new LocationView { Id = x.Id, Name = x.Name, TypeId = x.TypeId, ParentId = x.ParentId }).ToList();
                    return (200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(locations)));
                case "html":
                    string root = Path.Combine(AppContext.BaseDirectory, "html") + Path.DirectorySeparatorChar;
                    string file = Path.GetFullPath(Path.Combine(root, name));
                    // GetFullPath resolves "..", so a path that leaves the html folder fails the
                    // prefix test. The trailing separator on root stops a sibling folder such as
                    // "html2" from matching.
                    if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file))
                    {
                        return Text(404, $"No file {name}");
                    }
                    // Files other than .html are sent with no content type.
                    return (200, Path.GetExtension(file) == ".html" ? "text/html; charset=utf-8" : null, File.ReadAllBytes(file));
                default:
                    return Text(404, $"No service {request.Url.AbsolutePath}");
            }
        }

        private static (int, string, byte[]) Export(string name)
        {
            ImportExportProfile profile = FindProfile(name, "E");
            if (profile == null)
            {
                return Text(404, $"No export profile {name} with a service endpoint");
            }
            var execution = new ExportExecution { Profile = profile };
            ExportResult result = execution.GetResult();
            // GetTempFileName creates the file. The finally deletes it even when Save or the audit
            // throws.
            result.FileName = Path.GetTempFileName();
            try
            {
                result.Save();
                // The audit entry is written only after the file has been saved.
                DAL_Audit.InsertAuditEntry(Environment.UserName, AuditEntryType.ExportToFile, AuditEventSource.UserAction, execution);
                string type = profile.Format switch
                {
                    FileFormat.Csv => "text/csv; charset=utf-8",
                    FileFormat.Json => "application/json; charset=utf-8",
                    FileFormat.Xml => "application/xml",
                    _ => "text/plain; charset=utf-8"
                };
                return (200, type, File.ReadAllBytes(result.FileName));
            }
            finally
            {
                File.Delete(result.FileName);
            }
        }

        private static (int, string, byte[]) Delete(string name)
        {
            ImportExportProfile profile = FindProfile(name, "D");
            if (profile == null)
            {
                return Text(404, $"No delete profile {name} with a service endpoint");
            }
            var execution = new DeleteExecution { Profile = profile };
            // The reply body is the number of rows in the execution's result.
            int count = execution.GetResult().Rows.Count;
            DAL_Audit.InsertAuditEntry(Environment.UserName, AuditEntryType.DeleteRows, AuditEventSource.UserAction, execution);
            return Text(200, count.ToString());
        }

        private static bool HasProfileModule()
        {
            // A licence that grants either kind of profile allows both services.
            return ALX_Validator.NofModule("EXT_NOOFEXPORTPROF") > 0 || ALX_Validator.NofModule("EXT_NOOFIMPORTPROF") > 0;
        }

        private static ImportExportProfile FindProfile(string name, string type)
        {
            // SingleOrDefault throws when two enabled endpoint profiles share a name and type, and
            // the request then answers 500.
            return Asms2DbContext.GetThreadContext().Set<ImportExportProfile>().Include(x => x.Mappings)
                .SingleOrDefault(x => x.Name == name && x.Type == type && x.CreateServiceEndpoint && !x.IsDisabled);
        }

        private static (int, string, byte[]) Text(int status, string text)
        {
            // A null message gives an empty body.
            return (status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text ?? ""));
        }
    }
}
