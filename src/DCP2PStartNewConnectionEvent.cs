/*
 * Handles a request to connect to a new peer device from five P2P states. From scanning or
 * listening it first calls GoBack with P2PEnabled, and from connected scanning with P2PConnected;
 * from P2PEnabled or P2PConnected it calls nothing first. In every case it then fires
 * DCWizardConnectSetupEvent with the device.
 */
using Pritebex.Remoting;
using Pritebex.Toolkit;
using Pritebex.DCWlan;

namespace DirectConnect
{
    #region DCP2PStartNewConnectionEvent
    [DCStateRegistration(DCState.P2PEnabled)]
    [DCStateRegistration(DCState.P2PConnected)]
    [DCStateRegistration(DCState.P2PConnectedScanning)]
    [DCStateRegistration(DCState.P2PListening)]
    [DCStateRegistration(DCState.P2PScanning)]
    public sealed class DCP2PStartNewConnectionEvent : DCEventBase<DCP2PDevice>
    {
        public override void OnEnter(DCP2PDevice device)
        {
            IDCContext context = Context;

            DCState state = context.State;
            if (state == DCState.P2PScanning || state == DCState.P2PListening)
            {
                context.GoBack(DCState.P2PEnabled);
            }
            else if (state == DCState.P2PConnectedScanning)
            {
                context.GoBack(DCState.P2PConnected);
            }
            context.FireWizardEvent<DCWizardConnectSetupEvent>(device);
        }
    }
    #endregion
}
