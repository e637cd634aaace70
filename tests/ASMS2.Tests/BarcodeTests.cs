/*
 * Tests the barcode path. It checks which configured scanner is chosen for a scanner id,
 * workstation and user. It checks how bytes read from a serial port are split into separate scans,
 * and that bad port settings make Init fail. Finally, it checks that scans asking to create or
 * edit an article are refused while the import module is unlicensed. The first three tests build
 * their own objects; the last goes through static ClientServiceManager methods.
 */
using System.Collections.Generic;
using System.Text;
using ASMS2.BL;
using ASMS2.BL.BarcodeASMS;
using ASMS2.BL.BarcodeScanning;
using ASMS2.ClientSVC;
using Xunit;

namespace ASMS2.Tests
{
    public class BarcodeTests
    {
        [Fact]
        public void ScannerForThisClientIsChosenElseAnotherWorkstationsScanner()
        {
            Scanner other = new Scanner { Id = 1, ScannerId = "S1", MachineName = "PC2" };
            Scanner mine = new Scanner { Id = 2, ScannerId = "S1", MachineName = "PC1", AppUser = "bob" };
            Scanner[] scanners = { other, mine, new Scanner { Id = 3, ScannerId = "S2" } };

            // The first call picks the scanner on this machine: "pc1" matches "PC1" regardless of
            // case, and the last argument "Bob" matches AppUser "bob". With "alice" the second
            // call falls back to the other workstation's S1 scanner. The third call asks for an id
            // no scanner has and gets null.
            Assert.Same(mine, Scanners.Select(scanners, "S1", "pc1", @"DOMAIN\bob", "Bob"));
            Assert.Same(other, Scanners.Select(scanners, "S1", "PC1", @"DOMAIN\bob", "alice"));
            Assert.Null(Scanners.Select(scanners, "S9", "PC1", @"DOMAIN\bob", "bob"));
        }

        [Fact]
        public void ReceivedBytesAreSplitIntoScansAtCrLf()
        {
            BarcodeSerialReader reader = new BarcodeSerialReader();
            List<string> scans = new List<string>();
            reader.AttachDataCallback((r, data) =>
            {
                scans.Add(data);
                return null;
            });

            // These bytes end in the middle of a scan. Only "S1;4711" is reported, and "S1;08"
            // must stay buffered until the next bytes complete it.
            Feed(reader, "S1;4711\r\nS1;08");
            Assert.Equal(new[] { "S1;4711" }, scans);

            // The next feed completes the held scan as "S1;0815". A lone carriage return and a
            // lone line feed each end a scan, which gives "S2;9".
            Feed(reader, "15\rS2;9\n");
            Assert.Equal(new[] { "S1;4711", "S1;0815", "S2;9" }, scans);
        }

        [Fact]
        public void InitFailsWithAMessageOnBadComSettings()
        {
            BarcodeSerialReader reader = new BarcodeSerialReader();

            // The settings string has a field that cannot be parsed. Init is expected to return
            // false with a message and leave the reader unconnected, rather than throw.
            Assert.False(reader.Init(new Scanner { ScannerId = "S1", COMSettings = "COM3:9600,X,8,1" }));
            Assert.False(string.IsNullOrEmpty(reader.LastErrorMessage));
            Assert.False(reader.IsConnected);
        }

        [Fact]
        public void ArticleScansAreRefusedWithoutTheImportModule()
        {
            // The InsertBC scan carries the #N# marker and the InterpretScan scan carries #E#.
            // Both must come back as errors with the unlicensed-import message and with neither
            // article action set.
            BarcodeScanResult created = ClientServiceManager.InsertBC("bob", "PC1", "N1;#N#12", new Scanner { ScannerId = "N1" });
            BarcodeScanResult asked = ClientServiceManager.InterpretScan("E1", "#E#7", () => "IDX");

            foreach (BarcodeScanResult result in new[] { created, asked })
            {
                Assert.True(result.Error);
                Assert.False(result.NewArticleAction || result.EditArticleAction);
                Assert.Equal(Sydevan.Asms2.Localization.Languages.GetLocalizedString("errorImportNotLicensed"), result.Message);
            }
            // The result's prefix is the scanner id followed by the separator taken from the scan.
            Assert.Equal("N1;", created.ScannerPrefix);
            // A code starting with the prefix that the callback returns, here "IDX", is not an
            // article scan, so InterpretScan gives null.
            Assert.Null(ClientServiceManager.InterpretScan("E1", "IDX42", () => "IDX"));
        }

        /// <summary>
        /// Encodes the text as ASCII and hands the whole array to Receive in one call, as if it had
        /// arrived from the port at once.
        /// </summary>
        private static void Feed(BarcodeSerialReader reader, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            reader.Receive(bytes, bytes.Length);
        }
    }
}
