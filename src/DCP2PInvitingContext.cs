/*
 * Stacked state context held while a P2P invitation to a remote device is pending. An optional
 * dispatcher timer fires a timeout event once, and exit stops the timer and releases the context.
 * Reset reports a failed connection to the wizard before the base reset.
 */
using System;
using System.Windows.Threading;
using Pritebex.DCWlan;

namespace DirectConnect
{
    public class DCP2PInvitingContext : DCStackedStateContext
    {
        DispatcherTimer _timeoutTimer;
        IDCContext _dc;

        public DCP2PInvitingContext(IDCContext context, DCP2PDevice device, uint timeout)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("dc");
            }
            if (device == null)
            {
                throw new System.ArgumentNullException("device");
            }

            _dc = context;

            this.RemoteDevice = device;

            // A timeout of 0 disables the timer; otherwise it is in seconds, so 30 gives a
            // 30-second wait.
            if (timeout > 0)
            {
                _timeoutTimer = new DispatcherTimer();
                _timeoutTimer.Interval = TimeSpan.FromSeconds(timeout);
                _timeoutTimer.Tick += this.OnTimeoutTimerTick;
                _timeoutTimer.Start();
            }
        }

        /// <summary>
        /// One-shot: the handler unhooks and stops the timer first, then fires the timeout event
        /// with the context beneath this one.
        /// </summary>
        void OnTimeoutTimerTick(object sender, EventArgs e)
        {
            _timeoutTimer.Tick -= this.OnTimeoutTimerTick;
            _timeoutTimer.Stop();
            _timeoutTimer = null;

            _dc.FireEvent<DCP2PInvitePeerTimeoutEvent>(this.Peek());
        }

        public DCP2PDevice RemoteDevice { get; private set; }

        public override void OnExit()
        {
            if (_timeoutTimer != null)
            {
                _timeoutTimer.Stop();
                _timeoutTimer.Tick -= this.OnTimeoutTimerTick;
                _timeoutTimer = null;
            }
            _dc = null;
            base.OnExit();
        }

        /// <summary>
        /// The wizard is told the connection to RemoteDevice failed before the base reset runs.
        /// </summary>
        public override void ResetAsync(Action callback)
        {
            var result = new DCP2PConnectResult(this.RemoteDevice, DCP2PConnectResultState.Failed);
            _dc.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
            base.ResetAsync(callback);
        }
    }
}
