/*
 * Declares the state values and the contract of a display device proxy. The proxy is a bindable
 * view of one display device: its addresses, names, type and state, plus an optional secondary
 * device. It also has bool-returning calls to start and stop sessions and streams, to open or
 * close a filter graph view and to reset the capture rectangle.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Net;
using System.Xml.Serialization;
using Pritebex.DCWiFiDisplay;
using Pritebex.DCWlan;
using Pritebex.Trace;
using System.Net.NetworkInformation;

namespace DirectConnect
{
    public enum DCDisplayDeviceState
    {
        NotInited,
        CommandPending,
        SessionStarted,
        StreamStared,
        Ready,
        Disconnected
    }

    public interface IDCDisplayDeviceProxy : INotifyPropertyChanged
    {
        DCDisplayDevice Target { get; }
        IPAddress IPAddress { get; }
        IPAddress IP6Address { get; }
        PhysicalAddress MacAddress { get; }
        PhysicalAddress P2PMacAddress { get; }
        DCDeviceType DeviceType { get; }
        string DeviceName { get; }
        string FriendlyName { get; }
        IDCDisplayDeviceProxy SecondaryDevice { get; set; }

        long StartTime { get; }
        DCDisplayDeviceState State { get; }
        DCWFDDeviceInfo WFDDeviceInfo { get; }

        bool StartSession();
        bool StopSession();
        bool StartStream();
        bool StopStream();
        bool OpenFilterGraphView();
        bool CloseFilterGraphView();
        bool ResetCaptureRect();
    }

}
