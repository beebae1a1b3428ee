/*
 * Wizard page that searches for one remembered device. On entry it starts a scan and follows
 * context status changes to attach to the active scanning context. It then compares each
 * discovered peer's friendly address string with the stored P2P MAC address. A match records
 * DeviceFound and starts a wizard connect. If scanning ends while the state is still Searching,
 * the page moves to SearchingResultView with a Failed result. Exiting stops any scan or listen and
 * detaches from both the context and the scanning context.
 */
using System.Linq;
using System.Threading;
using Pritebex.Remoting;
using Pritebex.Toolkit;
using Pritebex.DCWlan;

namespace DirectConnect.Wizard.Pages
{
    [WizardRegistration("ConnectSearchingView", typeof(ConnectSearchingView))]
    public class ConnectSearchingWizard : ObservableObject, IWizard
    {
        public void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args)
        {
            // args must be a HistoryDevice or null; any other type throws InvalidCastException
            // here.
            this.Device = (HistoryDevice)args;
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            context.StatusChanged += this.DCContext_StatusChanged;
            if (context.GetCanStartScanning())
            {
                context.FireEvent<DCP2PScanEvent>(DEFAULT_DISCOVERY_TIME);
                // Searching is also the enum's first and so default value, so the field reads
                // Searching even when this branch is skipped.
                this._searchState = SearchState.Searching;
            }
            else
            {
                Logging.Error("ConnectSearchingWizard: Unable to search devices.");
            }
        }

        public bool OnWizardExiting(IWizardService service, WizardExitMethod method)
        {
            if (method == WizardExitMethod.Close)
            {
                // Only Close marks the search Cancelled; other exit methods leave the state as it
                // was.
                this._searchState = SearchState.Cancelled;
            }

            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            context.StatusChanged -= this.DCContext_StatusChanged;
            // The handler is already removed, so the status change caused by this stop is not
            // handled by this page.
            if (context.GetIsScanningListening())
            {
                context.FireEvent<DCP2PStopScanListenEvent>();
            }
            // Going through the setter detaches DeviceDiscovered from the old scanning context.
            this.ScanningContext = null;

            return true;
        }

        // wizard argurment
        #region Device

        private HistoryDevice _device;

        public HistoryDevice Device
        {
            get { return this._device; }
            private set
            {
                if (this._device != value)
                {
                    this._device = value;
                    this.RaisePropertyChanged("Device");
                }
            }
        }

        #endregion Device

        #region ScanningContext

        private DCP2PScanningListeningContext _scanningContext;

        /// <summary>
        /// A change of context moves the DeviceDiscovered subscription from the old context to the
        /// new one and re-checks its devices. When a SynchronizationContext is present, the check
        /// is posted to it rather than run inline, so it runs after the current call returns.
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
                        this._scanningContext.DeviceDiscovered -= this.ScanningContext_DeviceDiscovered;
                    }

                    this._scanningContext = value;

                    // attach to the new context
                    if (this._scanningContext != null)
                    {
                        this._scanningContext.DeviceDiscovered += this.ScanningContext_DeviceDiscovered;
                    }

                    SynchronizationContext syncContext = SynchronizationContext.Current;
                    if (syncContext != null)
                    {
                        syncContext.Post((state) => this.OnScanningContextDevicesChanged(), null);
                    }
                    else
                    {
                        this.OnScanningContextDevicesChanged();
                    }
                }
            }
        }

        private void DCContext_StatusChanged(object sender, DCStatusChangedEventArgs e)
        {
            IDCContext context = (IDCContext)sender;

            if (context.GetIsScanningListening())
            {
                // The scanning context's device list may already hold the target, which the setter
                // checks at once.
                this.ScanningContext = context.GetStateContext<DCP2PScanningListeningContext>();
            }
            else
            {
                // Once scanning ends, only a search still marked Searching counts as failed;
                // DeviceFound and Cancelled skip the navigation.
                this.ScanningContext = null;
                if (this._searchState == SearchState.Searching)
                {
                    IWizardService service = ServiceLocator.GetInstance<IWizardService>();
                    
                    // failed
                    SearchingHistoryDeviceResult result = new SearchingHistoryDeviceResult(this._device, "Failed");
                    service.WizardTo("SearchingResultView", result);
                }
            }
        }

        private void ScanningContext_DeviceDiscovered(object sender, DCP2PDevice device)
        {
            this.OnScanningContextDevicesChanged();
        }

        private void OnScanningContextDevicesChanged()
        {
            if (this.ScanningContext != null && this.ScanningContext.Devices != null)
            {
                // A match requires the device address's friendly string form to equal the stored
                // P2P MAC string exactly, so both must use the same format.
                var found = this.ScanningContext.Devices.Where(
                    (d) => 
                    {
                        return PhysicalAddressFormatter.ToFriendlyString(d.Address) == this._device.P2PMacAddress;
                    });

                DCP2PDevice foundDevice = found.FirstOrDefault();
                if (foundDevice != null)
                {
                    // DeviceFound is recorded before connecting, so the status change that ends
                    // scanning afterwards is not treated as a failed search.
                    this._searchState = SearchState.DeviceFound;

                    IDCContext context = ServiceLocator.GetInstance<IDCContext>();
                    context.WizardConnect(foundDevice);
                }
            }
        }

        #endregion ScanningContext

        /// <summary>
        /// Passed to DCP2PScanEvent as its timeout.
        /// </summary>
        private const uint DEFAULT_DISCOVERY_TIME = 300;

        private SearchState _searchState;
        private enum SearchState
        {
            Searching,
            DeviceFound,
            Cancelled,
        }
    }
}
