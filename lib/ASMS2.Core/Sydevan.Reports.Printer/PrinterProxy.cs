using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using ASMS2.Common;
using Newtonsoft.Json;
using Sydevan.Reports.DataSource;
using Sydevan.Reports.Utils;

namespace Sydevan.Reports.Printer
{
    /// <summary>
    /// The client of the printer service at address:port, over HTTP with JSON bodies:
    /// POST /print takes a PrintRequestData and answers a PrintResponse holding the request id;
    /// GET /response/{id} answers the request's PrintResponse.
    /// </summary>
    public class PrinterProxy
    {
        private const int ConnectTimeoutMs = 2000;
        private static readonly HttpClient mHttp = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly string mAddress;
        private readonly int mPort;

        public PrinterProxy(string address, int port)
        {
            mAddress = address;
            mPort = port;
        }

        /// <summary>True when the service accepts a connection within a short time.</summary>
        public bool IsPrinterOnline()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(mAddress, mPort).Wait(ConnectTimeoutMs) && client.Connected;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>Sends an ASMS2 report to print; the service's id of the request.</summary>
        public Guid PrintASMS2(ReportDataSource dataSource)
        {
            var request = new PrintRequestData
            {
                Client = ClientApp.ASMS2,
                DataSource = UtilHelper.Encrypt(ReportDataSource.ToJSON(dataSource))
            };
            var message = new HttpRequestMessage(HttpMethod.Post, Url("print"))
            {
                Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json")
            };
            return Send(message).RequestId;
        }

        /// <summary>The state of a request; null when the service cannot tell it.</summary>
        public PrintResponse GetResponse(Guid requestId)
        {
            try
            {
                return Send(new HttpRequestMessage(HttpMethod.Get, Url("response/" + requestId)));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        private string Url(string path)
        {
            return new UriBuilder(Uri.UriSchemeHttp, mAddress, mPort, path).Uri.ToString();
        }

        private static PrintResponse Send(HttpRequestMessage message)
        {
            using (message)
            using (HttpResponseMessage response = mHttp.Send(message))
            {
                response.EnsureSuccessStatusCode();
                using (var reader = new StreamReader(response.Content.ReadAsStream()))
                {
                    return JsonConvert.DeserializeObject<PrintResponse>(reader.ReadToEnd());
                }
            }
        }
    }
}
