/*
 * Backs the tray icon and its context menu. It exposes the connection state, the connected
 * network's name and devices, and a sorted history of devices. Its commands either send events to
 * the shared IDCContext or open the scanning wizard, the options window and the about window. Most
 * enabled tests read the IDCContext at call time, and the StatusChanged handler subscribed in the
 * constructor refreshes the connected context, the State binding and the five context-driven
 * commands. Closing goes through TryCloseApplication, which shuts down at once when there is no
 * adapter and otherwise fires an adapter reset and leaves the shutdown to the status handler.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Pritebex.DCWlan;
using Pritebex.Toolkit;

namespace DirectConnect
{
    public class TrayViewModel : ObservableObject, IMainClosable
    {
        const uint DEFAULT_DISCOVERY_TIME = 300;
        /// <summary>
        /// Passed unchanged as the argument of DCP2PListenEvent by StartListen.
        /// </summary>
        const uint DEFAULT_LISTEN_TIME = 300;

        public TrayViewModel()
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            // From here on, every status change updates ConnectedContext and, through the
            // dispatcher, the State binding and the command states.
            dc.StatusChanged += OnDCContextStatusChanged;

            // The four connection commands are always created, so OnDCContextStatusChanged can
            // refresh them without null checks; the menu commands below stay null whenever their
            // Settings key is true.
            ScanDevicesCommand = new DelegateCommand<object>(ScanDevices, CanScanDevices);
            DisconnectCommand = new DelegateCommand<object>(Disconnect, CanDisconnect);
            StartListenCommand = new DelegateCommand<object>(StartListen, CanStartListen);
            StopListenCommand = new DelegateCommand<object>(StopListen, CanStopListen);

            if (!Settings.Get("TrayContextDisableHelpMenuItem", false))
            {
                HelpCommand = new DelegateCommand<object>(Help, CanHelp);
            }

            if (!Settings.Get("TrayContextDisableAboutMenuItem", false))
            {
                ShowAboutCommand = new DelegateCommand<object>(ShowAbout, CanShowAbout);
            }

            if (!Settings.Get("TrayContextDisableOptionsMenuItem", false))
            {
                ShowOptionsCommand = new DelegateCommand<object>(ShowOptions, CanShowOptions);
            }

            if (!Settings.Get("TrayContextDisableExitMenuItem", false))
            {
                CloseApplicationCommand = new DelegateCommand<object>(CloseApplication, CanCloseApplication);
            }
        }

        #region logical status
        /// <summary>
        /// Not cached: each read asks the context again, and bindings learn of changes only through
        /// the "State" notification that OnDCContextStatusChanged posts to the dispatcher.
        /// </summary>
        public DCState State
        {
            get
            {
                IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
                return dc.State;
            }
        }
        #endregion

        #region hostname
        public string HostName
        {
            // Read fresh on each access and trimmed; no change notification is ever raised for it.
            get { return Environment.MachineName.Trim(); }
        }
        #endregion

        #region connection name
        /// <summary>
        /// Kept in step by the ConnectedContext setter; while it is null, NetworkName is null and
        /// NetworkDevices is null too.
        /// </summary>
        DCP2PConnectedContext _connectedContext = null;
        public string NetworkName
        {
            get { return (_connectedContext == null) ? null : _connectedContext.NetworkName; }
        }
        #endregion

        #region connected devices
        System.Collections.ObjectModel.ReadOnlyObservableCollection<DCDevice> _networkDevices = null;
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<DCDevice> NetworkDevices
        {
            get { return _networkDevices; }
            private set
            {
                if (_networkDevices != value)
                {
                    // ReadOnlyObservableCollection implements CollectionChanged explicitly through
                    // INotifyCollectionChanged (the class's own event is protected), hence the
                    // casts for subscribing and unsubscribing.
                    if (_networkDevices != null)
                    {
                        ((INotifyCollectionChanged)_networkDevices).CollectionChanged -= NetworkDevices_CollectionChanged;
                    }

                    _networkDevices = value;

                    if (_networkDevices != null)
                    {
                        ((INotifyCollectionChanged)_networkDevices).CollectionChanged += NetworkDevices_CollectionChanged;
                    }
                }

                // Outside the equality check, so assigning the same collection again still tells
                // bindings to re-read it.
                RaisePropertyChanged("NetworkDevices");
            }
        }
        /// <summary>
        /// Set from OnDCContextStatusChanged on the thread that raised StatusChanged; only a
        /// different instance replaces NetworkDevices and raises NetworkName, so repeated reports
        /// of the same context change nothing.
        /// </summary>
        DCP2PConnectedContext ConnectedContext
        {
            get { return _connectedContext; }
            set
            {
                if (_connectedContext != value)
                {
                    _connectedContext = value;
                    
                    if (_connectedContext != null)
                    {
                        NetworkDevices = _connectedContext.Devices;
                    }
                    else
                    {
                        NetworkDevices = null;
                    }

                    RaisePropertyChanged("NetworkName");
                }
            }
        }
        #endregion

        #region history devices

        /// <summary>
        /// Returns the simple name of HistoryDevice, so the string follows a rename of that type.
        /// </summary>
        public string XHistoryDeviceType
        {
            get { return typeof(HistoryDevice).Name; }
        }

        ICollectionView _historyDevicesView = null;
        /// <summary>
        /// Built lazily on first read and cached, so the sort description is added only once.
        /// GetDefaultView returns the view WPF shares for that collection, so the descending
        /// LastAccessTime sort also applies to other default-view bindings of the tracker's
        /// HistoryDevices: a device last used today sorts above one used yesterday.
        /// </summary>
        public ICollectionView HistoryDevices
        {
            get
            {
                if (_historyDevicesView == null)
                {
                    IExperienceTracker tracker = ServiceLocator.GetInstance<IExperienceTracker>();
                    System.Collections.ObjectModel.ReadOnlyObservableCollection<HistoryDevice> devices = tracker.HistoryDevices;
                    ICollectionView view = CollectionViewSource.GetDefaultView(devices);
                    view.SortDescriptions.Add(new SortDescription("LastAccessTime", ListSortDirection.Descending));
                    _historyDevicesView = view;
                }

                return _historyDevicesView;
            }
        }
        #endregion

        #region tray icon visibility
        /// <summary>
        /// Read from Settings on every access with no change notification; true unless
        /// TrayDisableIcon is true.
        /// </summary>
        public bool IsTrayIconVisible
        {
            get { return Settings.Get<bool>("TrayDisableIcon", false) == false; }
        }
        #endregion

        #region PropertyChanged
        /// <summary>
        /// Any add, remove or replace in the current device collection is reported as a change of
        /// the whole NetworkDevices property, so bindings that only watch the property also
        /// refresh.
        /// </summary>
        void NetworkDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("NetworkDevices");
        }
        #endregion

        #region methods
        /// <summary>
        /// Queues the action on the application's dispatcher at Background priority and returns
        /// immediately, so the status handler never touches bindings or command state on the
        /// raising thread.
        /// </summary>
        void BeginInvoke(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
        }

        /// <summary>
        /// ConnectedContext is updated synchronously, before any UI work is queued. The State
        /// notification and the command refreshes are posted together and only when the state
        /// differs from the previous one, so a status change that keeps the same State leaves
        /// command states untouched.
        /// </summary>
        void OnDCContextStatusChanged(object sender, DCStatusChangedEventArgs e)
        {
            IDCContext dc = (IDCContext)sender;

            ConnectedContext = dc.GetP2PConnectedContext();

            Logging.Info("OnDCContextStatusChanged state: {0}\n", dc.State);

            // A null _closeApplicationCommand means either the exit item is disabled or
            // TryCloseApplication has started an adapter reset. In both cases, an invalid context
            // ends the application, on the UI thread.
            if (DCContextExtensions.GetIsInvalid(dc) && _closeApplicationCommand == null)
            {
                BeginInvoke(ShutdownApplication);
            }

            if (e.State != e.PreviousState)
            {
                BeginInvoke(() =>
                {
                    RaisePropertyChanged("State");
                    ScanDevicesCommand.RaiseCanExecuteChanged();
                    StartListenCommand.RaiseCanExecuteChanged();
                    StopListenCommand.RaiseCanExecuteChanged();
                    DisconnectCommand.RaiseCanExecuteChanged();
                    // Null when the options item is disabled in Settings. Help, About and Exit are
                    // not refreshed here because their enabled tests return constants.
                    if (ShowOptionsCommand != null)
                    {
                        ShowOptionsCommand.RaiseCanExecuteChanged();
                    }
                });
            }
        }
        #endregion

        #region Commands
        #region ScanDevices
        DelegateCommand<object> _scanDevicesCommand = null;
        public DelegateCommand<object> ScanDevicesCommand
        {
            get { return _scanDevicesCommand; }
            private set
            {
                if (_scanDevicesCommand != value)
                {
                    _scanDevicesCommand = value;
                    RaisePropertyChanged("ScanDevicesCommand");
                }
            }
        }
        void ScanDevices(object parameter)
        {
            IWizardService wizard = ServiceLocator.GetInstance<IWizardService>();
            wizard.GoTo("ScanningView");
        }
        /// <summary>
        /// Enabled when scanning can start and the wizard is not already on ScanningView, or when a
        /// scan is running and no wizard page is shown (WizardName null), so ScanDevices can reopen
        /// ScanningView for the running scan; disabled in every other state.
        /// </summary>
        bool CanScanDevices(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            if (dc.GetCanStartScanning())
            {
                IWizardService wizard = ServiceLocator.GetInstance<IWizardService>();
                return wizard.WizardName != "ScanningView";
            }
            else if (dc.GetIsScanning())
            {
                IWizardService wizard = ServiceLocator.GetInstance<IWizardService>();
                return wizard.WizardName == null;
            }

            return false;
        }
        #endregion

        #region Disconnect
        DelegateCommand<object> _disconnectCommand = null;
        public DelegateCommand<object> DisconnectCommand
        {
            get { return _disconnectCommand; }
            private set
            {
                if (_disconnectCommand != value)
                {
                    _disconnectCommand = value;
                    RaisePropertyChanged("DisconnectCommand");
                }
            }
        }
        void Disconnect(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            dc.FireEvent<DCP2PDisconnectEvent>();
        }
        bool CanDisconnect(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            return dc.GetCanDisconnect();
        }
        #endregion

        #region StartListen
        DelegateCommand<object> _startListenCommand = null;
        public DelegateCommand<object> StartListenCommand
        {
            get { return _startListenCommand; }
            private set { _startListenCommand = value; }
        }
        void StartListen(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            dc.FireEvent<DCP2PListenEvent>(DEFAULT_LISTEN_TIME);
        }
        bool CanStartListen(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            return dc.GetCanStartListen();
        }
        #endregion

        #region StopListen
        DelegateCommand<object> _stopListenCommand = null;
        public DelegateCommand<object> StopListenCommand
        {
            get { return _stopListenCommand; }
            private set { _stopListenCommand = value; }
        }
        void StopListen(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            dc.FireEvent<DCP2PStopScanListenEvent>();
        }
        bool CanStopListen(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            return dc.GetIsListening();
        }
        #endregion

        #region Help
        DelegateCommand<object> _helpCommand = null;
        public DelegateCommand<object> HelpCommand
        {
            get { return _helpCommand; }
            private set
            {
                if (_helpCommand != value)
                {
                    _helpCommand = value;
                    RaisePropertyChanged("HelpCommand");
                }
            }
        }
        void Help(object parameter)
        {
        }
        bool CanHelp(object parameter)
        {
            return false;
        }
        #endregion

        #region ShowOptions
        DelegateCommand<object> _showOptionsCommand = null;
        public DelegateCommand<object> ShowOptionsCommand
        {
            get { return _showOptionsCommand; }
            private set { _showOptionsCommand = value; }
        }
        void ShowOptions(object parameter)
        {
            IOptionsService options = ServiceLocator.GetInstance<IOptionsService>();
            options.Show();
        }
        /// <summary>
        /// Enabled only while P2P is enabled, no connection attempt is in progress and the options
        /// window is not already active.
        /// </summary>
        bool CanShowOptions(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            IOptionsService options = ServiceLocator.GetInstance<IOptionsService>();
            return dc.GetIsP2PEnabled() && !dc.GetIsConnecting() && !options.IsActive;
        }
        #endregion

        #region ShowAbout
        DelegateCommand<object> _showAboutCommand = null;
        public DelegateCommand<object> ShowAboutCommand
        {
            get { return _showAboutCommand; }
            private set
            {
                if (_showAboutCommand != value)
                {
                    _showAboutCommand = value;
                    RaisePropertyChanged("ShowAboutCommand");
                }
            }
        }

        /// <summary>
        /// Keeps the about window across invocations: ShowAbout builds a new AboutBox with its
        /// AboutBoxModel only when the manager reports IsInvalid, and otherwise shows the existing
        /// one again.
        /// </summary>
        readonly WindowViewModelManager _aboutBoxManager = new WindowViewModelManager();
        void ShowAbout(object parameter)
        {
            if (_aboutBoxManager.IsInvalid)
            {
                _aboutBoxManager.Build<AboutBox, AboutBoxModel>();
            }

            _aboutBoxManager.Show();
        }
        bool CanShowAbout(object parameter)
        {
            return true;
        }
        #endregion

        #region CloseApplication
        DelegateCommand<object> _closeApplicationCommand = null;
        public DelegateCommand<object> CloseApplicationCommand
        {
            get { return _closeApplicationCommand; }
            private set
            {
                if (_closeApplicationCommand != value)
                {
                    _closeApplicationCommand = value;
                    RaisePropertyChanged("CloseApplicationCommand");
                }
            }
        }
        void CloseApplication(object parameter)
        {
            TryCloseApplication();
        }
        bool CanCloseApplication(object parameter)
        {
            return true;
        }

        void ShutdownApplication()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// With no adapter the application shuts down at once; otherwise the shutdown happens later
        /// in OnDCContextStatusChanged, once the context reports invalid after the reset.
        /// </summary>
        public void TryCloseApplication()
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            if (dc.Adapter == null)
            {
                ShutdownApplication();
            }
            else
            {
                // Cleared directly, bypassing the setter, so no CloseApplicationCommand
                // notification is raised; it is cleared before the reset is fired so that a status
                // change raised during the reset already sees it null.
                _closeApplicationCommand = null;
                dc.FireEvent<DCResetAdapterEvent>();
            }
        }
        #endregion
        #endregion
    }
}
