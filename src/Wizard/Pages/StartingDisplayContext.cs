/*
 * Drives one peer device's display toward a running stream and reports the outcome through
 * StartDisplayCompleted. The constructor resolves the device's display proxy, follows
 * DevicesChanged to re-resolve it and, for a positive timeout, starts a dispatcher timer.
 * StartDisplay acts on the proxy's current state, and later State changes from the proxy continue
 * the sequence; the timer, a missing proxy and failed calls report error statuses. Completions are
 * posted to the raising thread's synchronization context when there is one. Clear stops the timer
 * and detaches the handlers.
 */
using System;
using System.Threading;
using Pritebex.DCWlan;
using Pritebex.Remoting;
using Pritebex.Toolkit;

namespace DirectConnect.Wizard.Pages
{
    /// <summary>
    /// StartingDisplayContext.
    /// </summary>
    public sealed class StartingDisplayContext
    {
        /// <summary>
        /// Initialize StartingDisplayContext with device.
        /// </summary>
        public StartingDisplayContext(DCP2PDevice device, double timeout)
        {
            // A null device throws before any subscription or timer is created, so a failed
            // construction leaves nothing attached.
            if (device == null)
                throw new ArgumentNullException("device");

            RemoteDevice = device;

            IDCDisplayContext context = ServiceLocator.GetInstance<IDCDisplayContext>();
            DisplayDevice = context.GetDisplayProxy(RemoteDevice);
            context.DevicesChanged += DCDisplayContext_DevicesChanged;

            // A timeout of zero or less creates no timer, so only the proxy can end the attempt;
            // e.g. 60.0 gives a 60-second interval, after which TimeoutTimer_Tick reports Timeout.
            if (timeout > 0)
            {
                _timeoutTimer = new System.Windows.Threading.DispatcherTimer();
                _timeoutTimer.Interval = TimeSpan.FromSeconds(timeout);
                _timeoutTimer.Tick += TimeoutTimer_Tick;
                _timeoutTimer.Start();
            }
        }

        /// <summary>
        /// Start display.
        /// </summary>
        public void StartDisplay()
        {
            IDCDisplayDeviceProxy displayDevice = DisplayDevice;
            if (displayDevice == null)
            {
                RaiseStartDisplayCompleted(StartDisplayStatus.Failed);
                return;
            }

            DCDisplayDeviceState state = displayDevice.State;
            // Each state gets its next step: Ready starts a session, SessionStarted starts the
            // stream, StreamStared already counts as playing. A false return reports SessionFailed
            // or PlayFailed; a true one reports nothing here and waits for the proxy's State
            // change. Any other state does nothing and is left to a later State change or the
            // timeout.
            switch (state)
            {
                case DCDisplayDeviceState.Ready:
                    if (!displayDevice.StartSession())
                    {
                        RaiseStartDisplayCompleted(StartDisplayStatus.SessionFailed);
                    }
                    break;
                case DCDisplayDeviceState.SessionStarted:
                    if (!displayDevice.StartStream())
                    {
                        RaiseStartDisplayCompleted(StartDisplayStatus.PlayFailed);
                    }
                    break;
                case DCDisplayDeviceState.StreamStared:
                    RaiseStartDisplayCompleted(StartDisplayStatus.Playing);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clear display context.
        /// </summary>
        public void Clear()
        {
            // A second call finds no timer to stop.
            if (_timeoutTimer != null)
            {
                _timeoutTimer.Tick -= TimeoutTimer_Tick;
                _timeoutTimer.Stop();
                _timeoutTimer = null;
            }

            IDCDisplayContext context = ServiceLocator.GetInstance<IDCDisplayContext>();
            context.DevicesChanged -= DCDisplayContext_DevicesChanged;

            // Dropping the proxy unhooks its State handler, so its later changes raise no
            // completion; StartDisplayCompleted subscribers are left in place.
            DisplayDevice = null;
        }

        /// <summary>
        /// The RemoteDevice.
        /// </summary>
        public DCP2PDevice RemoteDevice
        {
            get;
            private set;
        }

        #region DisplayDevice
        private IDCDisplayDeviceProxy _displayDevice;


        /// <summary>
        /// Moves the State subscription with the proxy; assigning the same proxy again keeps the
        /// existing subscription without adding a second one.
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
                        _displayDevice.PropertyChanged -= DisplayDevice_PropertyChanged;
                    }

                    _displayDevice = value;

                    if (_displayDevice != null)
                    {
                        _displayDevice.PropertyChanged += DisplayDevice_PropertyChanged;
                    }
                }
            }
        }
        #endregion

        #region Handle Timeout timer
        /// <summary>
        /// Null when no timeout was requested, after the tick has fired and after Clear; the null
        /// check in Clear relies on this.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _timeoutTimer;

        /// <summary>
        /// Fires once: the handler detaches and stops the timer itself and drops the proxy before
        /// reporting Timeout, so the dropped proxy's later State changes raise nothing.
        /// </summary>
        private void TimeoutTimer_Tick(object sender, EventArgs e)
        {
            _timeoutTimer.Tick -= TimeoutTimer_Tick;
            _timeoutTimer.Stop();
            _timeoutTimer = null;
            DisplayDevice = null;
            RaiseStartDisplayCompleted(StartDisplayStatus.Timeout);
        }
        #endregion

        #region Handle DCDisplayContext events
        /// <summary>
        /// Re-resolves the proxy for RemoteDevice on every device change. A null result reports
        /// Failed, while a new proxy only gets its State handler and is not driven until its next
        /// State change.
        /// </summary>
        private void DCDisplayContext_DevicesChanged(object sender, DCDisplayContextDeviceChangedEventArgs e)
        {
            IDCDisplayContext displayContext = (IDCDisplayContext)sender;

            DisplayDevice = displayContext.GetDisplayProxy(RemoteDevice);
            if (DisplayDevice == null)
            {
                RaiseStartDisplayCompleted(StartDisplayStatus.Failed);
            }
        }
        #endregion

        #region Handle DisplayDevice events / property changed event
        private void DisplayDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                OnDisplayDeviceStateChanged((IDCDisplayDeviceProxy)sender);
            }
        }

        /// <summary>
        /// Unlike StartDisplay, SessionStarted here is reported as a completion rather than
        /// starting the stream. Example: StartDisplay on a Ready proxy calls StartSession, which
        /// returns true; if the State then becomes SessionStarted, this method reports
        /// SessionStarted, which ConnectStartDisplayWizard maps to DisplaySessionReady.
        /// </summary>
        private void OnDisplayDeviceStateChanged(IDCDisplayDeviceProxy device)
        {
            DCDisplayDeviceState state = device.State;

            Logging.Info("StartingDisplayContext: Display device state {0}.", state);

            switch (state)
            {
                case DCDisplayDeviceState.Ready:
                    if (!device.StartSession())
                        RaiseStartDisplayCompleted(StartDisplayStatus.SessionFailed);
                    break;
                case DCDisplayDeviceState.SessionStarted:
                    RaiseStartDisplayCompleted(StartDisplayStatus.SessionStarted);
                    break;
                case DCDisplayDeviceState.StreamStared:
                    RaiseStartDisplayCompleted(StartDisplayStatus.Playing);
                    break;
                default:
                    Logging.Info("StartingDisplayContext: Display device state {0} not processed.", state);
                    break;
            }
        }
        #endregion Handle DisplayDevice events / property changed event

        #region StartDisplayCompleted event
        /// <summary>
        /// Can be raised more than once for one attempt, e.g. SessionStarted and later Playing when
        /// the stream starts.
        /// </summary>
        public event StartDisplayCompletedEventHandler StartDisplayCompleted = null;

        private void RaiseStartDisplayCompleted(StartDisplayStatus status)
        {
            // The context is read on the raising thread; when one exists, such as on a dispatcher
            // thread, the handlers run later through Post instead of inside the current call, and
            // with none they run at once on the raising thread. The status travels as Post's state
            // object.
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(new SendOrPostCallback(s =>
                {
                    OnRaiseStartDisplayCompleted((StartDisplayStatus)s);
                }), status);
            }
            else
            {
                OnRaiseStartDisplayCompleted(status);
            }
        }

        private void OnRaiseStartDisplayCompleted(StartDisplayStatus status)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value
            // even if a handler is removed in between.
            StartDisplayCompletedEventHandler handler = StartDisplayCompleted;
            if (handler != null)
            {
                handler(this, new StartDisplayCompletedEventArgs(status));
            }
        }
        #endregion StartDisplayCompleted event
    }
}
