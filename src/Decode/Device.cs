/*
 * Holds a device's ID, date-time and name as plain settable strings.
 */
namespace WatchBPO3.Decode
{
    public class Device
    {
        public string ID { get; set; }
        public string DeviceDateTime { get; set; }
        public string DeviceName { get; set; }

        public Device()
        { }
    }
}
