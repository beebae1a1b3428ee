/*
 * Declares the wizard's event types as empty sealed subclasses of DCWizardEvent, each closed over
 * the payload type it stands for, plus two payload classes. Each closed class is its own
 * dictionary key in the aggregator, so every event here gets a separate subscriber list.
 */
using Pritebex.DCWlan;

namespace DirectConnect
{
    public sealed class DCWizardDisplayEnabledEvent : DCWizardEvent<Nil>
    {
    }

    public sealed class DCWizardDiscoveryStartingEvent : DCWizardEvent<Nil>
    {
    }

    public sealed class DCWizardDisconnectingEvent : DCWizardEvent<Nil>
    {
    }

    public sealed class DCWizardStartListeningEvent : DCWizardEvent<Nil>
    {
    }

    public sealed class DCWizardConnectStartedEvent : DCWizardEvent<Nil>
    {
    }

    public sealed class DCWizardConnectEnterPinEvent : DCWizardEvent<DCP2PDevice>
    {
    }

    public sealed class DCWizardConnectSetupEvent : DCWizardEvent<DCP2PDevice>
    {
    }

    public sealed class DCWizardConnectInvitedEvent : DCWizardEvent<DCP2PDevice> {
    }

    public sealed class DCWizardConnectRequestEvent : DCWizardEvent<DCP2PConnectionRequestArgs>
    {
    }
    public sealed class DCWizardConnectCompletedEvent : DCWizardEvent<DCP2PConnectResult>
    {
    }

    public sealed class DCWizardHostProfileSavedEvent : DCWizardEvent<DCHostProfile>
    {
    }

    /// <summary>
    /// Bundles a connection request with its kind; both are set once in the constructor and
    /// read-only to other code.
    /// </summary>
    public class DCP2PConnectionRequestArgs
    {
        public DCP2PConnectionRequestArgs(DCP2PConnectionRequest request, DCP2PConnectionRequestType type)
        {
            Request = request;
            RequestType = type;
        }

        public DCP2PConnectionRequest Request { get; private set; }
        public DCP2PConnectionRequestType RequestType { get; private set; }
    }

    /// <summary>
    /// Pairs the remote device with the outcome of a connect attempt, both fixed at construction.
    /// </summary>
    public class DCP2PConnectResult
    {
        public DCP2PConnectResult(DCP2PDevice device, DCP2PConnectResultState state)
        {
            RemoteDevice = device;
            ResultState = state;
        }

        public DCP2PDevice RemoteDevice { get; private set; }
        public DCP2PConnectResultState ResultState { get; private set; }
    }
}
