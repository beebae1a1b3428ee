/*
 * Starts a reconnect to a known P2P device from the enabled, scanning or listening state. It steps
 * back to P2PEnabled first, then asks the P2P interface for a profile. An empty SSID means
 * failure: the device leaves the reconnectable list, and the wizard gets a Failed completion with
 * no state change. Otherwise it enters P2PReinvoking with a connecting context that carries the
 * profile, then announces the start.
 */
using Pritebex.DCWlan;

namespace DirectConnect
{
    [DCStateRegistration(DCState.P2PEnabled)]
    [DCStateRegistration(DCState.P2PScanning)]
    [DCStateRegistration(DCState.P2PListening)]
    public sealed class DCP2PReconnectEvent : DCEventBase<DCP2PDevice>
    {
        private const uint MAX_RECONNECT_TIME = 120;
        public override void OnEnter(DCP2PDevice device)
        {
            IDCContext context = this.Context;
            DCState state = context.State;
            // Scanning and listening are left first, as in the accept event, so their timers do
            // not outlive the request.
            if (state == DCState.P2PScanning || state == DCState.P2PListening)
            {
                context.GoBack(DCState.P2PEnabled);
            }

            //Start Reconnect
            DCP2PVInterface p2PVInterface = context.P2PVInterface;
            // The returned profile's ssid decides the branch below.
            P2PProfile profile = p2PVInterface.Reconnect(device);

            if (string.IsNullOrEmpty(profile.ssid))
            {
                //Should be false, because p2pvinterface.reconnect will use the ssid from the device.
                context.RemoveReconnectable(device);
                DCP2PConnectResult result = new DCP2PConnectResult(device, DCP2PConnectResultState.Failed);
                context.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
            }
            else
            {
                // Unlike the accept path, the profile is passed along and the target state is
                // P2PReinvoking, not P2PConnecting.
                DCP2PConnectingContext ctx = new DCP2PConnectingContext(context, device, null, MAX_RECONNECT_TIME, profile);
                context.GoTo(DCState.P2PReinvoking, ctx);
                context.FireWizardEvent<DCWizardConnectStartedEvent>();
            }
        }
    }
}
