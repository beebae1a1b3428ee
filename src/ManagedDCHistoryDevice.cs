/*
 * Plain record for a known device: its name, device type and MAC address.
 */
namespace DirectConnect
{
    public class ManagedDCHistoryDevice
    {
        public string Name { get; set; }
        public ManagedDCDeviceType DeviceType { get; set; }
        public string MacAddress { get; set; }
    }
}
