// The licence check of the maker's library. The maker's licence loader (signed .alx files, CodeMeter
// dongles) is not part of this project and there is no licence file, key or licence server: the loader
// here refuses every licence. Nothing is ever loaded, no language or product licence is allowed, no
// product licence activates, and the CodeMeter events are never raised.
using System;
using System.Collections.Generic;
using ASMS2.Common;

namespace Sydevan.SydevanLibrary.SydevanInfo
{
    public class ProductLicenseActivation : IDisposable
    {
        private static ProductLicenseActivation mDefault = new ProductLicenseActivation(DateTime.MinValue);

        private readonly DateTime mVersionDate;

        private ProductLicenseActivation(DateTime versionDate)
        {
            mVersionDate = versionDate;
        }

        /// <summary>The current activation; one that holds no licence until a licence is loaded.</summary>
        public static ProductLicenseActivation Default => mDefault;

        public event EventHandler CodeMeterFound;

        public event EventHandler CodeMeterLost;

        public bool IsLoaded { get; private set; }

        public IReadOnlyList<string> AllowedLanguages { get; } = Array.Empty<string>();

        public IReadOnlyList<string> AvailableProductLicenseIDs { get; } = Array.Empty<string>();

        /// <summary>The end date of the loaded licence; none without a licence.</summary>
        public DateTime LicenseDate => DateTime.MinValue;

        /// <summary>Whether the licence ends before the software's version date; always without a licence.</summary>
        public bool IsLicenseDateExpired => !IsLoaded || LicenseDate < mVersionDate;

        /// <summary>
        /// Loads the licence file for the application and makes it the Default activation.
        /// </summary>
        public static ProductLicenseActivation CreateProductLicenseActivation(string alxPath, string app, string productLicense, DateTime versionDate, bool monitorCodeMeter)
        {
            ProductLicenseActivation activation = new ProductLicenseActivation(versionDate);
            activation.IsLoaded = Load(alxPath, app);
            mDefault.Dispose();
            mDefault = activation;
            return activation;
        }

        public bool ActivateProductLicense(string productLicenseId, bool checkLicenseDate)
        {
            if (!IsLoaded)
            {
                Logger.Error("Product license " + productLicenseId + " can't be activated: no license is loaded");
            }
            return false;
        }

        public void Dispose()
        {
            CodeMeterFound = null;
            CodeMeterLost = null;
        }

        private static bool Load(string alxPath, string app)
        {
            Logger.Error("License " + alxPath + " for " + app + " refused: no license loader is available");
            return false;
        }
    }
}
