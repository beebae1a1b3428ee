/*
 * Converts the connection context into the managed status objects used for status-change
 * notifications. Both public builders combine a state, a set of mode flags derived from which
 * virtual interfaces exist, and a P2P profile. The profile is present only while a connected
 * context is current or sits on top of a stacked context. Device conversion prefers the display
 * proxy, which carries Wi-Fi Display details, and otherwise copies the raw device fields.
 */
using System;
using System.Linq;
using System.Net;
using Pritebex.DCWiFiDisplay;
using Pritebex.DCWlan;
using Pritebex.Toolkit;

namespace DirectConnect
{
    public static class DCContextManagementExtensions
    {
        /// <summary>
        /// Snapshots the context as it is now, taking both the state and the profile from the
        /// context itself.
        /// </summary>
        public static ManagedDCStatusChangedEventArgs GetManagedDCStatusChangedEventArgs(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new System.ArgumentNullException("dc");
            }

            var ret = new ManagedDCStatusChangedEventArgs()
            {
                State = (ManagedDCState)dc.State,
                Mode = dc.GetManagedDCMode(),
                P2PProfile = dc.StateContext.ToManagedDCP2PProfile()
            };
            return ret;
        }

        /// <summary>
        /// Takes the state and profile from the event arguments, so the result describes the
        /// transition being reported, while the mode still reflects the context's current
        /// interfaces.
        /// </summary>
        public static ManagedDCStatusChangedEventArgs BuildManagedDCStatusChangedEventArgs(this IDCContext dc, DCStatusChangedEventArgs args)
        {
            if (dc == null)
            {
                throw new System.ArgumentNullException("dc");
            }
            if (args == null)
            {
                throw new System.ArgumentNullException("args");
            }

            var mangaedArgs = new ManagedDCStatusChangedEventArgs()
            {
                State = (ManagedDCState)args.State,
                Mode = dc.GetManagedDCMode(),
                P2PProfile = args.Context.ToManagedDCP2PProfile()
            };
            return mangaedArgs;
        }

        /// <summary>
        /// Flags are OR-ed independently: with both interfaces present the result is DCP2P |
        /// WFDP2PDisplay, and with neither it stays None.
        /// </summary>
        static ManagedDCMode GetManagedDCMode(this IDCContext dc)
        {
            var mode = ManagedDCMode.None;
            if (dc.P2PVInterface != null)
            {
                mode |= ManagedDCMode.DCP2P;
            }
            if (dc.WFDInterface != null)
            {
                mode |= ManagedDCMode.WFDP2PDisplay;
            }
            return mode;
        }

        /// <summary>
        /// A stacked context is looked through once via Peek, so the profile of the connection
        /// underneath is still reported. Any other context, or a stack whose top is not a connected
        /// context, yields a null profile.
        /// </summary>
        static ManagedDCP2PProfile ToManagedDCP2PProfile(this IDCStateContext stateContext)
        {
            var ctx = stateContext as DCP2PConnectedContext;
            if (ctx == null)
            {
                var invitingContext = stateContext as IDCStackedStateContext;
                if (invitingContext != null)
                {
                    ctx = invitingContext.Peek() as DCP2PConnectedContext;
                }
            }
            if (ctx == null)
            {
                return null;
            }

            var devices = ctx.Devices;
            // A null neighbor collection becomes a null device list, not an empty one.
            var mDevices = devices == null ? null : devices.Select(d => d.ToManagedDevice());
            var ipAddress = ctx.IPAddress;
            var ret = new ManagedDCP2PProfile(ctx.NetworkName, ipAddress == null ? null : ipAddress.ToString(), mDevices);
            return ret;
        }

        /// <summary>
        /// When a display context is registered and has a proxy for this device, the proxy overload
        /// is used so the result includes WFDInfo. Otherwise, including when no proxy matches, only
        /// the basic fields are copied and WFDInfo is left unset.
        /// </summary>
        static ManagedDCDevice ToManagedDevice(this DCDevice device)
        {
            var managedDC = ServiceLocator.GetInstance<IDCDisplayContext>(null);
            if (managedDC != null)
            {
                IDCDisplayDeviceProxy ddProxy = managedDC.GetDisplayProxy(device);
                if (ddProxy != null)
                {
                    return ddProxy.ToManagedDevice();
                }
            }
            else
            {
                Logging.Warn("DCContextManagementExtensions.ToManagedDevice: Direct display not supported.");
            }

            var ret = new ManagedDCDevice()
                {
                    FriendlyName = device.friendlyName,
                    IPAddress = device.ipAddress.ToString(),
                    IP6Address = device.ip6Address.ToString(),
                    MacAddress = PhysicalAddressFormatter.ToFriendlyString(device.macAddress),
                    Name = device.name,
                    DeviceType = (ManagedDCDeviceType)device.type,
                    StartTime = device.StartTime,
                };
            return ret;
        }

        /// <summary>
        /// WFDInfo is always created with the proxy's display state; its DeviceInfo is filled only
        /// when the proxy has Wi-Fi Display device information.
        /// </summary>
        static ManagedDCDevice ToManagedDevice(this IDCDisplayDeviceProxy dd)
        {
            var ret = new ManagedDCDevice()
            {
                FriendlyName = dd.FriendlyName,
                IPAddress = dd.IPAddress.ToString(),
                IP6Address = dd.IP6Address.ToString(),
                MacAddress = PhysicalAddressFormatter.ToFriendlyString(dd.MacAddress),
                Name = dd.DeviceName,
                DeviceType = (ManagedDCDeviceType)dd.DeviceType,
                StartTime = dd.StartTime,
            };

            ret.WFDInfo = new ManagedWFDInfo()
            {
                State = (ManagedDCDisplayState)dd.State
            };

            var ddInfo = dd.WFDDeviceInfo;
            if (ddInfo != null)
            {
                ret.WFDInfo.DeviceInfo = new ManagedDCWFDDeviceInfo()
                {
                    DisplayType = (ManagedDCDisplayType)ddInfo.type,
                    IsCoupledSinkByWFDSink = ddInfo.coupledSinkByWFDSink,
                    IsCoupledSinkByWFDSource = ddInfo.coupledSinkByWFDSource,
                    SupportWSD = ddInfo.supportWSD,
                    SupportHDCP = ddInfo.supportHDCP
                };
            }
            return ret;
        }
    }
}
