/*
 * State context for an established P2P connection: it wraps the host virtual interface, exposes
 * its network name, address and neighbor list, and drives disconnection. DisconnectAsync moves the
 * owning context to the disconnecting state, hands a composite task to the wizard and runs it. The
 * task's completion routine drops the interface and context references, after which resets call
 * their callback directly. Neighbor changes are reported through DevicesChanged, whose subscriber
 * list is updated without locks and cleared on exit.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Pritebex.DCWlan;
using Pritebex.Toolkit;

namespace DirectConnect
{
    public class DCP2PConnectedContext : IDCStateContext
    {
        IDCContext _dc;
        DCHostVInterface _hostVInterface;
        CompositeAsyncTask _disconnectTask;

        public DCP2PConnectedContext(IDCContext dc, DCHostVInterface hostVInterface)
        {
            if (dc == null)
            {
                throw new System.ArgumentNullException("dc");
            }
            if (hostVInterface == null)
            {
                throw new System.ArgumentNullException("hostVInterface");
            }
            _dc = dc;
            _hostVInterface = hostVInterface;
        }

        /// <summary>
        /// Empty unless the interface still has a profile and is acting as P2P client or group
        /// owner; only then is the profile's SSID returned.
        /// </summary>
        public string NetworkName
        {
            get
            {
                var networkName = string.Empty;
                if (_hostVInterface != null && _hostVInterface.p2pProfile != null)
                {
                    if (_hostVInterface.p2pMode == DCMode.DCP2PClient || _hostVInterface.p2pMode == DCMode.DCP2PGroupOwner)
                    {
                        networkName = _hostVInterface.p2pProfile.ssid;
                    }
                }
                return networkName;
            }
        }

        /// <summary>
        /// Returns IPAddress.None once the interface reference has been dropped by a disconnect or
        /// exit.
        /// </summary>
        public System.Net.IPAddress IPAddress
        {
            get
            {
                return _hostVInterface == null ? System.Net.IPAddress.None : _hostVInterface.GetIPAddress();
            }
        }

        public ReadOnlyObservableCollection<DCDevice> Devices
        {
            get
            {
                return _hostVInterface == null ? null : _hostVInterface.neighbors;
            }
        }

        public DCDevice GetDevice(PhysicalAddress address)
        {
            var devices = this.Devices;
            if (devices == null)
            {
                return null;
            }

            var matched = devices.Where(d => d.Address.Equals(address));
            return matched.FirstOrDefault();
        }

        /// <summary>
        /// Null or empty input gives null; a string that PhysicalAddress.Parse cannot read throws
        /// FormatException from Parse.
        /// </summary>
        public DCDevice GetDevice(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }
            return this.GetDevice(PhysicalAddress.Parse(address));
        }

        /// <summary>
        /// Matches on the peer's P2P device address rather than the device's own address; neighbors
        /// without P2P device data never match.
        /// </summary>
        public DCDevice GetDevice(DCP2PDevice p2pDevice)
        {
            var devices = this.Devices;
            if (devices == null || p2pDevice == null)
            {
                return null;
            }

            var address = p2pDevice.p2pDeviceAddress;
            var matched = devices.Where(d => d.p2pDevice != null && d.p2pDevice.Address.Equals(address));
            return matched.FirstOrDefault();
        }

        /// <summary>
        /// True from DisconnectAsync until OnWizardDisconnected clears the task.
        /// </summary>
        public bool IsDisconnecting
        {
            get
            {
                return _disconnectTask != null;
            }
        }

        /// <summary>
        /// Returns false if a disconnect is already running or has finished, since _dc is cleared
        /// afterwards. The task is created and the state changed before the wizard event, so the
        /// event carries the task and IsDisconnecting is already true; Execute runs last.
        /// </summary>
        public bool DisconnectAsync(Action disconnectAction)
        {
            if (_disconnectTask != null || _dc == null)
            {
                return false;
            }

            _disconnectTask = new CompositeAsyncTask(() => this.OnWizardDisconnected(disconnectAction));
            _dc.GoTo(DCState.P2PDisconnecting, this);
            _dc.FireWizardEvent<DCWizardDisconnectingEvent>(_disconnectTask);
            _disconnectTask.Execute();
            return true;
        }

        /// <summary>
        /// Returns false only when a disconnect is running and its task already has a callback.
        /// Otherwise the callback is attached to the running task, called at once if already
        /// disconnected, or passed to a new DisconnectAsync. A null callback while disconnecting
        /// changes nothing and still returns true.
        /// </summary>
        public bool TryResetAsync(System.Action callback)
        {
            if (_disconnectTask != null)
            {
                if (_disconnectTask.Callback != null)
                {
                    return false;
                }
                // Callback could be null.
                if (callback != null)
                {
                    _disconnectTask.Take(callback);
                }
            }
            else if (_dc == null)
            {
                if (callback != null)
                {
                    callback();
                }
            }
            else
            {
                this.DisconnectAsync(callback);
            }
            return true;
        }

        /// <summary>
        /// Routine the disconnect task is built around: it disconnects the network, then clears the
        /// interface, context and task before running the caller's action. Afterwards
        /// IsDisconnecting becomes false and later resets call their callback directly.
        /// </summary>
        private void OnWizardDisconnected(Action action)
        {
            if (_hostVInterface != null)
            {
                _hostVInterface.DisconnectNetwork();
                _hostVInterface = null;
            }
            _dc = null;
            _disconnectTask = null;

            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// Both device notifications only raise DevicesChanged with empty arguments; subscribers
        /// re-read Devices for the current list.
        /// </summary>
        internal void OnDeviceLeft(string deviceAddress)
        {
            this.RaiseDevicesChanged();
        }

        internal void OnDeviceAuthenticated(string deviceAddress)
        {
            this.RaiseDevicesChanged();
        }

        private EventHandler _devicesChanged;
        /// <summary>
        /// Lock-free add and remove: the combined delegate is stored only if the field still holds
        /// the value read, otherwise the loop retries with the newer value, so concurrent
        /// subscriptions are not lost.
        /// </summary>
        public event EventHandler DevicesChanged
        {
            add
            {
                EventHandler expected, current = _devicesChanged;
                do
                {
                    expected = current;
                    EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _devicesChanged, updated, expected);
                }
                while (current != expected);
            }
            remove
            {
                EventHandler expected, current = _devicesChanged;
                do
                {
                    expected = current;
                    EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _devicesChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        private void RaiseDevicesChanged()
        {
            // Copied to a local so a concurrent unsubscribe or OnExit cannot null the field
            // between the check and the call.
            var devicesChanged = _devicesChanged;
            if (devicesChanged != null)
            {
                devicesChanged(this, EventArgs.Empty);
            }
        }

        #region IDCStateContext

        /// <summary>
        /// Drops every DevicesChanged subscriber and disconnects the network directly, without
        /// going through the wizard task.
        /// </summary>
        public void OnExit()
        {
            _devicesChanged = null;
            if (_hostVInterface != null)
            {
                _hostVInterface.DisconnectNetwork();
                _hostVInterface = null;
            }
        }

        /// <summary>
        /// Same as TryResetAsync but never refuses: while disconnecting, Take is called regardless
        /// of any callback the task already has.
        /// </summary>
        public void ResetAsync(Action callback)
        {
            if (_disconnectTask != null)
            {
                // Callback could be null.
                if (callback != null)
                {
                    _disconnectTask.Take(callback);
                }
            }
            else if (_dc == null)
            {
                if (callback != null)
                {
                    callback();
                }
            }
            else
            {
                this.DisconnectAsync(callback);
            }
        }

        #endregion
    }
}
