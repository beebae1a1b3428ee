/*
 * Declares the contracts for tracking display devices. A display context returns a display proxy
 * for a device looked up by any of several identifiers, exposes the proxies as a read-only
 * observable collection and offers a DevicesChanged event. A separate assessor yields device info
 * and a display configuration that pairs a source configuration with that info.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using Pritebex.DCWiFiDisplay;
using Pritebex.DCWlan;
using Pritebex.Toolkit;
using Pritebex.Trace;

namespace DirectConnect
{
    /// <summary>
    /// The kinds of change a DevicesChanged notification can carry; Ignore is a third choice beside
    /// adding and removing.
    /// </summary>
    public enum DCDisplayContextDeviceChangedAction
    {
        Add,
        Remove,
        Ignore,
    }

    public delegate void DCDisplayContextDeviceChangedEventHandler(object sender, DCDisplayContextDeviceChangedEventArgs e);

    public interface IDCDisplayContext
    {
        IDCDisplayDeviceProxy GetDisplayProxy(DCRawDevice device);
        IDCDisplayDeviceProxy GetDisplayProxy(DCDevice device);
        IDCDisplayDeviceProxy GetDisplayProxy(PhysicalAddress address);
        IDCDisplayDeviceProxy GetDisplayProxy(DCP2PDevice address);
        IDCDisplayDeviceProxy GetDisplayProxy(string address);

        ReadOnlyObservableCollection<IDCDisplayDeviceProxy> Devices { get; }

        event DCDisplayContextDeviceChangedEventHandler DevicesChanged;
    }

    public interface IDCDisplayConfiguration
    {
        DisplaySourceConfiguration SourceConfiguration { get; }

        DCDisplayWFDDeviceInfo DisplayWFDDeviceInfo { get; }
    }

    public interface IDisplayCapabilitiesAssessor
    {
        DCDisplayWFDDeviceInfo GetWFDDeviceInfo();

        IDCDisplayConfiguration GetDisplayConfiguration();
    }
}
