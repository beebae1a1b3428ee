/*
 * View model for the device scanning page. On entry it starts a scan; if a scan cannot be started,
 * it takes whatever scanning/listening context the DC context reports. It keeps a collection view
 * over that context's discovered devices. The view is filtered to hide peers already connected
 * and, when a type filter is set, peers whose type appears in it. Each context status change
 * rebinds the scanning context and re-queries the scan, stop and next commands. Going next closes
 * any connection-request popup and asks the context to connect the selected device. Exiting stops
 * any scan or listen, detaches from the context and clears the device view and selection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Pritebex.Remoting;
using Pritebex.Toolkit;
using Pritebex.DCWlan;

namespace DirectConnect.Wizard.Pages
{
    [WizardRegistration("ScanningView", typeof(ScanningView))]
    public class ScaningViewWizard : ObservableObject, IWizard
    {
        public ScaningViewWizard()
        {
            this.ScanDevicesCommand = new DelegateCommand<object>(this.ScanDevices, this.CanScanDevices);
            this.StopScanCommand = new DelegateCommand<object>(this.StopScan, this.CanStopScan);
            this.GoNextCommand = new DelegateCommand<object>(this.GoNext, this.CanGoNext);
            this.DeviceNotFoundCommand = new DelegateCommand<object>(this.DeviceNotFound);
        }

        /// <summary>
        /// whether DirectDisplay is enabled
        /// </summary>
        public bool IsDirectDisplayEnabled
        {
            get
            {
                // Enabled means the service locator returns an IDCDisplayContext instance; a null
                // result means disabled.
                IDCDisplayContext context = ServiceLocator.GetInstance<IDCDisplayContext>(null);
                return context != null;
            }
        }

        // return localhost name
        public string HostName
        {
            get
            {
                // Surrounding whitespace is trimmed from the machine name before it is shown.
                return Environment.MachineName.Trim();
            }
        }

        // display requested devices
        #region Devices

        private ICollectionView _devicesView;

        /// <summary>
        /// Every new view gets the current filter before bindings are notified, so a swapped view
        /// is never shown unfiltered. Setting null skips the filter step.
        /// </summary>
        public ICollectionView Devices
        {
            get { return this._devicesView; }
            private set
            {
                if (this._devicesView != value)
                {
                    this._devicesView = value;
                    this.ResetDevicesFilter();
                    this.RaisePropertyChanged("Devices");
                }
            }
        }

        #endregion Devices

        #region SelectedDevice

        private DCP2PDevice _selectedDevice;

        public DCP2PDevice SelectedDevice
        {
            get { return this._selectedDevice; }
            set
            {
                if (this._selectedDevice != value)
                {
                    this._selectedDevice = value;
                    this.RaisePropertyChanged("SelectedDevice");
                    // Next depends on the selection, so its availability is re-queried on every
                    // change.
                    this.GoNextCommand.RaiseCanExecuteChanged();
                }
            }
        }

        #endregion SelectedDevice

        #region DeviceTypesFilter

        public string _deviceTypesFilter;

        public string DeviceTypesFilter
        {
            get { return this._deviceTypesFilter; }
            set
            {
                if (this._deviceTypesFilter != value)
                {
                    this._deviceTypesFilter = value;
                    // Assigning a new Filter delegate makes the collection view re-evaluate its
                    // items against the new type list.
                    this.ResetDevicesFilter();
                    this.RaisePropertyChanged("DeviceTypesFilter");
                }
            }
        }

        #endregion DeviceTypesFilter

        #region ScanningContext

        private DCP2PScanningListeningContext _scanningContext;

        /// <summary>
        /// Moves the DeviceDiscovered subscription to the new context and syncs the device view at
        /// once. Setting null only detaches and leaves Devices unchanged.
        /// </summary>
        private DCP2PScanningListeningContext ScanningContext
        {
            get { return this._scanningContext; }
            set
            {
                if (this._scanningContext != value)
                {
                    // detach from the old context
                    if (this._scanningContext != null)
                    {
                        this._scanningContext.DeviceDiscovered -= this.OnScanningContextDeviceDiscovered;
                    }

                    this._scanningContext = value;

                    // attach to the new context
                    if (this._scanningContext != null)
                    {
                        this._scanningContext.DeviceDiscovered += this.OnScanningContextDeviceDiscovered;
                        this.SyncDevices();
                    }
                }
            }
        }

        #endregion ScanningContext

        #region ScanDevicesCommand

        private DelegateCommand<object> _scanDevicesCommand;

        public DelegateCommand<object> ScanDevicesCommand
        {
            get { return this._scanDevicesCommand; }
            private set
            {
                this._scanDevicesCommand = value;
            }
        }

        private void ScanDevices(object parameter)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            // Requests the same 300 timeout scan that page entry uses.
            context.FireEvent<DCP2PScanEvent>(DEFAULT_DISCOVERY_TIME);
        }

        private bool CanScanDevices(object parameter)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            // Enabled whenever the context reports that a scan can start.
            return context.GetCanStartScanning();
        }

        #endregion ScanDevicesCommand

        #region StopScanCommand

        private DelegateCommand<object> _stopScanCommand;

        public DelegateCommand<object> StopScanCommand
        {
            get { return this._stopScanCommand; }
            private set
            {
                this._stopScanCommand= value;
            }
        }

        private void StopScan(object parameter)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            context.FireEvent<DCP2PStopScanListenEvent>();
        }

        private bool CanStopScan(object parameter)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            // Enabled only while the context reports scanning.
            return context.GetIsScanning();
        }

        #endregion StopScanCommand

        #region GoNextCommand

        private DelegateCommand<object> _goNextCommand;

        public DelegateCommand<object> GoNextCommand
        {
            get { return this._goNextCommand; }
            private set
            {
                if (this._goNextCommand != value)
                {
                    this._goNextCommand = value;
                    this.RaisePropertyChanged("NextCommand");
                }
            }
        }

        private void GoNext(object parameter)
        {
            IWizardService wizardService = ServiceLocator.GetInstance<IWizardService>();
            // Any open ConnectionRequestView popup is closed before the connect starts.
            wizardService.TryClosePopup("ConnectionRequestView");

            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            context.WizardConnect(this.SelectedDevice);
        }

        private bool CanGoNext(object parameter)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            // Three conditions must all hold: a device is selected, it reports itself connectable,
            // and P2P is enabled.
            return this.SelectedDevice != null && this.SelectedDevice.GetIsConnectable() && context.GetIsP2PEnabled();
        }

        #endregion GoNextCommand

        #region DeviceNotFoundCommand

        private DelegateCommand<object> _deviceNotFoundCommand;

        public DelegateCommand<object> DeviceNotFoundCommand
        {
            get { return this._deviceNotFoundCommand; }
            private set
            {
                this._deviceNotFoundCommand = value;
            }
        }

        private void DeviceNotFound(object parameter)
        {
        }

        #endregion DeviceNotFoundCommand

        #region IWizard

        public void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            // Subscribed before the scan is requested, so the status change that the scan causes
            // reaches OnDCContextStatusChanged, which attaches the new scanning context.
            context.StatusChanged += this.OnDCContextStatusChanged;
            
            // start scanning immediately
            if (context.GetCanStartScanning())
            {
                context.FireEvent<DCP2PScanEvent>(DEFAULT_DISCOVERY_TIME);
            }
            else
            {
                // May yield null when nothing is scanning or listening; the setter then leaves the
                // view empty.
                this.ScanningContext = context.GetP2PScanningListeningContext();
            }
        }

        public bool OnWizardExiting(IWizardService service, WizardExitMethod method)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            // Unsubscribed before stopping, so the status change from the stop does not rebind a
            // context on a page that is exiting.
            context.StatusChanged -= this.OnDCContextStatusChanged;
            // stop scanning if there is any ongoing scanning
            if (context.GetIsScanningListening())
            {
                context.FireEvent<DCP2PStopScanListenEvent>();
            }
            // Clearing ScanningContext only detaches it, so Devices and SelectedDevice are cleared
            // explicitly afterwards.
            this.ScanningContext = null;
            this.Devices = null;
            this.SelectedDevice = null;
            
            return true;
        }

        #endregion IWizard

        private void OnDCContextStatusChanged(object sender, DCStatusChangedEventArgs e)
        {
            IDCContext context = (IDCContext)sender;
            // Null when no scan or listen is running; the setter then only detaches and keeps the
            // last device view.
            this.ScanningContext = context.GetP2PScanningListeningContext();

            // Scan, stop and next availability follow the context state, so they are re-queried on
            // every status change.
            this.ScanDevicesCommand.RaiseCanExecuteChanged();
            this.StopScanCommand.RaiseCanExecuteChanged();
            this.GoNextCommand.RaiseCanExecuteChanged();
        }

        private void OnScanningContextDeviceDiscovered(object sender, DCP2PDevice device)
        {
            // The view is replaced only when the source collection changes; new items in the same
            // collection reach the view through its own change notifications.
            this.SyncDevices();
        }

        /// <summary>
        /// Builds the filter from the type filter and the connected context captured now. Because
        /// the lambda reads p2pcc.Devices on each call, changes inside that context are seen. A
        /// different connected context object is not seen until the filter is rebuilt.
        /// </summary>
        private void ResetDevicesFilter()
        {
            if (this._devicesView != null)
            {
                IDCContext context = ServiceLocator.GetInstance<IDCContext>();
                DCP2PConnectedContext p2pcc = context.GetP2PConnectedContext();
                // With no type filter, peers whose address matches a connected device's P2P
                // address are hidden; with no connected context at all, the filter is removed and
                // every device is shown.
                if (string.IsNullOrEmpty(this._deviceTypesFilter))
                {
                    if (p2pcc != null)
                    {
                        this._devicesView.Filter = (object item) =>
                        {
                            DCP2PDevice p2pDevice = (DCP2PDevice)item;

                            // Filter out already connected devices
                            DCDevice connectedDevice = p2pcc.Devices != null ? p2pcc.Devices.FirstOrDefault(
                                (d) => d.p2pDevice != null && d.p2pDevice.Address.Equals(p2pDevice.Address)) : null;

                            return connectedDevice == null;
                        };
                    }
                    else
                    {
                        this._devicesView.Filter = null;
                    }
                }
                else
                {
                    // The local copy keeps the string the filter was built with, even if the field
                    // changes before the view filters again.
                    string deviceTypesFilter = this._deviceTypesFilter; // to be used in the lambda
                    this._devicesView.Filter = (object item) =>
                    {
                        DCP2PDevice p2pDevice = (DCP2PDevice)item;
                        
                        // Filter out devices of the listed types
                        if (deviceTypesFilter.Contains(p2pDevice.type.ToString()))
                        {
                            return false;
                        }

                        // Without a connected context or connected device list, nothing else is
                        // hidden.
                        if (p2pcc == null || p2pcc.Devices == null)
                        {
                            return true;
                        }

                        // Filter out already connected devices
                        DCDevice connectedDevice = p2pcc.Devices.FirstOrDefault(
                            (d) => d.p2pDevice != null && d.p2pDevice.Address.Equals(p2pDevice.Address));

                        return connectedDevice == null;
                    };
                }
            }
        }

        /// <summary>
        /// A null scanning context or device list clears Devices. Otherwise a view is fetched only
        /// when the source differs, so repeated syncs against the same context keep the current
        /// view and its filter.
        /// </summary>
        private void SyncDevices()
        {
            ReadOnlyObservableCollection<DCP2PDevice> devices = this.ScanningContext != null 
                ? this.ScanningContext.Devices 
                : null;

            if (devices == null)
            {
                this.Devices = null;
            }
            else
            {
                if (this.Devices == null || this.Devices.SourceCollection != devices)
                {
                    // GetDefaultView returns the view shared by every binding to this collection,
                    // so the filter set on it applies to all of them.
                    this.Devices = CollectionViewSource.GetDefaultView(devices);
                }
            }
        }

        /// <summary>
        /// The timeout passed with each DCP2PScanEvent sent from this page.
        /// </summary>
        private const uint DEFAULT_DISCOVERY_TIME = 300;
    }
}
