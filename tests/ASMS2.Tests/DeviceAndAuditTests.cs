/*
 * Tests device validation under the test licence and the display of audit payloads. A new scanner
 * or Enkey is refused with its localized limit message, but a scanner with a stored Id passes
 * until a required field is cleared. A payload built by DAL_Audit is then formatted as indented
 * JSON.
 */
using System.ComponentModel.DataAnnotations;
using ASMS2.BO;
using ASMS2.DAL;
using Sydevan.Asms2.Devices;
using Sydevan.Asms2.Localization;
using Sydevan.Data.Business;
using Xunit;

namespace ASMS2.Tests
{
    public class DeviceAndAuditTests
    {
        [Fact]
        public void RefusingLicenceRefusesNewDevicesButNotEditsOfStoredOnes()
        {
            var scanner = new ScannerEdit { ScannerId = "S1", COMSettings = "COM3:9600,N,8,1" };
            var enkey = new EnkeyEdit { Name = "Door", DeviceId = 4 };

            Assert.Equal(Languages.GetLocalizedString("errorMaxAmountOfScanners"),
                Assert.Throws<BusinessException>(() => Context.Validate<BusinessEntity>(scanner)).Message);
            Assert.Equal(Languages.GetLocalizedString("errorMaxAmountOfEnkeys"),
                Assert.Throws<BusinessException>(() => Context.Validate<BusinessEntity>(enkey)).Message);

            // With an Id the scanner counts as stored, so the device limit no longer applies, and
            // Validate hands back the same instance.
            scanner.Id = 7;
            Assert.Same(scanner, Context.Validate<BusinessEntity>(scanner));
            // Clearing COMSettings makes validation fail again, this time with a message that
            // names the field.
            scanner.COMSettings = null;
            Assert.Contains("COMSettings", Assert.Throws<BusinessException>(() => Context.Validate<BusinessEntity>(scanner)).Message);
        }

        [Fact]
        public void PayloadIsShownAsIndentedJsonWithItsValuesAsWritten()
        {
            string payload = DAL_Audit.ToPayload(new { Id = 3, Price = 1.10m, At = "2026-01-02T03:04:05.120+01:00" });

            // Price keeps its written 1.10, and the time string is left as written, so formatting
            // changes only the layout. Line breaks follow Environment.NewLine.
            Assert.Equal("{\r\n  \"Id\": 3,\r\n  \"Price\": 1.10,\r\n  \"At\": \"2026-01-02T03:04:05.120+01:00\"\r\n}".Replace("\r\n", System.Environment.NewLine),
                DataUtils.FormatJson(payload));
            // Text that is not JSON comes back unchanged, and null gives null.
            Assert.Equal("not json {", DataUtils.FormatJson("not json {"));
            Assert.Null(DataUtils.FormatJson(null));
        }
    }
}
