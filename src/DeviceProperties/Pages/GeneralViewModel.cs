/*
 * Exposes a device's identity, addresses, display state and Wi-Fi Display capabilities to the
 * General properties page. It listens to PropertyChanged on both the device and its display proxy.
 * It translates their raw property names into its own property names so bindings refresh. The
 * capability properties read the device's P2P WFD info and fall back to defaults when that info is
 * absent. Unload detaches both listeners by clearing the two backing properties.
 */
using System.ComponentModel;
using Pritebex.DCWlan;
using Pritebex.Toolkit;
using System.Net;
using System.Net.NetworkInformation;

namespace DirectConnect.DeviceProperties.Pages
{
    /// <summary>
    /// Without an OrderIndex this page keeps the default 0, against 1 on the Debug page.
    /// </summary>
    [PropertiesRegistration("General", typeof(GeneralView))]
    public class GeneralViewModel : ObservableObject, IUnloadable
    {
        DCDevice _device;
        IDCDisplayDeviceProxy _displayDevice;

        public GeneralViewModel(DCDevice device)
        {
            if (device == null)
            {
                throw new System.ArgumentNullException("device");
            }

            // Assigning through the setter rather than the field attaches the device listener; the
            // proxy lookup below then reads the field the setter filled.
            Device = device;

            // Get the current display device
            IDCDisplayContext context = ServiceLocator.GetInstance<IDCDisplayContext>(null);

            // This should not happen unless the application failed to initialize the context
            if (context != null)
            {
                // When no context is registered the proxy stays null, IsDisplayDevice is false and
                // DeviceState reports Ready.
                DisplayDevice = context.GetDisplayProxy(_device);
            }
        }

        void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps device field names to this model's property names; for example, a change to
            // ipAddress raises IPAddress. Names not listed here raise nothing.
            if (e.PropertyName == "ipAddress")
            {
                RaisePropertyChanged("IPAddress");
            }
            else if (e.PropertyName == "type")
            {
                RaisePropertyChanged("DeviceType");
            }
            else if (e.PropertyName == "macAddress")
            {
                RaisePropertyChanged("MacAddress");
            }
        }

        void OnDisplayDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                // DeviceState is the only property re-raised from the proxy.
                RaisePropertyChanged("DeviceState");
            }
        }

        private DCDevice Device
        {
            get
            {
                return _device;
            }
            set
            {
                // Subscribes through INotifyPropertyChanged; the old device is detached first and
                // assigning the same device does nothing, so at most one handler is attached.
                if (_device != value)
                {
                    if (_device != null)
                    {
                        ((INotifyPropertyChanged)_device).PropertyChanged -= OnDevicePropertyChanged;
                    }

                    _device = value;

                    if (_device != null)
                    {
                        ((INotifyPropertyChanged)_device).PropertyChanged += OnDevicePropertyChanged;
                    }
                }
            }
        }

        public DCDeviceType DeviceType
        {
            get
            {
                return _device.type;
            }
        }

        public string DeviceName
        {
            get
            {
                return _device.name;
            }
        }

        public IPAddress IPAddress
        {
            get
            {
                return _device.ipAddress;
            }
        }

        public PhysicalAddress MacAddress
        {
            get
            {
                return _device.macAddress;
            }
        }

        private IDCDisplayDeviceProxy DisplayDevice
        {
            get
            {
                return _displayDevice;
            }
            set
            {
                // Same swap as Device: detach the old proxy, attach the new one, and do nothing
                // when unchanged.
                if (_displayDevice != value)
                {
                    if (_displayDevice != null)
                    {
                        _displayDevice.PropertyChanged -= OnDisplayDevicePropertyChanged;
                    }

                    _displayDevice = value;

                    if (_displayDevice != null)
                    {
                        _displayDevice.PropertyChanged += OnDisplayDevicePropertyChanged;
                    }
                }
            }
        }

        public DCDisplayDeviceState DeviceState
        {
            get
            {
                // Reports Ready when the device has no display proxy.
                return DisplayDevice == null ? DCDisplayDeviceState.Ready : DisplayDevice.State;
            }
        }

        public bool IsDisplayDevice
        {
            get
            {
                return DisplayDevice != null;
            }
        }

        public Pritebex.DCWiFiDisplay.DCDisplayType DisplayRole
        {
            get
            {
                // Without WFD info the role is DCDISPLAY_UNKNOWN, and the four flags below
                // likewise report false.
                if (_device.p2pDevice.DCWFDInfo == null) return Pritebex.DCWiFiDisplay.DCDisplayType.DCDISPLAY_UNKNOWN;
                return _device.p2pDevice.DCWFDInfo.DCWFDDeviceInfoSub.type;
            }
        }
        public bool CoupledSinkSupported
        {
            get
            {
                if (_device.p2pDevice.DCWFDInfo == null) return false;
                return _device.p2pDevice.DCWFDInfo.DCWFDDeviceInfoSub.coupledSinkByWFDSink;
            }
        }
        public bool ServiceDiscoverySupported
        {
            get
            {
                if (_device.p2pDevice.DCWFDInfo == null) return false;
                return _device.p2pDevice.DCWFDInfo.DCWFDDeviceInfoSub.supportWSD;
            }
        }
        public bool HDCPSupported
        {
            get
            {
                if (_device.p2pDevice.DCWFDInfo == null) return false;
                return _device.p2pDevice.DCWFDInfo.DCWFDDeviceInfoSub.supportHDCP;
            }
        }
        public bool P2PPreferred
        {
            get
            {
                if (_device.p2pDevice.DCWFDInfo == null) return false;
                return _device.p2pDevice.DCWFDInfo.DCWFDDeviceInfoSub.preferP2P;
            }
        }

        #region IUnloadable Members

        /// <summary>
        /// Clears the proxy, then the device, removing both handlers so neither source keeps
        /// referencing this model.
        /// </summary>
        public void Unload()
        {
            DisplayDevice = null;
            Device = null;
        }

        #endregion
    }
}
