/*
 * Starts the program's HTTP services once on a free loopback port and sends real requests to them.
 * The tests cover a barcode scan handed to the ProcessBarcode delegate and answered with its
 * message, the warehouse page and the JSON of the cached locations, profile routes the licence
 * refuses, and the not-found and error answers. The server and its address are static and shared
 * by every test of the class, so each test sets only the delegate or cache entries its request
 * needs.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using ASMS2.BL;
using Sydevan.Asms2;
using Sydevan.Asms2.Rest;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    public class RestTests
    {
        /// <summary>
        /// Static, so the services start once, when the class is first used, and every test
        /// instance reads the same base address.
        /// </summary>
        private static readonly string Address = StartServices();
        /// <summary>
        /// With UseProxy off, requests to localhost go straight to the local port and not through a
        /// system proxy.
        /// </summary>
        private readonly HttpClient mClient = new HttpClient(new HttpClientHandler { UseProxy = false });

        private static string StartServices()
        {
            // Port 0 makes the OS choose a free port. The listener is stopped at once; it is only
            // used to learn that number for Start.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Configuration.Start(port);
            Configuration.Start(port);
            return $"http://localhost:{port}";
        }

        [Fact]
        public async Task ForwardedScanIsProcessedAndAnsweredWithItsMessage()
        {
            string received = null;
            Configuration.ProcessBarcode = scan =>
            {
                received = scan;
                return new BarcodeScanResult { Message = "Article " + scan };
            };

            // The scan holds '#', a space, a non-ASCII letter and '+', and each of these needs
            // escaping in a query string. The asserts show that ProcessBarcode receives the same
            // text decoded.
            string answer = await mClient.GetStringAsync($"{Address}/barcode?scan={Uri.EscapeDataString("#E#7 é+1")}");

            Assert.Equal("#E#7 é+1", received);
            Assert.Equal("Article #E#7 é+1", answer);
        }

        [Fact]
        public async Task WarehouseDiagramPageIsServedAndListsTheLocationsOfTheJsonRoute()
        {
            // Puts two locations into the cache that the /locations route serializes; the second
            // has ParentId 3, which is the Id of the first.
            CacheFactory.Put(new[] { new Location { Id = 3, Name = "Rack A", TypeId = 5 }, new Location { Id = 4, Name = "Shelf 1", TypeId = 6, ParentId = 3 } });

            string page = await mClient.GetStringAsync($"{Address}/html/Locations.html");
            string locations = await mClient.GetStringAsync($"{Address}/locations");

            Assert.Contains("fetch('/locations')", page);
            Assert.Contains("chrome.webview.hostObjects.asms2.SelectLocation(location.Id)", page);
            // The expected JSON keeps the property order Id, Name, TypeId, ParentId and writes an
            // unset ParentId as null.
            Assert.Equal("[{\"Id\":3,\"Name\":\"Rack A\",\"TypeId\":5,\"ParentId\":null},{\"Id\":4,\"Name\":\"Shelf 1\",\"TypeId\":6,\"ParentId\":3}]", locations);
        }

        [Theory]
        [InlineData("export")]
        [InlineData("delete")]
        public async Task AProfileRouteIsRefusedWithoutALicenceForProfiles(string route)
        {
            // No licence is set up here, so both routes answer 403 for the same name, with the
            // text below.
            HttpResponseMessage answer = await mClient.GetAsync($"{Address}/{route}/Stock");

            Assert.Equal(HttpStatusCode.Forbidden, answer.StatusCode);
            Assert.Equal("The licence grants no import or export profiles", await answer.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task UnknownRouteOrFileIsNotFoundAndAnUnprocessedScanIsAnError()
        {
            // With a delegate that returns null, the barcode route answers 500 with the text
            // asserted below.
            Configuration.ProcessBarcode = scan => null;

            Assert.Equal(HttpStatusCode.NotFound, (await mClient.GetAsync($"{Address}/nothing")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await mClient.GetAsync($"{Address}/html/Nothing.html")).StatusCode);
            // %2F is an encoded slash, so this asks for a file one folder above html; it is
            // answered as not found, like a missing file.
            Assert.Equal(HttpStatusCode.NotFound, (await mClient.GetAsync($"{Address}/html/..%2FASMS2.Core.dll")).StatusCode);
            HttpResponseMessage unprocessed = await mClient.GetAsync($"{Address}/barcode?scan=1");
            Assert.Equal(HttpStatusCode.InternalServerError, unprocessed.StatusCode);
            Assert.Equal("The scan was not processed", await unprocessed.Content.ReadAsStringAsync());
        }
    }
}
