using System;
using System.Collections.Concurrent;
using ASMS2.BL;
using ASMS2.BL.BarcodeASMS;
using ASMS2.Common;
using ASMS2.Licensing;
using Sydevan.Asms2;
using Sydevan.Asms2.Localization;

namespace ASMS2.ClientSVC
{
    public static partial class ClientServiceManager
    {
        /// <summary>
        /// Both codes must keep the same length: InterpretScan cuts the profile id with
        /// NewArticleCode.Length for either.
        /// </summary>
        private const string NewArticleCode = "#N#";
        private const string EditArticleCode = "#E#";

        /// <summary>The import profile of an edit asked with "#E#", by scanner id, until the next scan.</summary>
        private static readonly ConcurrentDictionary<string, int> mPendingEdits = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Handles a scan "scannerId;payload" (the scanner id may be missing). "#N#profileId" asks for a
        /// new article with that import profile; "#E#profileId" asks to edit the article whose id comes,
        /// after the "BcrIndex" prefix, in the scanner's next scan; both only where the import module is
        /// licensed. Anything else is recorded in the BC table. A scanner of another workstation than
        /// <paramref name="machine"/> (this one when empty) names it in MachineName.
        /// </summary>
        public static BarcodeScanResult InsertBC(string userName, string machine, string data, Scanner scanner)
        {
            // Only the first ";" splits: "S1;#N#4" gives scanner "S1" and payload "#N#4". Data
            // without ";" is all payload, with scanner "".
            int split = data.IndexOf(';');
            string scannerId = split < 0 ? "" : data.Substring(0, split);
            string payload = (split < 0 ? data : data.Substring(split + 1)).Trim();

            // The prefix is read only when the scanner has a pending edit.
            BarcodeScanResult result = InterpretScan(scannerId, payload, () => BCHandler.GetPrefixFromConfig("BcrIndex"));
            if (result == null)
            {
                ScannedBarcode row = Asms2DbContext.GetThreadContext().Create<ScannedBarcode>();
                row.Barcode = payload;
                row.ScannerId = scannerId;
                row.UserName = userName;
                row.ScanTime = DateTime.Now;
                row.Save();
                result = Answer(false, Languages.GetLocalizedString("barcodeRecorded") + ": " + payload);
            }

            result.ScannerPrefix = scannerId.Length > 0 ? scannerId + ";" : "";
            // The comparison with the scanner's workstation ignores case.
            string handler = string.IsNullOrEmpty(machine) ? ConfigManager.MachineName : machine;
            if (scanner != null && !string.IsNullOrWhiteSpace(scanner.MachineName)
                && !scanner.MachineName.Equals(handler, StringComparison.OrdinalIgnoreCase))
            {
                result.MachineName = scanner.MachineName;
            }
            return result;
        }

        /// <summary>
        /// The answer to an article scan or to a bad scan; null for a barcode to record.
        /// </summary>
        internal static BarcodeScanResult InterpretScan(string scannerId, string payload, Func<string> indexPrefix)
        {
            // An empty scan returns before the pending edit is taken, so that edit stays open.
            if (payload.Length == 0)
            {
                return Answer(true, Languages.GetLocalizedString("errorEmptyScan"));
            }

            bool isNew = payload.StartsWith(NewArticleCode, StringComparison.Ordinal);
            bool isEdit = payload.StartsWith(EditArticleCode, StringComparison.Ordinal);
            // Any non-empty scan from the scanner ends its pending edit. When the scan does not
            // match the prefix, it is recorded as a plain barcode and the edit is gone.
            bool hadEdit = mPendingEdits.TryRemove(scannerId, out int editProfileId);
            if (isNew || isEdit)
            {
                // Refused when the licence allows no import profiles.
                if (ALX_Validator.NofModule("EXT_NOOFIMPORTPROF") <= 0)
                {
                    return Answer(true, Languages.GetLocalizedString("errorImportNotLicensed"));
                }
                // "#N#" alone or "#N#x" fails; "#N#12" gives profile 12.
                if (!int.TryParse(payload.Substring(NewArticleCode.Length), out int profileId))
                {
                    return Answer(true, Languages.GetLocalizedString("errorInvalidProfile") + ": " + payload);
                }
                if (isEdit)
                {
                    // A second "#E#" from the same scanner replaces the pending profile.
                    mPendingEdits[scannerId] = profileId;
                }
                BarcodeScanResult result = Answer(false, Languages.GetLocalizedString(isNew ? "newArticle" : "scanArticleToEdit"));
                result.NewArticleAction = isNew;
                result.EditArticleAction = isEdit;
                result.ProfileId = profileId;
                return result;
            }

            if (hadEdit)
            {
                string prefix = indexPrefix();
                // An empty prefix never matches. With prefix "IDX", the scan "IDX42" edits article
                // 42.
                if (prefix.Length > 0 && payload.StartsWith(prefix, StringComparison.Ordinal)
                    && int.TryParse(payload.Substring(prefix.Length), out int articleId))
                {
                    BarcodeScanResult result = Answer(false, Languages.GetLocalizedString("editArticle") + " " + articleId);
                    result.EditArticleAction = true;
                    result.ProfileId = editProfileId;
                    result.ArticleId = articleId;
                    return result;
                }
            }
            return null;
        }

        private static BarcodeScanResult Answer(bool error, string message)
        {
            return new BarcodeScanResult { Error = error, Message = message, ScannerMessage = message };
        }
    }
}
