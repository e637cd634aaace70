namespace Sydevan.Asms2.Alarms
{
    /// <summary>A signal as the devices screen lists it.</summary>
    public class SignalView
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int DeviceId { get; set; }
    }
}
