namespace Sydevan.Asms2.Devices
{
    /// <summary>A barcode scanner as the devices screen lists it.</summary>
    public class ScannerView
    {
        public int Id { get; set; }
        public string ScannerId { get; set; }
        public string COMSettings { get; set; }
        public bool TwoWays { get; set; }
        public string MachineName { get; set; }
        public string WindowsUser { get; set; }
        public string AppUser { get; set; }
    }
}
