/*
 * Backs the view of one DirectConnect display device. It exposes the device's type, name and
 * addresses, a list of error messages, and commands to start and stop a display session, play and
 * pause the stream, show a properties window and switch the system desktop mode. The constructor
 * gets a display proxy for the device from the display context and follows DevicesChanged to
 * refresh it. Every proxy State change, proxy swap and system display settings change re-runs the
 * can-execute checks, which read the current proxy. Unload detaches the handlers, closes the
 * properties window and drops the device and proxy.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using Pritebex.Toolkit;
using Pritebex.Remoting;
using Pritebex.DCWlan;

namespace DirectConnect
{
    /// <summary>
    /// DirectConnect device view-model implementation.
    /// </summary>
	public class DCDeviceViewModel : ObservableObject, IUnloadable
	{
        #region Properties

        // <summary>
        // The associated display device.
        // </summary>
		private DCDevice _device;
        /// <summary>
        /// Proxy for _device from the display context, or null when no context is registered or it
        /// returns none; every command except ShowProperties checks it before acting.
        /// </summary>
        private IDCDisplayDeviceProxy _displayDevice;

        // <summary>
        // Device command properties.
        // </summary>
        private DelegateCommand<object> _startDisplayCommand;
        private DelegateCommand<object> _stopDisplayCommand;
        private DelegateCommand<object> _playCommand;
        private DelegateCommand<object> _pauseCommand;
        private DelegateCommand<object> _showPropertiesCommand;
        private DelegateCommand<object> _switchExtendedDesktopCommand;
        private DelegateCommand<object> _switchPrimaryDesktopCommand;

        // <summary>
        // View customized as model properties.
        // </summary>
        private readonly WindowViewModelManager _propertiesManager = new WindowViewModelManager();
        /// <summary>
        /// Filled by the asynchronous start and stop callbacks and emptied at each start or stop,
        /// on every proxy state change and on Unload; Messages returns this same instance for the
        /// object's whole life.
        /// </summary>
        private readonly ObservableCollection<Message> _messages = new ObservableCollection<Message>();
        #endregion

        public enum MessageCode
        {
            UnableStartDisplay,
            UnableStopDisplay,
            UnknownError,
        }

        /// <summary>
        /// An entry in Messages; ShowMessage fills only Code, so Description stays null for every
        /// message this class adds.
        /// </summary>
        public class Message
        {
            public MessageCode Code { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// A null device throws ArgumentNullException. Assigning Device hooks the device's
        /// PropertyChanged. Without a registered IDCDisplayContext, DevicesChanged is never hooked,
        /// so the proxy stays null for the life of this instance and every state-dependent command
        /// reports false.
        /// </summary>
        public DCDeviceViewModel(DCDevice device)
        {
            if (device == null)
                throw new System.ArgumentNullException("device");

            Device = device;

            IDCDisplayContext dcContext = ServiceLocator.GetInstance<IDCDisplayContext>();
            if (dcContext != null)
            {
                // The handler re-fetches the proxy on each device change, so after construction
                // the proxy can be replaced or become null.
                dcContext.DevicesChanged += new DCDisplayContextDeviceChangedEventHandler(DCDisplayContext_DevicesChanged);
                DisplayDevice = dcContext.GetDisplayProxy(Device);
            }

            // Each command pairs an action with a can-execute check; the checks are re-run through
            // RaiseCanExecuteChanged in OnDisplayDeviceStateChanged and
            // OnSystemDisplaySettingsChanged.
            StartDisplayCommand = new DelegateCommand<object>(StartDisplay, CanStartDisplay);
            StopDisplayCommand = new DelegateCommand<object>(StopDisplay, CanStopDisplay);
            PlayCommand = new DelegateCommand<object>(Play, CanPlay);
            PauseCommand = new DelegateCommand<object>(Pause, CanPause);
            ShowPropertiesCommand = new DelegateCommand<object>(ShowProperties, CanShowProperties);
            SwitchExtendedDesktopCommand = new DelegateCommand<object>(SwitchExtendedDesktop, CanSwitchExtendedDesktop);
            SwitchPrimaryDesktopCommand = new DelegateCommand<object>(SwitchPrimaryDesktop, CanSwitchPrimaryDesktop);
        }

        #region IUnloadable implementation

        /// <summary>
        /// Release all allocated resources.
        /// </summary>
        public void Unload()
        {
            IDCDisplayContext dcContext = ServiceLocator.GetInstance<IDCDisplayContext>();
            if (dcContext != null)
            {
                // The context is looked up again instead of kept; a freshly created delegate still
                // removes the earlier subscription because delegates with the same target and
                // method compare equal.
                dcContext.DevicesChanged -= new DCDisplayContextDeviceChangedEventHandler(DCDisplayContext_DevicesChanged);
            }

            _propertiesManager.Close();
            ClearMessages();

            // Setting Device to null unhooks the device; setting DisplayDevice to null unhooks the
            // proxy and SystemDisplay handlers and re-runs the checks, which then report false for
            // start, stop, play, pause and both desktop switches.
            Device = null;
            DisplayDevice = null;
        }
        #endregion

        #region Device context
        /// <summary>
        /// Runs for any device change in the context. The new lookup keeps the same proxy (the
        /// setter then does nothing), replaces it, or clears it when the context returns null.
        /// </summary>
        private void DCDisplayContext_DevicesChanged(object sender, DCDisplayContextDeviceChangedEventArgs e)
        {
            IDCDisplayContext dcContext = (IDCDisplayContext)sender;

            DisplayDevice = dcContext.GetDisplayProxy(Device);
        }
        #endregion


        #region Device

        /// <summary>
        /// Moves the PropertyChanged subscription to the new device so only the current device
        /// drives notifications; assigning the same reference does nothing.
        /// </summary>
        private DCDevice Device
        {
            get
            {
                return _device;
            }
            set
            {
                if (_device != value)
                {
                    if (_device != null)
                    {
                        ((System.ComponentModel.INotifyPropertyChanged)_device).PropertyChanged -= Device_PropertyChanged;
                    }

                    _device = value;

                    if (_device != null)
                    {
                        ((System.ComponentModel.INotifyPropertyChanged)_device).PropertyChanged += Device_PropertyChanged;
                    }

                    // Notify all properties be updated.
                    RaisePropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// Maps the device's own property names to the view-model properties bound to them, e.g. a
        /// change to "ipAddress" raises "IPAddress"; other names raise nothing.
        /// </summary>
        private void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "type")
            {
                RaisePropertyChanged("DeviceType");
            }
            else if (e.PropertyName == "name")
            {
                RaisePropertyChanged("DeviceName");
            }
            else if (e.PropertyName == "ipAddress")
            {
                RaisePropertyChanged("IPAddress");
            }
        }

        /// <summary>
        /// The SystemDisplay.SettingsChanged subscription exists only while a proxy is held, and
        /// moves together with the proxy's PropertyChanged subscription.
        /// </summary>
        private IDCDisplayDeviceProxy DisplayDevice
        {
            get
            {
                return _displayDevice;
            }
            set
            {
                if (_displayDevice != value)
                {
                    if (_displayDevice != null)
                    {
                        SystemDisplay.SettingsChanged -= OnSystemDisplaySettingsChanged;
                        _displayDevice.PropertyChanged -= OnDisplayDevicePropertyChanged;
                    }

                    _displayDevice = value;

                    if (_displayDevice != null)
                    {
                        _displayDevice.PropertyChanged += OnDisplayDevicePropertyChanged;
                        SystemDisplay.SettingsChanged += OnSystemDisplaySettingsChanged;
                    }

                    // The commands follow the new proxy; the constructor sets it before they exist.
                    if (StartDisplayCommand != null)
                    {
                        OnDisplayDeviceStateChanged(_displayDevice);
                    }
                }
            }
        }
        #endregion

        #region Handle DisplayDevice events / property changed event
        /// <summary>
        /// Only State affects the commands; other proxy property changes are ignored.
        /// </summary>
        private void OnDisplayDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                OnDisplayDeviceStateChanged((IDCDisplayDeviceProxy)sender);
            }
        }

        /// <summary>
        /// Only the two desktop switch checks read SystemDisplay.Mode, so only they are re-run.
        /// </summary>
        private void OnSystemDisplaySettingsChanged(object sender, System.EventArgs e)
        {
            SwitchExtendedDesktopCommand.RaiseCanExecuteChanged();
            SwitchPrimaryDesktopCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs on every proxy State change and every proxy swap. Messages are emptied first, so an
        /// error shown by a start or stop callback disappears at the next state change; the checks
        /// read DisplayDevice, not the argument.
        /// </summary>
        private void OnDisplayDeviceStateChanged(IDCDisplayDeviceProxy device)
        {
            ClearMessages();
            StartDisplayCommand.RaiseCanExecuteChanged();
            StopDisplayCommand.RaiseCanExecuteChanged();
            PlayCommand.RaiseCanExecuteChanged();
            PauseCommand.RaiseCanExecuteChanged();
            SwitchExtendedDesktopCommand.RaiseCanExecuteChanged();
            SwitchPrimaryDesktopCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region Public Properties / Device properties
        /// <summary>
        /// Each device property reads _device directly and is refreshed by Device_PropertyChanged
        /// or by the all-properties change raised when Device is replaced.
        /// </summary>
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
        #endregion

        #region Public Properties / Command Methods
        #region Start Display command
        public DelegateCommand<object> StartDisplayCommand
        {
            get
            {
                return _startDisplayCommand;
            }
            private set
            {
                _startDisplayCommand = value;
            }
        }

        /// <summary>
        /// Start display.
        /// </summary>
        private void StartDisplay(object parameter)
        {
            // Clearing first drops an error left by an earlier attempt before this one can report
            // its own.
            ClearMessages();

            // Connect
            if (DisplayDevice != null)
            {
                // The callback checks the state once it runs, if a proxy is still held. Any state
                // other than SessionStarted or StreamStared is reported as UnableStartDisplay.
                DisplayDevice.StartAsync(3000, () =>
                    {
                        if (DisplayDevice != null
                            && DisplayDevice.State != DCDisplayDeviceState.SessionStarted
                            && DisplayDevice.State != DCDisplayDeviceState.StreamStared)
                        {
                            ShowMessage(MessageCode.UnableStartDisplay);
                        }
                    });
            }
        }

        /// <summary>
        /// Together the checks enable Start only in Ready, Stop in SessionStarted or StreamStared,
        /// Play only in SessionStarted and Pause only in StreamStared, so Play and Pause are never
        /// enabled at the same time.
        /// </summary>
        private bool CanStartDisplay(object parameter)
        {
            return DisplayDevice != null && DisplayDevice.State == DCDisplayDeviceState.Ready;
        }
        #endregion

        #region Stop Display command
        public DelegateCommand<object> StopDisplayCommand
        {
            get
            {
                return _stopDisplayCommand;
            }
            private set
            {
                _stopDisplayCommand = value;
            }
        }

        /// <summary>
        /// Stop display.
        /// </summary>
        /// <param name="parameter"></param>
        private void StopDisplay(object parameter)
        {
            // Same clearing as StartDisplay, so only this attempt's outcome is shown.
            ClearMessages();

            // Disconnect
            if (DisplayDevice != null)
            {
                DisplayDevice.StopAsync(3000,
                    () =>
                    {
                        // Ready or the default state counts as stopped, as does a proxy no longer
                        // held. Anything else is reported as UnableStopDisplay.
                        if (DisplayDevice != null
                            && DisplayDevice.State != DCDisplayDeviceState.Ready
                            && DisplayDevice.State != default(DCDisplayDeviceState))
                        {
                            ShowMessage(MessageCode.UnableStopDisplay);
                        }
                    });
            }
        }

        /// <summary>
        /// Stop Display command can execute.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanStopDisplay(object parameter)
        {
            return DisplayDevice != null && (DisplayDevice.State == DCDisplayDeviceState.SessionStarted || DisplayDevice.State == DCDisplayDeviceState.StreamStared);
        }
        #endregion

        #region Play command
        public DelegateCommand<object> PlayCommand
        {
            get
            {
                return _playCommand;
            }
            private set
            {
                _playCommand = value;
            }
        }

        /// <summary>
        /// Play stream.
        /// </summary>
        /// <param name="parameter"></param>
        private void Play(object parameter)
        {
            // The result of StartStream is not read here; any move to StreamStared reaches the
            // commands through the State change handler.
            if (DisplayDevice != null)
            {
                DisplayDevice.StartStream();
            }
        }

        /// <summary>
        /// Play command can execute.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanPlay(object parameter)
        {
            return DisplayDevice != null && DisplayDevice.State == DCDisplayDeviceState.SessionStarted;
        }
        #endregion

        #region Pause command
        public DelegateCommand<object> PauseCommand
        {
            get
            {
                return _pauseCommand;
            }
            private set
            {
                _pauseCommand = value;
            }
        }

        /// <summary>
        /// Pause stream.
        /// </summary>
        /// <param name="parameter"></param>
        private void Pause(object parameter)
        {
            if (DisplayDevice != null)
            {
                // Mirrors Play with StopStream; the commands learn of the resulting state through
                // the State change handler.
                DisplayDevice.StopStream();
            }
        }

        /// <summary>
        /// Pause command can execute.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanPause(object parameter)
        {
            return DisplayDevice != null && DisplayDevice.State == DCDisplayDeviceState.StreamStared;
        }
        #endregion

        #region Properties command
        public DelegateCommand<object> ShowPropertiesCommand
        {
            get
            {
                return _showPropertiesCommand;
            }
            private set
            {
                // Raises a change only when a different command is assigned; the constructor is
                // the only place that assigns it.
                if (_showPropertiesCommand != value)
                {
                    _showPropertiesCommand = value;
                    RaisePropertyChanged("ShowPropertiesCommand");
                }
            }
        }

        /// <summary>
        /// Open device properties window to show current device informations.
        /// </summary>
        /// <param name="parameter"></param>
        private void ShowProperties(object parameter)
        {
            // The window is built once and reused: a new one is built, for the current _device,
            // only while the manager reports IsInvalid, and Show is called in both cases.
            if (_propertiesManager.IsInvalid)
            {
                _propertiesManager.Build<DCDevicePropertiesWindow, DCDevicePropertiesWindowModel>(_device);
            }

            _propertiesManager.Show();
        }

        private bool CanShowProperties(object parameter)
        {
            // Depends only on the device and not on the proxy, and this check is not re-run on
            // state changes.
            return _device != null;
        }
        #endregion

        #region Switch Extended Desktop command
        public DelegateCommand<object> SwitchExtendedDesktopCommand
        {
            get
            {
                return _switchExtendedDesktopCommand;
            }
            private set
            {
                _switchExtendedDesktopCommand = value;
            }
        }

        /// <summary>
        /// Switch to extended desktop.
        /// </summary>
        /// <param name="parameter"></param>
        private void SwitchExtendedDesktop(object parameter)
        {
            // Assigning the system mode is the whole action; the proxy requirement is enforced
            // only by the check.
            SystemDisplay.Mode = SystemDisplayMode.Extended;
        }

        /// <summary>
        /// Switch extended desktop command can execute.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanSwitchExtendedDesktop(object parameter)
        {
            // Needs a proxy and a known mode other than Extended: PrimaryOnly gives true, while
            // Extended or Unknown give false.
            if (_displayDevice == null)
                return false;

            // check whether is already the extended desktop
            var mode = SystemDisplay.Mode;
            return mode != SystemDisplayMode.Extended && mode != SystemDisplayMode.Unknown;
        }
        #endregion

        #region Switch Primary Desktop command
        public DelegateCommand<object> SwitchPrimaryDesktopCommand
        {
            get
            {
                return _switchPrimaryDesktopCommand;
            }
            private set
            {
                _switchPrimaryDesktopCommand = value;
            }
        }

        /// <summary>
        /// Switch to primary desktop.
        /// </summary>
        /// <param name="parameter"></param>
        private void SwitchPrimaryDesktop(object parameter)
        {
            SystemDisplay.Mode = SystemDisplayMode.PrimaryOnly;
        }

        /// <summary>
        /// Switch primary desktop command can execute.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanSwitchPrimaryDesktop(object parameter)
        {
            // Mirrors CanSwitchExtendedDesktop: Extended gives true, while PrimaryOnly or Unknown
            // give false.
            if (_displayDevice == null)
                return false;

            // check whether is already the primary-only desktop
            var mode = SystemDisplay.Mode;
            return mode != SystemDisplayMode.PrimaryOnly && mode != SystemDisplayMode.Unknown;

        }
        #endregion
        #endregion

        #region Public Properties / Messages
        /// <summary>
        /// Always the same instance; watchers see its own collection events as well as the Messages
        /// change raised by ShowMessage and ClearMessages.
        /// </summary>
        public ObservableCollection<Message> Messages
        {
            get
            {
                return _messages;
            }
        }

        /// <summary>
        /// Appends instead of replacing, so several errors can pile up until the next clear.
        /// </summary>
        private void ShowMessage(MessageCode code)
        {
            Message message = new Message()
            {
                Code = code
            };

            _messages.Add(message);
            RaisePropertyChanged("Messages");
        }

        /// <summary>
        /// Raises a Messages change even when the collection was already empty.
        /// </summary>
        private void ClearMessages()
        {
            _messages.Clear();
            RaisePropertyChanged("Messages");
        }
        #endregion

    }
}
