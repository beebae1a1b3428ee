/*
 * Plain record of one remembered device, serialized by XmlSerializer. Both timestamps default to
 * the moment of construction. When an entry is read from the file, those defaults are overwritten
 * by the stored values.
 */
namespace DirectConnect
{
    using System;

    using Pritebex.DCWlan;

    public class HistoryDevice
    {
        public string DeviceName { get; set; }
        public string FriendlyName { get; set; }
        public DCDeviceType DeviceType { get; set; }
        public string MacAddress { get; set; }
        public string P2PMacAddress { get; set; }

        public DateTime CreationTime
        {
            get { return _creationTime; }
            set { _creationTime = value; }
        }

        public DateTime LastAccessTime
        {
            get { return _lastAccessTime; }
            set { _lastAccessTime = value; }
        }

        private DateTime _creationTime = DateTime.Now;
        private DateTime _lastAccessTime = DateTime.Now;
    }
}
