/*
 * Wraps one serial port for a barcode reader. Init registers the scanner, builds the port from its
 * COM settings, hooks the port events and opens it, while DeInit unhooks them and disposes the
 * port. Bytes raised by DataReceived go to Receive, which appends them to a shared buffer under a
 * lock, hands each complete CR/LF-ended line to the data callback and keeps the unended tail for
 * the next read. Port errors and read exceptions go to the error callback. Attach the callbacks
 * before data can arrive, because scans that arrive with no data callback attached are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using ASMS2.Common;

namespace ASMS2.BL.BarcodeScanning
{
    /// <summary>
    /// A barcode reader on a serial port. Received bytes are buffered and cut into scans at CR/LF;
    /// each scan goes to the data callback.
    /// </summary>
    public class BarcodeSerialReader : BarcodeReader
    {
        /// <summary>
        /// Holds text that is received but not yet ended by CR or LF. It is locked because
        /// SerialPort raises DataReceived on a thread other than the caller's.
        /// </summary>
        private readonly StringBuilder mBuffer = new StringBuilder();
        private SerialPort mPort;
        private ProcessBcrBuffer mDataCallback;
        private ProcessBcrError mErrorCallback;

        public string ComSettings { get; private set; }

        public string LastErrorMessage { get; private set; }

        public override bool IsConnected => mPort != null && mPort.IsOpen;

        /// <summary>
        /// Opens the port of the scanner's COMSettings ("COM3:9600,N,8,1": port, then baud rate, parity,
        /// data bits and stop bits, each optional). False, with LastErrorMessage, when that fails.
        /// </summary>
        public bool Init(Scanner scanner)
        {
            // Runs before the try, so the scanner stays registered in scanners even when opening
            // the port fails.
            Add(scanner);
            this.scanner = scanner;
            ComSettings = scanner.COMSettings;
            try
            {
                // Runs before the timeouts are copied to the port on the next lines, so the port
                // takes whatever values this call sets.
                scanner.SetDefaultTimeOuts();
                mPort = CreatePort(scanner.COMSettings);
                mPort.ReadTimeout = scanner.ReadTimeout;
                mPort.WriteTimeout = scanner.WriteTimeout;
                // Subscribed before Open, so data arriving right after opening raises the
                // handlers.
                mPort.DataReceived += OnDataReceived;
                mPort.ErrorReceived += OnErrorReceived;
                mPort.Open();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                LastErrorMessage = ex.Message;
                // Releases a port that was built but not opened, so IsConnected reports false and
                // a later Init starts from scratch.
                DeInit();
                return false;
            }
        }

        /// <summary>Adds a scanner that shares this reader's port.</summary>
        public void Add(Scanner scanner)
        {
            scanners[scanner.ScannerId] = scanner;
        }

        public void DeInit()
        {
            if (mPort != null)
            {
                mPort.DataReceived -= OnDataReceived;
                mPort.ErrorReceived -= OnErrorReceived;
                mPort.Dispose();
                mPort = null;
            }
        }

        public void AttachDataCallback(ProcessBcrBuffer callback)
        {
            mDataCallback = callback;
        }

        public void AttachErrorCallback(ProcessBcrError callback)
        {
            mErrorCallback = callback;
        }

        public override void Write(string prefix, string message)
        {
            // Needs a successful Init first, because mPort is null before Init and after DeInit.
            mPort.Write(prefix + message + "\r\n");
        }

        internal void Receive(byte[] bytes, int count)
        {
            List<string> scans = new List<string>();
            lock (mBuffer)
            {
                // Latin1 maps each byte to exactly one char, so a chunk boundary never splits a
                // character.
                mBuffer.Append(Encoding.Latin1.GetString(bytes, 0, count));
                string text = mBuffer.ToString();
                // For example, the buffer "A1\r\nB2\r\nC" gives end 7, and splitting "A1\r\nB2\r"
                // yields "A1" and "B2". Removing 8 chars then leaves "C" for the next read.
                // Dropping empty entries stops CRLF pairs and blank lines from becoming empty
                // scans.
                int end = text.LastIndexOfAny(delim_crlf);
                if (end >= 0)
                {
                    scans.AddRange(text.Substring(0, end).Split(delim_crlf, StringSplitOptions.RemoveEmptyEntries));
                    mBuffer.Remove(0, end + 1);
                }
            }
            // Callbacks run outside the lock, so one that is slow or writes back does not hold the
            // buffer against the next chunk.
            foreach (string scan in scans)
            {
                mDataCallback?.Invoke(this, scan);
            }
        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort port = (SerialPort)sender;
                byte[] bytes = new byte[port.BytesToRead];
                // Read may return fewer bytes than BytesToRead gave, so count carries the number
                // actually read.
                int count = port.Read(bytes, 0, bytes.Length);
                Receive(bytes, count);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                mErrorCallback?.Invoke(this, ex.Message);
            }
        }

        private void OnErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // Passes the SerialError name, such as Frame or RXOver, as the error text.
            mErrorCallback?.Invoke(this, e.EventType.ToString());
        }

        /// <summary>
        /// For "COM3:9600,N,8,1", the settings are baud 9600, parity None, 8 data bits and one stop
        /// bit. "COM3" alone keeps SerialPort's defaults. A bad number or letter throws, and Init
        /// catches the exception and reports it.
        /// </summary>
        private static SerialPort CreatePort(string comSettings)
        {
            string[] parts = comSettings.Split(':');
            SerialPort port = new SerialPort(parts[0].Trim());
            if (parts.Length > 1)
            {
                string[] settings = parts[1].Split(',');
                port.BaudRate = int.Parse(settings[0]);
                if (settings.Length > 1)
                {
                    port.Parity = ParseParity(settings[1].Trim());
                }
                if (settings.Length > 2)
                {
                    port.DataBits = int.Parse(settings[2]);
                }
                if (settings.Length > 3)
                {
                    port.StopBits = ParseStopBits(settings[3].Trim());
                }
            }
            return port;
        }

        private static Parity ParseParity(string parity)
        {
            // Matches the letter in any case, and any other value throws.
            switch (parity.ToUpperInvariant())
            {
                case "N": return Parity.None;
                case "E": return Parity.Even;
                case "O": return Parity.Odd;
                case "M": return Parity.Mark;
                case "S": return Parity.Space;
                default: throw new FormatException("Unknown parity '" + parity + "'");
            }
        }

        private static StopBits ParseStopBits(string stopBits)
        {
            // Must match exactly, so "0" or "one" throws.
            switch (stopBits)
            {
                case "1": return StopBits.One;
                case "1.5": return StopBits.OnePointFive;
                case "2": return StopBits.Two;
                default: throw new FormatException("Unknown stop bits '" + stopBits + "'");
            }
        }
    }
}
