/*
 * Cancels a pending P2P connect when it times out from any of the four registered connecting
 * states. The context goes back to P2PHosted if the connect began while hosted, or to P2PEnabled
 * otherwise, and the wizard then receives a Timeout result for the device.
 */
using System.Xml.Serialization;
using Pritebex.DCWlan;

namespace DirectConnect
{
    /// <summary>
    /// event sent when P2P connect timed out
    /// </summary>
    [DCStateRegistration(DCState.P2PHostedConnecting)]
    [DCStateRegistration(DCState.P2PReinvoking)]
    [DCStateRegistration(DCState.P2PConnecting)]
    [DCStateRegistration(DCState.P2PJoining)]
    public sealed class DCP2PConnectTimeoutEvent : DCEventBase<DCP2PDevice>
    {
        public override void OnEnter(DCP2PDevice device)
        {
            IDCContext context = this.Context;
            // Captured before CancelConnect and GoBack, so the return target reflects the state
            // the timeout arrived in.
            DCState fromState = context.State;

            DCP2PConnectingContext connectingContext = context.GetP2PConnectingContext();
            connectingContext.CancelConnect();

            if (fromState == DCState.P2PHostedConnecting)
            {
                context.GoBack(DCState.P2PHosted);
            }
            else
            {
                context.GoBack(DCState.P2PEnabled);
            }

            // Finally, notify clients that we're done
            DCP2PConnectResult result = new DCP2PConnectResult(device, DCP2PConnectResultState.Timeout);
            context.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
        }
    }
}
