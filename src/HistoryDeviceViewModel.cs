/*
 * View model for one history entry in the list. It exposes the entry's type, name and parsed MAC,
 * plus two commands. Connect stops any running scan or listen and then sends the wizard to
 * "ConnectSearchingView" with this entry. Remove asks IExperienceTracker to drop the entry.
 * Services are resolved through ServiceLocator on every call.
 */
namespace DirectConnect
{
    using System;
    using System.Net.NetworkInformation;

    using Pritebex.DCWlan;
    using Pritebex.Toolkit;

    internal class HistoryDeviceViewModel : ObservableObject
    {
        public HistoryDeviceViewModel(HistoryDevice device)
        {
            if (device == null) throw new ArgumentNullException("device");

            _device = device;
            ConnectHistoryDeviceCommand = new DelegateCommand<object>(ConnectHistoryDevice, CanConnectHistoryDevice);
            RemoveHistoryDeviceCommand = new DelegateCommand<object>(RemoveHistoryDevice, CanRemoveHistoryDevice);
        }

        #region Public Properties

        public DCDeviceType DeviceType { get { return _device.DeviceType; } }
        public string DeviceName {  get { return _device.DeviceName; } }
        /// <summary>
        /// Parsed on every read; throws FormatException if the stored text is not in a form
        /// PhysicalAddress.Parse accepts.
        /// </summary>
        public PhysicalAddress MacAddress { get { return PhysicalAddress.Parse(_device.MacAddress); } }

        #endregion //Public Properties

        #region Connect History Device

        public DelegateCommand<object> ConnectHistoryDeviceCommand
        {
            get { return _connectHistoryDeviceCommand; }
            private set { _connectHistoryDeviceCommand = value; }
        }

        private void ConnectHistoryDevice(object parameter)
        {
            var context = ServiceLocator.GetInstance<IDCContext>();
            // An active scan or listen is stopped before the start check below, so navigation only
            // happens if the context then reports that scanning can start.
            if(context.GetIsScanningListening())
            {
                context.FireEvent<DCP2PStopScanListenEvent>();
            }
            if (context.GetCanStartScanning())
            {
                var wizardSvc = ServiceLocator.GetInstance<IWizardService>();
                // The HistoryDevice itself is the navigation parameter for the searching view.
                wizardSvc.GoTo("ConnectSearchingView", _device);
            }
        }

        private bool CanConnectHistoryDevice(object parameter)
        {
            var context = ServiceLocator.GetInstance<IDCContext>();
            // Enabled while scanning or listening, which Connect will stop, or when scanning can
            // start. Otherwise it is disabled.
            if (context.GetIsScanningListening() || context.GetCanStartScanning())
            {
                var p2pContext = context.GetP2PConnectedContext();
                if(p2pContext != null)
                {
                    var mac = PhysicalAddress.Parse(_device.MacAddress);
                    // Looks the entry up by MacAddress in the current P2P connection; if the
                    // device is already connected there, the command is disabled.
                    var d = p2pContext.GetDevice(mac);
                    return d == null;
                }
                return true;
            }
            return false;
        }
        #endregion //Connect History Device

        #region Remove History Device

        public DelegateCommand<object> RemoveHistoryDeviceCommand { get { return _removeHistoryDeviceCommand; } private set { _removeHistoryDeviceCommand = value; }  }

        private void RemoveHistoryDevice(object parameter)
        {
            var history = ServiceLocator.GetInstance<IExperienceTracker>();
            if (_device != null)
            {
                history.RemoveHistoryDevice(_device);
            }
        }

        /// <summary>
        /// Removal is allowed in every state.
        /// </summary>
        private bool CanRemoveHistoryDevice(object parameter)
        {
            return true;
        }
        #endregion

        private readonly HistoryDevice _device;
        private DelegateCommand<object> _connectHistoryDeviceCommand;
        private DelegateCommand<object> _removeHistoryDeviceCommand;
    }
}
