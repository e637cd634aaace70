namespace Sydevan.Asms2.Devices
{
    /// <summary>An Enkey device as the devices screen lists it.</summary>
    public class EnkeyView
    {
        public int Id { get; set; }
        public int DeviceId { get; set; }
        public string Name { get; set; }
    }
}
