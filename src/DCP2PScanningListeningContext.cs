namespace DirectConnect
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Threading;
    using Pritebex.DCWlan;

    /// <summary>
    /// A class represents a scanning or listening session.
    /// </summary>
    public class DCP2PScanningListeningContext : DCStackedStateContext
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DCP2PScanningListeningContext"/> class.
        /// </summary>
        /// <param name="dc">The DC context.</param>
        /// <param name="p2pVInterface">The P2P virtual interface.</param>
        /// <param name="timeout">The scan timeout(in seconds).</param>
        public DCP2PScanningListeningContext(IDCContext dc, DCP2PVInterface p2pVInterface, uint timeout)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            if (p2pVInterface == null)
            {
                throw new ArgumentNullException("p2pVInterface");
            }

            this._dc = dc;
            this._p2pVInterface = p2pVInterface;
            // A zero timeout means the session has no time limit and no timer is created.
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
        /// Gets the discovered devices.
        /// </summary>
        public ReadOnlyObservableCollection<DCP2PDevice> Devices
        {
            get
            {
                // Returns the interface's live peer collection, so the list updates as devices are
                // found.
                return this._p2pVInterface.peers;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a new P2P device is discovered.
        /// </summary>
        public event DCP2PDeviceDiscoveredHandler DeviceDiscovered;

        #endregion

        #region Lifecycle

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

            // Discovery must stop before the interface reference is cleared; afterwards this
            // context cannot be reused.
            this._p2pVInterface.StopDiscovery();
            this._dc = null;
            this._p2pVInterface = null;
            // Clearing the event drops subscribers so they are not kept alive by this context.
            this.DeviceDiscovered = null;
            base.OnExit();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Raises the <see cref="DeviceDiscovered"/> event.
        /// </summary>
        /// <param name="device">The discovered device.</param>
        public void OnDeviceDiscovered(DCP2PDevice device)
        {
            // Copying to a local keeps the handler from becoming null between the check and the
            // call.
            var ehandler = this.DeviceDiscovered;
            if (ehandler != null)
            {
                ehandler(this, device);
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Handles the event when the time is out.
        /// </summary>
        /// <param name="sender">The timer.</param>
        /// <param name="e">The event args.</param>
        private void OnTimeoutTimerTick(object sender, EventArgs e)
        {
            // The timer is single-shot: it is detached and cleared before the timeout event fires,
            // so OnExit does not stop it a second time.
            this._timeoutTimer.Tick -= OnTimeoutTimerTick;
            this._timeoutTimer.Stop();
            this._timeoutTimer = null;

            this._dc.FireEvent<DCP2PScanListenTimeoutEvent>();
        }

        private DispatcherTimer _timeoutTimer;
        private IDCContext _dc;
        private DCP2PVInterface _p2pVInterface;

        #endregion
    }
}
