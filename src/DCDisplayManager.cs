/*
 * Keeps an observable list of display device proxies in step with the devices of the current P2P
 * connected context, tells weakly managed subscribers about each add, remove or ignored device,
 * and looks proxies up by several kinds of address. The constructor subscribes to the context's
 * status and wizard events. Each status change fetches the connected context again. Its setter
 * moves the device-changed, display-settings and timer subscriptions from the old context to the
 * new one, then resyncs the list. On disconnect, a queued step stops active devices one at a time,
 * restores local display mode and calls the stored callback. Bursts of display-setting changes are
 * collapsed by a one-second timer that resets every proxy's capture rect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using Pritebex.DCWiFiDisplay;
using Pritebex.DCWlan;
using Pritebex.Remoting;
using Pritebex.Toolkit;

namespace DirectConnect
{
    public sealed class DCDisplayManager : IDCDisplayContext
    {
        /// <summary>
        /// Stores the DevicesChanged handlers given to the custom add/remove accessors;
        /// RaiseDevicesChanged enumerates them.
        /// </summary>
        private readonly WeakDelegateManager _delegateManager = new WeakDelegateManager();
        /// <summary>
        /// The mutable list behind Devices; only AddDevice and RemoveDevice change it, driven by
        /// UpdateDevices.
        /// </summary>
        private readonly DCDisplayDeviceProxyCollection _devices = new DCDisplayDeviceProxyCollection();
        /// <summary>
        /// Read-only view over _devices, so changes to _devices show through to bound consumers.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyObservableCollection<IDCDisplayDeviceProxy> _readonlyDevices;
        /// <summary>
        /// Restarted on each display settings change, and stopped by its own tick handler, so it
        /// fires once per burst.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _displaySettingTimer = new DispatcherTimer();

        /// <summary>
        /// Non-null while a stop-all runs, and its presence makes a second StopAllAsync return
        /// false without storing its callback.
        /// </summary>
        private System.Action _stopAllAction;

        private DCP2PConnectedContext _connectedContext;

        public DCDisplayManager()
        {
            // The status handler is the only way ConnectedContext gets set, so the device list
            // stays empty until the context reports a status change.
            IDCContext context = Pritebex.Toolkit.ServiceLocator.GetInstance<IDCContext>();

            context.StatusChanged += OnDCContextStatusChanged;
            // Three wizard events share one handler, which pushes the current WFD device info into
            // the context each time.
            context.SubscribeWizardEvent<DCWizardDisplayEnabledEvent>(OnWizardConfigureWFDInfo);
            context.SubscribeWizardEvent<DCWizardDiscoveryStartingEvent>(OnWizardConfigureWFDInfo);
            context.SubscribeWizardEvent<DCWizardDisconnectingEvent>(OnWizardDisconnecting);
            context.SubscribeWizardEvent<DCWizardStartListeningEvent>(OnWizardConfigureWFDInfo);
            _readonlyDevices = new System.Collections.ObjectModel.ReadOnlyObservableCollection<IDCDisplayDeviceProxy>(_devices);
        }

        /// <summary>
        /// The sender must be an IDCContext or the cast throws; the WFD info comes fresh from the
        /// capabilities assessor on every call, and the handler always returns true.
        /// </summary>
        private bool OnWizardConfigureWFDInfo(object sender, object args)
        {
            IDCContext context = (IDCContext)sender;
            IDisplayCapabilitiesAssessor assessor = Pritebex.Toolkit.ServiceLocator.GetInstance<IDisplayCapabilitiesAssessor>();
            DCDisplayWFDDeviceInfo info = assessor.GetWFDDeviceInfo();
            context.ConfigureDisplayWFDInfo(info);

            return true;
        }

        private bool OnWizardDisconnecting(object sender, object args)
        {
            // args must be the composite disconnect task; a stop step is queued only when proxies
            // exist, otherwise the disconnect is not held up.
            ICompositeAsyncTask task = (ICompositeAsyncTask)args;

            if (_devices.Count > 0)
            {
                task.AddAsyncTask(OnWizardStopAllAsync);
            }

            return true;
        }

        /// <summary>
        /// When StopAllAsync keeps no callback (a stop-all still runs, or nothing is left to stop),
        /// the disconnect goes on at once.
        /// </summary>
        private void OnWizardStopAllAsync(System.Action completed)
        {
            if (!StopAllAsync(completed))
            {
                completed();
            }
        }

        #region Implementation of IDCDisplayContext
        /// <summary>
        /// Gets the DCDisplayDeviceProxy collection. To be used for two way binding as destination.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<IDCDisplayDeviceProxy> Devices
        {
            get { return _readonlyDevices; }
        }
        /// <summary>
        /// Retrieves DCDisplayDeviceProxy based on hardware device.
        /// </summary>
        /// <param name="device">Hardware device.</param>
        /// <returns>DCDisplayDeviceProxy in the devices list.</returns>
        public IDCDisplayDeviceProxy GetDisplayProxy(DCRawDevice device)
        {
            if (device == null)
            {
                return null;
            }

            // Returns the first proxy whose MacAddress equals the raw device's Address, or null
            // when none matches.
            return _devices.FirstOrDefault(d => d.MacAddress.Equals(device.Address));
        }
        /// <summary>
        /// Gets DCDisplayDeviceProxy based on underlying DCWlan device.
        /// </summary>
        /// <param name="device">DCWlan device.</param>
        /// <returns>DCDisplayDeviceProxy in the devices list.</returns>
        public IDCDisplayDeviceProxy GetDisplayProxy(DCDevice device)
        {
            if (device == null)
            {
                return null;
            }

            // Matches on the DCWlan device's macAddress field, the same key UpdateDevices uses to
            // reconcile the list.
            return _devices.FirstOrDefault(d => d.MacAddress.Equals(device.macAddress));
        }

        public IDCDisplayDeviceProxy GetDisplayProxy(PhysicalAddress address)
        {
            // This overload has no null guard; AddDevice uses it to find the coupled partner
            // proxy.
            return _devices.FirstOrDefault(d => d.MacAddress.Equals(address));
        }

        /// <summary>
        /// Gets DCDisplayDeviceProxy based on underlying P2P device.
        /// </summary>
        /// <param name="device">P2P Device.</param>
        /// <returns>DCDisplayDeviceProxy in the devices list.</returns>
        public IDCDisplayDeviceProxy GetDisplayProxy(DCP2PDevice device)
        {
            if (device == null)
            {
                return null;
            }

            // P2P lookups compare P2PMacAddress instead of MacAddress, so the same proxy can be
            // found under either address.
            return _devices.FirstOrDefault(d => d.P2PMacAddress.Equals(device.p2pDeviceAddress));
        }

        public IDCDisplayDeviceProxy GetDisplayProxy(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }
            // PhysicalAddress.Parse throws FormatException for a malformed string, and that
            // exception reaches the caller.
            PhysicalAddress deviceAddress = PhysicalAddress.Parse(address);
            return _devices.FirstOrDefault(d => d.P2PMacAddress.Equals(deviceAddress));
        }

        #endregion

        /// <summary>
        /// Returns true only when it kept the callback and started stopping devices; on false the
        /// callback is never called by this method, so the caller must carry on itself.
        /// </summary>
        internal bool StopAllAsync(System.Action callback)
        {
            if (_stopAllAction != null)
            {
                return false;
            }

            // Devices already disconnected or ready have nothing to stop.
            Stack<IDCDisplayDeviceProxy> devices = new Stack<IDCDisplayDeviceProxy>(
                _devices.Where(d => d.State != DCDisplayDeviceState.Disconnected && d.State != DCDisplayDeviceState.Ready));

            // Example: with three proxies, one Disconnected and two in other states, the stack
            // holds two and the callback is stored; with none left, it returns false.
            if (devices.Count > 0)
            {
                // Stored before the chain starts, so OnStopAllAsyncCompleted finds it even if the
                // chain finishes inside this call.
                _stopAllAction = callback;
                StopDevicesAsync(devices);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs once the stack is empty. Mirror mode is switched back to local before the callback
        /// runs. The callback is invoked before the field is cleared, so a StopAllAsync started
        /// from inside the callback returns false.
        /// </summary>
        private void OnStopAllAsyncCompleted()
        {
            var mode = SystemDisplay.Mode;
            if (mode == SystemDisplayMode.InMirrorMode)
            {
                SystemDisplay.Mode = SystemDisplayMode.Local;
            }

            if (_stopAllAction != null)
            {
                _stopAllAction();
                _stopAllAction = null;
            }
        }

        /// <summary>
        /// Stops devices strictly one after another: each StopAsync completion calls this again
        /// with the shrinking stack. The Stack constructor pushes in list order, so devices are
        /// stopped last-first; for list order A, B, C the order is C, B, A, then completion.
        /// </summary>
        private void StopDevicesAsync(Stack<IDCDisplayDeviceProxy> devices)
        {
            if (devices.Count > 0)
            {
                var device = devices.Pop();
                device.StopAsync(3000, () => this.StopDevicesAsync(devices));
            }
            else
            {
                OnStopAllAsyncCompleted();
            }
        }

        /// <summary>
        /// Custom accessors send handlers to the delegate manager instead of a backing delegate
        /// field.
        /// </summary>
        public event DCDisplayContextDeviceChangedEventHandler DevicesChanged
        {
            add
            {
                _delegateManager.Add(value);
            }
            remove
            {
                _delegateManager.Remove(value);
            }
        }

        private void RaiseDevicesChanged(PhysicalAddress deviceMacAddress, DCDisplayContextDeviceChangedAction action)
        {
            // Each handler gets its own new args object; a handler that throws ends the loop for
            // the rest.
            foreach (var del in this._delegateManager.Enumerate<DCDisplayContextDeviceChangedEventHandler>())
            {
                del.Invoke(this, new DCDisplayContextDeviceChangedEventArgs(deviceMacAddress, action));
            }
        }

        // Wait for a period of time to reset capture rect
        private void OnDisplaySettingTimerTick(object sender, System.EventArgs e)
        {
            Logging.Info("DCDisplayManager.OnDisplaySettingTimerTick");
            // Resets every proxy, not only those whose state changed, then stops the timer so the
            // reset runs once.
            foreach (var proxy in _devices)
            {
                proxy.ResetCaptureRect();
            }

            _displaySettingTimer.Stop();
        }


        private void OnSystemDisplaySettingsChanged(object sender, System.EventArgs e)
        {
            Logging.Info("DCDisplayManager.OnSystemDisplaySettingsChanged");
            // Stop then Start restarts the full one-second wait, so several quick settings changes
            // give one reset, one second after the last change.
            _displaySettingTimer.Stop();
            _displaySettingTimer.Interval = TimeSpan.FromSeconds(1);
            _displaySettingTimer.Start();
        }

        private void OnDCContextStatusChanged(object sender, DCStatusChangedEventArgs e)
        {
            IDCContext context = (IDCContext)sender;
            // Assigned on every status change; the setter ignores an unchanged reference, so
            // repeated status events do not resync.
            ConnectedContext = context.GetP2PConnectedContext();
        }

        private DCP2PConnectedContext ConnectedContext
        {
            get
            {
                return _connectedContext;
            }

            set
            {
                // The reference check keeps handlers from being attached twice and skips resync
                // when the context object is the same.
                if (!object.ReferenceEquals(_connectedContext, value))
                {
                    if (_connectedContext != null)
                    {
                        // Detached from the old context first so that its device events and the
                        // display and timer handlers no longer reach this manager.
                        SystemDisplay.SettingsChanged -= OnSystemDisplaySettingsChanged;
                        _displaySettingTimer.Tick -= OnDisplaySettingTimerTick;
                        _connectedContext.DevicesChanged -= this.OnConnectedContextDevicesChanged;
                    }

                    _connectedContext = value;

                    // With a null context the display-settings and timer handlers stay detached,
                    // and UpdateDevices then empties the list.
                    if (_connectedContext != null)
                    {
                        _connectedContext.DevicesChanged += this.OnConnectedContextDevicesChanged;
                        SystemDisplay.SettingsChanged += OnSystemDisplaySettingsChanged;
                        _displaySettingTimer.Tick += OnDisplaySettingTimerTick;
                    }

                    // Resync runs on every change of context, including to null.
                    UpdateDevices();
                }
            }
        }

        private void OnConnectedContextDevicesChanged(object sender, System.EventArgs e)
        {
            UpdateDevices();
        }

        /// <summary>
        /// Reconciles _devices with the connected context's device list by MAC address: proxies
        /// without a matching device are removed, and devices without a proxy are added.
        /// </summary>
        private void UpdateDevices()
        {
            var devices = this.ConnectedContext != null ? this.ConnectedContext.Devices : null;
            if (devices == null)
            {
                // Always removes index 0 because RemoveDevice shrinks the collection; each removal
                // still raises a Remove notification.
                while (_devices.Count > 0)
                {
                    RemoveDevice(_devices[0]);
                }
                return;
            }

            // A copy, so matched entries can be taken out, leaving only devices that have no proxy
            // yet.
            var devicesCopy = new List<DCDevice>(devices);
            var expiredDevices = new List<IDCDisplayDeviceProxy>();
            // Find all old devices
            foreach (var dd in _devices)
            {
                // Example: proxies {A, B} and context devices {B, C}: A has no match and expires,
                // B is matched and dropped from the copy, which ends as {C}; A is removed and C
                // added.
                DCDevice ad = devicesCopy.FirstOrDefault(d => dd.MacAddress.Equals(d.macAddress));
                if (ad == null)
                {
                    expiredDevices.Add(dd);
                }
                else
                {
                    devicesCopy.Remove(ad);
                }
            }

            // Removals wait until the loop over _devices is done, since changing the collection
            // during foreach would break the enumeration.
            foreach (var expiredDevice in expiredDevices)
            {
                RemoveDevice(expiredDevice);
            }

            // Non-display devices never get a proxy, so they stay in the copy and are reported as
            // Ignore again on every resync.
            foreach (var expiredDevice in devicesCopy)
            {
                AddDevice(expiredDevice);
            }
        }

        private void AddDevice(DCDevice device)
        {
            // Only DCDisplayDevice instances become proxies, each built with the current display
            // configuration from the assessor.
            DCDisplayDevice displayDevice = device as DCDisplayDevice;
            if (displayDevice != null)
            {
                IDisplayCapabilitiesAssessor assessor = Pritebex.Toolkit.ServiceLocator.GetInstance<IDisplayCapabilitiesAssessor>();
                
                IDCDisplayConfiguration config = assessor.GetDisplayConfiguration();
                                
                DCDisplayDeviceProxy displayProxy = new DCDisplayDeviceProxy(displayDevice, config);
                
                // Added before the coupling lookup. With the map pair "first, second" and first
                // added first, no partner is found yet. When second is added, prim is false, so
                // first's proxy gets second as its SecondaryDevice. Either arrival order links the
                // first entry as primary.
                _devices.Add(displayProxy);
                // Establish coupled sink relationship
                bool prim;
                PhysicalAddress deviceMac = device.Address;
                System.Net.NetworkInformation.PhysicalAddress coupled = GetCoupledSinkMacAddress(deviceMac, out prim);
                // None means no map is configured, the map is invalid, or this device is not in
                // the pair.
                if (!coupled.Equals(PhysicalAddress.None))
                {
                    IDCDisplayDeviceProxy coupledProxy = this.GetDisplayProxy(coupled);
                    if (coupledProxy != null)
                    {
                        if (prim)
                        {
                            displayProxy.SecondaryDevice = coupledProxy;
                        }
                        else
                        {
                            coupledProxy.SecondaryDevice = displayProxy;
                        }
                    }
                }

                RaiseDevicesChanged(displayProxy.MacAddress, DCDisplayContextDeviceChangedAction.Add);
                Logging.Info("DCDisplayManager: The display device {0} added", displayProxy.DeviceName);
            }
            else
            {
                // Non-display devices are not stored but are still reported, with the Ignore
                // action.
                RaiseDevicesChanged(device.Address, DCDisplayContextDeviceChangedAction.Ignore);
                Logging.Info("DCDisplayManager: The device {0} is not a display device and ignored it.", device.name);
            }
        }

        private void RemoveDevice(IDCDisplayDeviceProxy device)
        {
            // Removed from the list, then disposed if disposable, then reported, so Remove
            // subscribers see a proxy already gone from Devices.
            _devices.Remove(device);

            if (device is IDisposable)
            {
                ((IDisposable)device).Dispose();
            }
            RaiseDevicesChanged(device.MacAddress, DCDisplayContextDeviceChangedAction.Remove);
            Logging.Info("DCDisplayManager: The display device {0} removed.", device.DeviceName);
        }

        /// <summary>
        /// Reads the coupled-sink setting as exactly two comma-separated MAC strings. Example "X,
        /// Y": mac X returns Y with prim true; mac Y returns X with prim false; any other mac or a
        /// malformed map returns None with prim false.
        /// </summary>
        private PhysicalAddress GetCoupledSinkMacAddress(PhysicalAddress mac, out bool prim)
        {
            string m = Settings.Get<string>("DirectConnectCoupledSinkMap", null);
            if (string.IsNullOrEmpty(m))
            {
                prim = false;
                return PhysicalAddress.None;
            }

            try
            {
                // Any count other than two falls through to None without a warning.
                string [] macs = m.Split(new char[] { ',' });
                if (macs.Length == 2)
                {
                    macs[0] = macs[0].Trim();
                    macs[1] = macs[1].Trim();
                    // Parse failures land in the catch below, are logged as a warning, and give
                    // None.
                    PhysicalAddress mac1 = PhysicalAddress.Parse(macs[0]);
                    PhysicalAddress mac2 = PhysicalAddress.Parse(macs[1]);

                    if (mac.Equals(mac1))
                    {
                        prim = true;
                        return mac2;
                    }
                    else if (mac.Equals(mac2))
                    {
                        prim = false;
                        return mac1;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logging.Warn("GetCoupledSinkMacAddress: {0}", ex);
            }
            prim = false;
            return PhysicalAddress.None;
        }
    }
}
