/*
 * Handles a reconnect that a peer asked for, in the enabled, scanning or listening state. It first
 * steps back to P2PEnabled if needed, tells the P2P interface to accept, enters P2PConnecting with
 * a new connecting context, then tells the wizard the connect has started.
 */
using Pritebex.DCWlan;

namespace DirectConnect
{
    [DCStateRegistration(DCState.P2PEnabled)]
    [DCStateRegistration(DCState.P2PScanning)]
    [DCStateRegistration(DCState.P2PListening)]
    public sealed class DCP2PAcceptReconnectEvent : DCEventBase<DCP2PDevice>
    {
        /// <summary>
        /// Passed to the connecting context as its time limit.
        /// </summary>
        private const uint MAX_CONNECT_TIME = 120;

        public override void OnEnter(DCP2PDevice device)
        {
            IDCContext context = this.Context;
            DCState state = context.State;
            // Scanning and listening are left first, so their timers do not outlive the request.
            if (state == DCState.P2PScanning || state == DCState.P2PListening)
            {
                context.GoBack(DCState.P2PEnabled);
            }

            //Start Reconnect
            DCP2PVInterface p2PVInterface = context.P2PVInterface;

            // Accepted before the state change, so the connecting context is created after the
            // accept has been issued.
            p2PVInterface.AcceptReconnect(device);

            DCP2PConnectingContext ctx = new DCP2PConnectingContext(context, device, null, MAX_CONNECT_TIME);
            context.GoTo(DCState.P2PConnecting, ctx);
            context.FireWizardEvent<DCWizardConnectStartedEvent>();
        }
    }
}
