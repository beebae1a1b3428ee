/*
 * Event data for device list changes: it carries the affected device's MAC address and the action
 * taken, both set once by the internal constructor.
 */
using System;
using System.Net.NetworkInformation;


namespace DirectConnect
{
    public class DCDisplayContextDeviceChangedEventArgs : EventArgs
    {
        internal DCDisplayContextDeviceChangedEventArgs(PhysicalAddress deviceMacAddress, DCDisplayContextDeviceChangedAction action)
        {
            DeviceMacAddress = deviceMacAddress;
            Action = action;
        }
        public DCDisplayContextDeviceChangedAction Action { get; private set; }
        public PhysicalAddress DeviceMacAddress { get; private set; }
    }
}
