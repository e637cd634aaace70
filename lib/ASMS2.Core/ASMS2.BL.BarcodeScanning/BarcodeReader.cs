using System.Collections.Generic;

namespace ASMS2.BL.BarcodeScanning
{
    /// <summary>
    /// A barcode reader: the scanners that share it, keyed by ScannerId, and the one that scanned last.
    /// </summary>
    public abstract class BarcodeReader
    {
        public delegate BarcodeScanResult ProcessBcrBuffer(BarcodeReader reader, string data);

        public delegate void ProcessBcrError(BarcodeReader reader, string error);

        public static readonly char[] delim_crlf = { '\r', '\n' };

        public readonly Dictionary<string, Scanner> scanners = new Dictionary<string, Scanner>();

        public Scanner scanner;

        /// <summary>Whether the current scanner takes replies.</summary>
        public bool TwoWays => scanner != null && scanner.TwoWays;

        public abstract bool IsConnected { get; }

        /// <summary>Sends a reply line to the scanner: the prefix that addresses it, then the message.</summary>
        public abstract void Write(string prefix, string message);
    }
}
