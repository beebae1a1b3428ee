namespace DirectConnect
{
    using System;
    using Pritebex.DCWlan;
    using System.Windows.Threading;
    using System.Net.Sockets;

    /// <summary>
    /// A class represents a connecting session.
    /// </summary>
    public class DCP2PConnectingContext : DCStackedStateContext
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DCP2PConnectingContext"/> class.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <param name="remoteDevice">The remote device.</param>
        /// <param name="pin">The enter pin.</param>
        /// <param name="timeout">The enter pin timeout(in seconds).</param>
        internal DCP2PConnectingContext(
                        IDCContext dc, 
                        DCP2PDevice remoteDevice,
                        string pin,
                        uint timeout)
            : this(dc, remoteDevice, pin, timeout, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DCP2PConnectingContext"/> class.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <param name="remoteDevice">The remote device.</param>
        /// <param name="pin">The enter pin.</param>
        /// <param name="timeout">The enter pin timeout(in seconds).</param>
        /// <param name="pendingPersistP2PProfile">The P2P profile pending to be persisted.</param>
        internal DCP2PConnectingContext(
                        IDCContext dc, 
                        DCP2PDevice remoteDevice,
                        string pin,
                        uint timeout, 
                        P2PProfile? pendingPersistP2PProfile)
        {
            // The exception names "context" although the parameter is dc.
            if (dc == null)
            {
                throw new ArgumentNullException("context");
            }

            this._dc = dc;
            this._pendingPersistP2PProfile = pendingPersistP2PProfile;

            this.RemoteDevice = remoteDevice;
            this.Pin = pin;

            // Zero means no connect timeout.
            if (timeout > 0)
            {
                this._timeoutTimer = new DispatcherTimer();
                this._timeoutTimer.Interval = TimeSpan.FromSeconds(timeout);
                this._timeoutTimer.Tick += OnTimeoutTimerTick;
                this._timeoutTimer.Start();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the remote device.
        /// </summary>
        public DCP2PDevice RemoteDevice
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the enter PIN.
        /// </summary>
        public string Pin
        {
            get;
            private set;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Starts the pending persist group.
        /// </summary>
        /// <returns>True if the operation succeeds.</returns>
        public bool StartPendingPersistGroup()
        {
            // Callers must check for a pending profile first; the profile is consumed whether the
            // start succeeds or fails.
            if (!this._pendingPersistP2PProfile.HasValue)
            {
                throw new InvalidOperationException("There is no pending persist P2P profile.");
            }

            var p2pVInterface = this._dc.P2PVInterface;
            var ret = p2pVInterface.StartPersistedGroup(this._pendingPersistP2PProfile.Value);
            this._pendingPersistP2PProfile = null;
            return ret;
        }

        /// <summary>
        /// Cancels connecting.
        /// </summary>
        public void CancelConnect()
        {
            if (this._timeoutTimer != null)
            {
                this._timeoutTimer.Stop();
                this._timeoutTimer.Tick -= OnTimeoutTimerTick;
                this._timeoutTimer = null;
            }

            // Throws if called after OnExit, because _dc is then null.
            this._dc.P2PVInterface.CancelConnecting();
        }
        #endregion

        #region Lifecycle

        /// <summary>
        /// Occurs when connecting timeout.
        /// </summary>
        /// <param name="sender">The timer.</param>
        /// <param name="e">The event args.</param>
        private void OnTimeoutTimerTick(object sender, EventArgs e)
        {
            // One-shot: the timer is dropped before the timeout event so later cancel or exit
            // calls find no timer.
            this._timeoutTimer.Stop();
            this._timeoutTimer.Tick -= OnTimeoutTimerTick;
            this._timeoutTimer = null;

            this._dc.FireEvent<DCP2PConnectTimeoutEvent>(this.RemoteDevice);
        }

        /// <summary>
        /// Occurs when the state context is exiting.
        /// </summary>
        public override void OnExit()
        {
            if (this._timeoutTimer != null)
            {
                this._timeoutTimer.Stop();
                this._timeoutTimer.Tick -= OnTimeoutTimerTick;
                this._timeoutTimer = null;
            }

            this._pendingPersistP2PProfile = null;
            this._dc = null;
            base.OnExit();
        }

        /// <summary>
        /// Resets asynchronously.
        /// </summary>
        /// <param name="callback">The action to run on completed.</param>
        public override void ResetAsync(Action callback)
        {
            // Order matters: connecting is cancelled, then the wizard is told the attempt failed,
            // and only then does the nested context reset.
            this.CancelConnect();
            var result = new DCP2PConnectResult(this.RemoteDevice, DCP2PConnectResultState.Failed);
            this._dc.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
            base.ResetAsync(callback);
        }
        #endregion

        #region Private Members

        private DispatcherTimer _timeoutTimer;
        private IDCContext _dc;
        private P2PProfile? _pendingPersistP2PProfile;

        #endregion
    }
}
