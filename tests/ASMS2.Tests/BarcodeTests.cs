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

            Assert.Same(mine, Scanners.Select(scanners, "S1", "pc1", @"DOMAIN\bob", "Bob"));
            Assert.Same(other, Scanners.Select(scanners, "S1", "PC1", @"DOMAIN\bob", "alice"));
            Assert.Null(Scanners.Select(scanners, "S9", "PC1", @"DOMAIN\bob", "bob"));
        }

        [Fact]
        public void EmptyCriteriaMatchEveryClient()
        {
            Scanner scanner = new Scanner { MachineName = "PC1" };

            Assert.True(scanner.IsForClientUser("PC1", "anyone", "anybody"));
            Assert.False(scanner.IsForClientUser("PC2", "anyone", "anybody"));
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

            Feed(reader, "S1;4711\r\nS1;08");
            Assert.Equal(new[] { "S1;4711" }, scans);

            Feed(reader, "15\rS2;9\n");
            Assert.Equal(new[] { "S1;4711", "S1;0815", "S2;9" }, scans);
        }

        [Fact]
        public void InitFailsWithAMessageOnBadComSettings()
        {
            BarcodeSerialReader reader = new BarcodeSerialReader();

            Assert.False(reader.Init(new Scanner { ScannerId = "S1", COMSettings = "COM3:9600,X,8,1" }));
            Assert.False(string.IsNullOrEmpty(reader.LastErrorMessage));
            Assert.False(reader.IsConnected);
        }

        [Fact]
        public void NewArticleScanAsksForTheProfileAndNamesTheScannersWorkstation()
        {
            Scanner scanner = new Scanner { ScannerId = "N1", MachineName = "PC9" };

            BarcodeScanResult result = ClientServiceManager.InsertBC("bob", "PC1", "N1;#N#12", scanner);

            Assert.False(result.Error);
            Assert.True(result.NewArticleAction);
            Assert.Equal(12, result.ProfileId);
            Assert.Equal("PC9", result.MachineName);
            Assert.Equal("N1;", result.ScannerPrefix);
        }

        [Fact]
        public void EditScanTakesTheArticleIdFromTheScannersNextIndexScan()
        {
            BarcodeScanResult asked = ClientServiceManager.InterpretScan("E1", "#E#7", () => "IDX");
            BarcodeScanResult article = ClientServiceManager.InterpretScan("E1", "IDX42", () => "IDX");
            BarcodeScanResult later = ClientServiceManager.InterpretScan("E1", "IDX43", () => "IDX");

            Assert.True(asked.EditArticleAction);
            Assert.Null(asked.ArticleId);
            Assert.True(article.EditArticleAction);
            Assert.Equal(7, article.ProfileId);
            Assert.Equal(42, article.ArticleId);
            Assert.Null(later);
        }

        [Fact]
        public void ArticleScanWithoutANumericProfileIsAnError()
        {
            Assert.True(ClientServiceManager.InterpretScan("X1", "#N#abc", () => "IDX").Error);
        }

        private static void Feed(BarcodeSerialReader reader, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            reader.Receive(bytes, bytes.Length);
        }
    }
}
