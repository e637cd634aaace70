using System;
using System.IO;
using Sydevan.SydevanLibrary.SydevanInfo;
using Xunit;

namespace ASMS2.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void ALicenceFileIsRefusedAndNothingIsAllowed()
        {
            string alx = Path.GetTempFileName();
            try
            {
                ProductLicenseActivation activation = ProductLicenseActivation.CreateProductLicenseActivation(alx, "ASMS2", "ASMS2-PRO", DateTime.Today, true);

                Assert.Same(activation, ProductLicenseActivation.Default);
                Assert.False(activation.IsLoaded);
                Assert.Empty(activation.AllowedLanguages);
                Assert.Empty(activation.AvailableProductLicenseIDs);
                Assert.False(activation.ActivateProductLicense("ASMS2-PRO", true));
                Assert.True(activation.IsLicenseDateExpired);
            }
            finally
            {
                File.Delete(alx);
            }
        }
    }
}
