using Pritebex.DCWlan;

namespace DirectConnect
{
    /// <summary>
    /// Event to request scanning
    /// </summary>
    [DCStateRegistration(DCState.P2PEnabled)]
    [DCStateRegistration(DCState.P2PConnected)]
    [DCStateRegistration(DCState.P2PListening)]
    [DCStateRegistration(DCState.P2PHosted)]
    public sealed class DCP2PScanEvent : DCEventBase<uint>
    {
        public override void OnEnter(uint timeout)
        {
            IDCContext context = this.Context;
            DCP2PVInterface csrP2PVInterface = context.P2PVInterface;
            DCState fromState = context.State;

            // Listening is left first so the scan starts from Enabled, as with connect.
            if (fromState == DCState.P2PListening)
            {
                context.GoBack(DCState.P2PEnabled);
            }

            // notify wizard
            context.FireWizardEvent<DCWizardDiscoveryStartingEvent>();

            // (Re)start the service query
            // NOTE: The ssdp:all query is used here to force the driver to run a query. If 
            // this is not used then discovery based on only ASCII queries is required.
            csrP2PVInterface.EnableServiceDiscovery(DCP2PVInterface.P2PServiceType.VendorSpecific, "ssdp:all");

            // Flush all exisiting discoveries. The call to FlushDeviceList() only flushes device list.
            csrP2PVInterface.FlushDeviceList();

            // A zero timeout starts discovery with no timeout argument.
            if (timeout > 0)
            {
                csrP2PVInterface.StartDiscovery(timeout, DCP2PVInterface.P2PDiscoveryType.Default);
            }
            else
            {
                csrP2PVInterface.StartDiscovery();
            }

            DCP2PScanningListeningContext scanningContext = new DCP2PScanningListeningContext(context, csrP2PVInterface, timeout);
            // Connected and Hosted keep their own scanning states so the matching state is
            // returned to after the scan.
            if (fromState == DCState.P2PConnected)
            {
                context.GoTo(DCState.P2PConnectedScanning, scanningContext);
            }
            else if (fromState == DCState.P2PHosted)
            {
                context.GoTo(DCState.P2PHostedScanning, scanningContext);
            }
            else
            {
                context.GoTo(DCState.P2PScanning, scanningContext);
            }
        }
    }

    /// <summary>
    /// Event to request listening
    /// </summary>
    [DCStateRegistration(DCState.P2PEnabled)]
    public sealed class DCP2PListenEvent : DCEventBase<uint>
    {
        public override void OnEnter(uint timeout)
        {
            IDCContext context = this.Context;
            DCP2PVInterface csrP2PVInterface = context.P2PVInterface;
            DCState fromState = context.State;

            // notify wizard
            context.FireWizardEvent<DCWizardStartListeningEvent>();

            // Zero means the default of 300 here; unlike scanning, listening always gets a
            // timeout.
            if (timeout == 0)
            {
                timeout = 300;
            }
            csrP2PVInterface.StartListen(timeout);

            // The context stores the actual timeout, so 300 is stored when 0 was passed.
            DCP2PScanningListeningContext listenContext = new DCP2PScanningListeningContext(context, csrP2PVInterface, timeout);
            context.GoTo(DCState.P2PListening, listenContext);
        }
    }
}
