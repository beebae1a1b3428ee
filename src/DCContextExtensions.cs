namespace DirectConnect
{
    using System;
    using System.Net;
    using Pritebex.DCWlan;
    using Pritebex.DCWiFiDisplay;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    /// <summary>
    /// This static class contains extension methods for <see cref="IDCContext"/>.
    /// </summary>
    public static class DCContextExtensions
    {
        /// <summary>
        /// Determines whether the given context can start scanning for P2P devices.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A value indicating whether the given context can start scanning for P2P devices.</returns>
        public static bool GetCanStartScanning(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // Scanning can start from idle-enabled, connected, hosted or listening states; a
            // listening session can be replaced by a scan.
            return dc.State == DCState.P2PEnabled ||
                        dc.State == DCState.P2PConnected ||
                        dc.State == DCState.P2PHosted ||
                        dc.State == DCState.P2PListening;
        }

        /// <summary>
        /// Determines whether the given context is currently scanning or listening for P2P devices.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A value indicating whether the given context is currently scanning for or listening to P2P devices.</returns>
        public static bool GetIsScanningListening(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // Listening counts here as well, unlike GetIsScanning below.
            return dc.State == DCState.P2PScanning ||
                        dc.State == DCState.P2PConnectedScanning ||
                        dc.State == DCState.P2PHostedScanning ||
                        dc.State == DCState.P2PListening;
        }

        /// <summary>
        /// Determines whether the given context is currently scanning (but not listening) for P2P devices.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A value indicating whether the given context is currently scanning (but not listening) for P2P devices.</returns>
        public static bool GetIsScanning(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            return dc.State == DCState.P2PScanning ||
                        dc.State == DCState.P2PConnectedScanning ||
                        dc.State == DCState.P2PHostedScanning;
        }

        /// <summary>
        /// Determines whether the given context can starting listening for P2P devices.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A value indicating whether the given context can starting listening for P2P devices.</returns>
        public static bool GetCanStartListen(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // Listening may only start from the plain enabled state, never while connected, hosted
            // or already scanning.
            return dc.State == DCState.P2PEnabled;
        }

        /// <summary>
        /// Determines whether the given context is currently listening for P2P devices.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A value indicating whether the given context is currently listening for P2P devices.</returns>
        public static bool GetIsListening(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            return dc.State == DCState.P2PListening;
        }

        /// <summary>
        /// Gets a value indicating whether the given context is currently scanning(include listening) or listening.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A value indicating whether the given context is currently scanning or listening.</returns>
        public static DCP2PScanningListeningContext GetP2PScanningListeningContext(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // Returns null when the current state context is of another type, so callers must
            // check the result.
            return dc.StateContext as DCP2PScanningListeningContext;
        }

        /// <summary>
        /// Determines whether the given context is currently connecting to a P2P device.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A value indicating whether the given context is currently connecting.</returns>
        public static bool GetIsConnecting(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            return dc.State == DCState.P2PConnecting ||
                        dc.State == DCState.P2PConnectCancelling ||
                        dc.State == DCState.P2PJoining ||
                        dc.State == DCState.P2PHostedConnecting ||
                        dc.State == DCState.P2PReinvoking;
        }

        /// <summary>
        /// Gets a <see cref="DCP2PConnectingContext"/> instance related to the current connecting operation.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A <see cref="DCP2PConnectingContext"/> instance related to the current connecting operation.</returns>
        /// <remarks>This method is valid only if <paramref name="dc"/> is in connecting states.</remarks>
        public static DCP2PConnectingContext GetP2PConnectingContext(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // Returns null outside connecting states because of the as-cast.
            return dc.StateContext as DCP2PConnectingContext;
        }

        /// <summary>
        /// Gets a <see cref="DCP2PConnectedContext"/> instance related to the current connected status.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A <see cref="DCP2PConnectedContext"/> instance related to the current connected operation.</returns>
        /// <remarks>This method is valid only if <paramref name="dc"/> is in connected states.</remarks>
        public static DCP2PConnectedContext GetP2PConnectedContext(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // Plain connected states hold the connected context directly; combined states hold a
            // stacked context whose top entry is the connected one. Other states return null.
            switch (dc.State)
            {
                case DCState.P2PConnected:
                case DCState.P2PHosted:
                case DCState.P2PDisconnecting:
                {
                    return (DCP2PConnectedContext)dc.StateContext;
                }

                case DCState.P2PConnectedScanning:
                case DCState.P2PHostedConnecting:
                case DCState.P2PHostedScanning:
                case DCState.P2PInviting:
                {
                    var stackedCtx = (IDCStackedStateContext)dc.StateContext;
                    // Throws InvalidCastException if the stacked context's top entry is not a
                    // connected context.
                    return (DCP2PConnectedContext)stackedCtx.Peek();
                }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the given context is currently connected to a P2P device.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A value indicating whether the given context is currently connected.</returns>
        public static bool GetIsConnected(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // Includes the combined states in which a scan, connect or invite runs on top of an
            // existing connection.
            return dc.State == DCState.P2PConnected ||
                        dc.State == DCState.P2PDisconnecting ||
                        dc.State == DCState.P2PConnectedScanning ||
                        dc.State == DCState.P2PHosted ||
                        dc.State == DCState.P2PHostedConnecting ||
                        dc.State == DCState.P2PHostedScanning ||
                        dc.State == DCState.P2PInviting;
        }

        /// <summary>
        /// Gets a value indicating whether the given context is currently connected 
        /// to a P2P device as a client.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A value indicating whether the given context is currently connected as a client.</returns>
        public static bool GetIsConnectedAsClient(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // Only client-side connections count; hosted group-owner states are excluded.
            return dc.State == DCState.P2PConnected || dc.State == DCState.P2PConnectedScanning;
        }

        /// <summary>
        /// Determines whether the given context can disconnect from the current P2P session.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <returns>A value indicating whether the given context can disconnect from the current P2P session.</returns>
        public static bool GetCanDisconnect(this IDCContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // Disconnecting, connecting-while-hosted and inviting states are excluded, so a
            // disconnect cannot interrupt those operations.
            return dc.State == DCState.P2PConnected ||
                        dc.State == DCState.P2PConnectedScanning ||
                        dc.State == DCState.P2PHosted ||
                        dc.State == DCState.P2PHostedScanning;
        }

        /// <summary>
        /// Gets a value indicating whether P2P is enabled or disabled on the hardware.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <returns>A value indicating whether P2P is enabled on the hardware.</returns>
        public static bool GetIsP2PEnabled(this IDCContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // P2P counts as enabled only while the P2P virtual interface exists.
            return context.P2PVInterface != null;
        }

        /// <summary>
        /// Returns a value indicating whether the given context is invalid.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <returns>A value indicating whether the given context is invalid.</returns>
        /// <remarks>A context is invalid if the adapter behind the scene is no longer there.</remarks>
        public static bool GetIsInvalid(this IDCContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            return context.Adapter == null;
        }

        /// <summary>
        /// Gets the current <see cref="IDCStateContext"/> instance in the given context.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <returns>The current <see cref="IDCStateContext"/> instance.</returns>
        public static T GetStateContext<T>(this IDCContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Throws InvalidCastException if the state context is not of type T.
            return (T)context.StateContext;
        }

        /// <summary>
        /// Gets the local P2P MAC address.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <returns>The infrastructure MAC address.</returns>
        public static string GetP2PMacAddress(this IDCContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (context.WlanVInterface == null)
            {
                // An empty string means no MAC is known; GetSourceIPAddress then skips MAC
                // matching.
                return string.Empty;
            }

            var hostVInterface = context.WlanVInterface.hostInterface;
            if (hostVInterface != null)
            {
                return hostVInterface.GetVirtualMacAddress();
            }

            return string.Empty;
        }

        /// <summary>
        /// Determines if the display of Wi-Fi Miracast is enabled in the given context.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <returns>True if the display of Wi-Fi Miracast is enabled.</returns>
        public static bool GetIsDisplayEnabled(this IDCContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            return context.WFDInterface != null;
        }

        /// <summary>
        /// Gets the source IP address for probing based on the given device IP endpoint.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <param name="deviceIp">The remote device IP endpoint.</param>
        /// <returns>An IP address as the source IP address.</returns>
        public static IPAddress GetSourceIPAddress(this IDCContext context, IPAddress deviceIp)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // A loopback device address is answered with loopback directly, without enumerating
            // interfaces.
            if (deviceIp.Equals(IPAddress.Parse("127.0.0.1")))
            {
                return IPAddress.Parse("127.0.0.1");
            }

            var nis = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface p2pNi = null;
            NetworkInterface loopBackNi = null;
            NetworkInterface ethernetNi = null;
            var foundIpAddr = IPAddress.None;

            var macAddr = GetP2PMacAddress(context);
            foreach (var ni in nis)
            {
                // The empty-MAC check keeps an interface with an empty physical address from
                // matching when no P2P MAC is known. If several match, the last one wins.
                if (ni.GetPhysicalAddress().ToString() == macAddr && !string.IsNullOrEmpty(macAddr))
                {
                    p2pNi = ni;
                }
                else if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet || ni.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
                {
                    ethernetNi = ni;
                }
                else if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    loopBackNi = ni;
                }

                // Keeps the first interface whose IPv4 subnet contains the device address; later
                // interfaces are not checked once one is found.
                if (foundIpAddr.Equals(IPAddress.None))
                {
                    foundIpAddr = ResolveIPAddress(ni, deviceIp);
                }
            }

            // Priority: the P2P interface's first IPv4 address, then an interface on the device's
            // subnet, then the last Ethernet interface, then loopback.
            if (p2pNi != null)
            {
                return ResolveIPAddress(p2pNi, IPAddress.None);
            }

            if (foundIpAddr != IPAddress.None)
            {
                return foundIpAddr;
            }

            if (ethernetNi != null)
            {
                return ResolveIPAddress(ethernetNi, IPAddress.None);
            }

            // If no loopback interface was seen, loopBackNi is null and ResolveIPAddress will
            // throw on it.
            return ResolveIPAddress(loopBackNi, IPAddress.None);
        }

        /// <summary>
        /// Returns the interface's first IPv4 address. With a reference address, it returns that
        /// address only if it shares the reference's subnet, else IPAddress.None.
        /// </summary>
        private static IPAddress ResolveIPAddress(NetworkInterface ni, IPAddress refIpAddress)
        {
            Logging.Info(ni.Description);
            var ipInfoCollection = ni.GetIPProperties().UnicastAddresses;
            foreach (var uip in ipInfoCollection)
            {
                if (uip.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (uip.IPv4Mask != null)
                    {
                        Logging.Info(uip.IPv4Mask.ToString());
                    }

                    if (uip.Address != null)
                    {
                        Logging.Info(uip.Address.ToString());
                    }

                    // IPAddress.None used as the reference means no subnet test, so the first IPv4
                    // address is taken.
                    if (refIpAddress == IPAddress.None)
                    {
                        return uip.Address;
                    }

                    if (uip.Address == null || uip.IPv4Mask == null || refIpAddress == null)
                    {
                        return IPAddress.None;
                    }
                    
                    var ipAddrBytes = uip.Address.GetAddressBytes();
                    var maskBytes = uip.IPv4Mask.GetAddressBytes();
                    var refIpBytes = refIpAddress.GetAddressBytes();
                    if (ipAddrBytes.Length < 4 || maskBytes.Length < 4 || refIpBytes.Length < 4)
                    {
                        return IPAddress.None;
                    }

                    for (int i = 0; i < 4; ++i)
                    {
                        ipAddrBytes[i] = (byte)(ipAddrBytes[i] & maskBytes[i]);
                        refIpBytes[i] = (byte)(refIpBytes[i] & maskBytes[i]);

                        if (ipAddrBytes[i] != refIpBytes[i])
                        {
                            return IPAddress.None;
                        }
                    }

                    return uip.Address;
                }
            }

            // Only the first IPv4 entry is ever examined; every branch inside the loop returns.
            return IPAddress.None;
        }

        /// <summary>
        /// Determines if the device is a P2P Group Owner(GO).
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <returns>A value indicates whether the device is a P2P Group Owner(GO).</returns>
        public static bool GetIsP2PHosted(this IDCContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Throws NullReferenceException if the WLAN interface or its host interface is absent.
            return context.WlanVInterface.hostInterface.p2pMode == DCMode.DC_P2P_MODE_GO_PROPAGATION;
        }

        /// <summary>
        /// Determines if the device is a P2P Device(Client).
        /// </summary>
        /// <param name="context">The DC context. </param>
        /// <returns>A value indicates whether the device a P2P Device.</returns>
        public static bool GetIsP2PClient(this IDCContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            return context.WlanVInterface.hostInterface.p2pMode == DCMode.DC_P2P_MODE_P2P_CLIENT;
        }

        #region Connection Methods

        /// <summary>
        /// Connect to a P2P device using PBC.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <param name="device">The remote P2P device.</param>
        /// <remarks>This operation will fail if the remote P2P device doesn't support PBC.</remarks>
        public static void QuickConnect(this IDCContext dc, DCP2PDevice device)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // An unsupported push-button method only logs a warning; the connect still proceeds.
            if (!device.configMethodSupportPBC)
            {
                Logging.Warn("DCManager.QuickConnect: Quick connect method is not supported by the device.");
            }

            // A null PIN marks this as a push-button connect; ConnectUsingRandomPin passes an
            // empty string instead.
            var connectArgs = new DCP2PConnectArgs(device, null);
            if (dc.GetIsConnectedAsClient())
            {
                // While connected as a client, the connect is queued first and the disconnect
                // fired after, so the new connect runs once the current link is dropped.
                dc.QueueEvent<DCP2PConnectEvent>(connectArgs);
                dc.FireEvent<DCP2PDisconnectEvent>();
            }
            else if (dc.GetIsP2PHosted())
            {
                dc.FireEvent<DCP2PAddDeviceEvent>(connectArgs);
            }
            else 
            {
                dc.FireEvent<DCP2PConnectEvent>(connectArgs);
            }
        }

        /// <summary>
        /// Connect to a P2P device using enter random PIN method.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <param name="device">The remote P2P device.</param>
        /// <remarks>This operation will fail if the remote P2P device doesn't support enter PIN method.</remarks>
        public static void ConnectUsingRandomPin(this IDCContext dc, DCP2PDevice device)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (!device.configMethodSupportEnterPin)
            {
                Logging.Warn("DCManager.ConnectUsingRandomPin: Connect enter pin method is not supported.");
            }

            // An empty PIN string, as distinct from null, selects the random-PIN method.
            var connectArgs = new DCP2PConnectArgs(device, string.Empty);
            if (dc.GetIsConnectedAsClient())
            {
                dc.QueueEvent<DCP2PConnectEvent>(connectArgs);
                dc.FireEvent<DCP2PDisconnectEvent>();
            }
            else if (dc.GetIsP2PHosted())
            {
                dc.FireEvent<DCP2PAddDeviceEvent>(connectArgs);
            }
            else
            {
                dc.FireEvent<DCP2PConnectEvent>(connectArgs);
            }
        }

        /// <summary>
        /// Connect to a P2P device using PIN.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <param name="device">The remote P2P device.</param>
        /// <param name="pin">The enter PIN.</param>
        /// <remarks>This operation will fail if the remote P2P device doesn't support enter PIN method.</remarks>
        public static void ConnectUsingPin(this IDCContext dc, DCP2PDevice device, string pin)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // Null or empty PINs are rejected because an empty string would select the random-PIN
            // path.
            if (string.IsNullOrEmpty(pin))
            {
                throw new ArgumentException("The PIN is invalid.");
            }

            if (!device.configMethodSupportDisplayPin)
            {
                Logging.Warn("DCManager.ConnectUsingPin: Connect diplay pin method is not supported.");
            }

            var connectArgs = new DCP2PConnectArgs(device, pin);
            if (dc.GetIsConnectedAsClient())
            {
                dc.QueueEvent<DCP2PConnectEvent>(connectArgs);
                dc.FireEvent<DCP2PDisconnectEvent>();
            }
            else if (dc.GetIsP2PHosted())
            {
                dc.FireEvent<DCP2PAddDeviceEvent>(connectArgs);
            }
            else
            {
                dc.FireEvent<DCP2PConnectEvent>(connectArgs);
            }
        }

        /// <summary>
        /// Saves the network info of the remote P2P device.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <param name="device">The remote P2P device.</param>
        /// <returns>A value indicating if the operation succeesds.</returns>
        /// <remarks>The network info will be used by the application when the connection online mode is enbaled.</remarks>
        public static bool SaveDeviceNetworkInfo(this IDCContext context, DCDevice device)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (context.WlanVInterface == null)
            {
                return false;
            }

            var hostVInterface = context.WlanVInterface.hostInterface;
            if (hostVInterface == null)
            {
                return false;
            }

            return hostVInterface.SaveDeviceNetworkInfo(device);
        }
        #endregion

        #region P2P

        /// <summary>
        /// Determines if the given device can be re-connected.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <param name="device">The target device.</param>
        /// <returns>True if the given device can be re-connected.</returns>
        public static bool IsReconnectable(this IDCContext context, DCP2PDevice device)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var p2pVInterface = context.P2PVInterface;
            if (p2pVInterface == null)
            {
                return false;
            }

            var profile = p2pVInterface.IsReconnectable(device);
            // The device is reconnectable when the interface returns a non-empty profile for it.
            return !string.IsNullOrEmpty(profile);
        }

        /// <summary>
        /// Remove the re-connect postion based on the given persit profile.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <param name="device">The given peer device.</param>
        /// <returns>A value indelicates the operation is successful or not.</returns>
        public static bool RemoveReconnectable(this IDCContext context, DCRawDevice device)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var p2pVInterface = context.P2PVInterface;
            if (p2pVInterface == null)
            {
                return false;
            }

            return p2pVInterface.RemoveReconnectable(device);
        }

        /// <summary>
        /// Gets the host profile from the give context.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <returns>The host profile.</returns>
        public static DCHostProfile GetHostProfile(this IDCContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var wlanVInterface = context.WlanVInterface;
            if (wlanVInterface != null)
            {
                return wlanVInterface.GetHostProfile();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Save host profile to the given context.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <param name="profile">The host profile.</param>
        /// <returns>True if the operation succeeds.</returns>
        public static bool SaveHostProfile(this IDCContext context, DCHostProfile profile)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var wlanVInterface = context.WlanVInterface;
            if (wlanVInterface != null)
            {
                var ret = wlanVInterface.SaveHostProfile(profile);
                // The wizard is notified only after a successful save.
                if (ret)
                {
                    context.FireWizardEvent<DCWizardHostProfileSavedEvent>(profile);
                }

                return ret;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Persists the P2P configuration.
        /// </summary>
        /// <param name="context">The DC context.</param>
        /// <param name="config">The P2P configuration.</param>
        /// <returns>True if the operation succeeds.</returns>
        public static bool UpdateP2PConfig(this IDCContext context, DCP2PConfig config)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var p2pVInterface = context.P2PVInterface;
            if (p2pVInterface != null)
            {
                return p2pVInterface.P2PConfigUpdate(config);
            }

            return false;
        }

        #endregion

        #region Wi-Fi Miracast

        /// <summary>
        /// Configures the Wi-Fi Miracast display info.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <param name="info">The display info.</param>
        /// <returns>True if the operation succeeds.</returns>
        public static bool ConfigureDisplayWFDInfo(this IDCContext dc, DCDisplayWFDDeviceInfo info)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            var wfdVInterface = dc.WFDInterface;
            if (wfdVInterface != null)
            {
                // Returns true whenever the interface exists; Configure's own outcome is not
                // reported.
                wfdVInterface.Configure(info);
                return true;
            }

            return false;
        }

        #endregion

        #region WPS and PIN

        /// <summary>
        /// Handles the connection request on the connected device.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <param name="arg">The connection request arguments.</param>
        /// <returns>False if the request is invalid.</returns>
        /// <remarks>The logic of handling the connection differs according to the configurate method.</remarks>
        public static bool ProcessConnetionRequest(this IDCContext dc, DCP2PConnectionRequestArgs arg)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            var p2pVInterface = dc.P2PVInterface;
            if (p2pVInterface == null)
            {
                return false;
            }

            var request = arg.Request;
            var requestType = arg.RequestType;

            // Requests from peers unknown to the interface are rejected with false.
            var peer = p2pVInterface.GetPeerInfo(request.deviceAddr);
            if (peer == null)
            {
                return false;
            }

            switch (requestType)
            {
                case DCP2PConnectionRequestType.P2PInvitePersistedGroup:
                {
                    // A persisted-group invitation is accepted directly, without PIN or
                    // push-button handling.
                    dc.FireEvent<DCP2PAcceptReconnectEvent>(peer);
                    break;
                }

                default:
                {
                    if (request.connMethod == DCP2PDevicePasswordType.Pbc)
                    {
                        var connectArgs = new DCP2PConnectArgs(peer, null);
                        // A plain P2P request starts a new connection; other request types add the
                        // peer to the hosted group.
                        if (requestType == DCP2PConnectionRequestType.P2PConnect)
                        {
                            dc.FireEvent<DCP2PConnectEvent>(connectArgs);
                        }
                        else
                        {
                            dc.FireEvent<DCP2PAddDeviceEvent>(connectArgs);
                        }
                    }
                    else if (request.connMethod == DCP2PDevicePasswordType.LabelPin ||
                              request.connMethod == DCP2PDevicePasswordType.PinRandom ||
                              request.connMethod == DCP2PDevicePasswordType.LabelPda ||
                              request.connMethod == DCP2PDevicePasswordType.Pda)
                    {
                        // These PIN and PDA methods go to the wizard to enter a PIN; any other
                        // method goes to the connect setup page.
                        dc.FireWizardEvent<DCWizardConnectEnterPinEvent>(peer);
                    }
                    else
                    {
                        dc.FireWizardEvent<DCWizardConnectSetupEvent>(peer);
                    }
                    break;
                }
            }

            return true;
        }
        #endregion
    }
}
