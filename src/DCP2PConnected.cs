/*
 * Event handlers for the peer-to-peer connection state machine. Each sealed class reacts to one
 * event in OnEnter, and its DCStateRegistration attributes name the states it is registered for.
 * Handlers read the current state and its state context through IDCContext and move with GoTo or
 * GoBack. They report connect outcomes to the wizard as a DCP2PConnectResult of Success, Failed or
 * Timeout. A handler that reports reads the remote device from the state context before going
 * back, while that context is still the current one. Several handlers chain by firing
 * DCP2PCancelConnectingEvent to leave a connecting state.
 */
using System;
using Pritebex.DCWlan;
using Pritebex.Toolkit;
using System.Threading;

namespace DirectConnect
{
    [DCStateRegistration(DCState.P2PReinvoking)]
    [DCStateRegistration(DCState.P2PJoining)]
    [DCStateRegistration(DCState.P2PConnecting)]
    public sealed class DCConnectedToNetworkEvent : DCEventBase<Nil>
    {
        public override void OnEnter(Nil payload)
        {
        }
    }

    [DCStateRegistration(DCState.P2PConnected)]
    [DCStateRegistration(DCState.P2PJoining)]
    [DCStateRegistration(DCState.P2PDisconnecting)]
    [DCStateRegistration(DCState.P2PConnectedScanning)]
    [DCStateRegistration(DCState.P2PConnecting)]
    public sealed class DCDisconnectedFromNetworkEvent : DCEventBase<Nil>
    {
        public override void OnEnter(Nil payload)
        {
            IDCContext dcContext = this.Context;
            DCState state = dcContext.State;

            // A disconnect while scanning first steps back to P2PConnected and re-reads the state,
            // so the P2PConnected branch below tears the link down.
            if (state == DCState.P2PConnectedScanning)
            {
                dcContext.GoBack(DCState.P2PConnected);
                state = dcContext.State;
            }

            if (state == DCState.P2PConnected)
            {
                DCP2PConnectedContext connectedContext = dcContext.GetP2PConnectedContext();
                // P2PEnabled is entered only from the completion callback, after the asynchronous
                // disconnect has finished.
                connectedContext.DisconnectAsync( () => { dcContext.GoTo(DCState.P2PEnabled); } );
            }
            else if (state == DCState.P2PDisconnecting)
            {
                DCP2PConnectedContext connectedContext = dcContext.GetP2PConnectedContext();
                // When already disconnecting, the connection is reset instead of disconnected
                // again, and P2PEnabled is entered in the callback.
                connectedContext.TryResetAsync( () => { dcContext.GoTo(DCState.P2PEnabled); } );
            }
            else
            {
                // The remaining registered states, P2PJoining and P2PConnecting, are still
                // mid-connect; the null check skips the cancel and the wizard report when no
                // connecting context is returned.
                DCP2PConnectingContext connectingContext = dcContext.GetP2PConnectingContext();
                if (connectingContext != null)
                {
                    // The device is captured before the cancel event, whose handler goes back to
                    // P2PEnabled, so the Failed result can still name it.
                    DCP2PDevice device = connectingContext.RemoteDevice;
                    dcContext.FireEvent<DCP2PCancelConnectingEvent>();

                    DCP2PConnectResult result = new DCP2PConnectResult(device, DCP2PConnectResultState.Failed);
                    dcContext.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
                }

                // Entered whether or not a connecting context existed.
                dcContext.GoTo(DCState.P2PEnabled);
            }
        }
    }

    [DCStateRegistration(DCState.P2PHostedScanning)]
    [DCStateRegistration(DCState.P2PHosted)]
    [DCStateRegistration(DCState.P2PHostedConnecting)]
    [DCStateRegistration(DCState.P2PInviting)]
    [DCStateRegistration(DCState.P2PDisconnecting)]
    [DCStateRegistration(DCState.P2PConnected)]
    [DCStateRegistration(DCState.P2PConnectedScanning)]
    public sealed class DCDeviceLeftEvent : DCEventBase<String>
    {
        public override void OnEnter(String deviceAddress)
        {
            // The departing peer's address goes to the connected context in every registered
            // state, and no state change happens here.
            DCP2PConnectedContext connectedContext = this.Context.GetP2PConnectedContext();
            connectedContext.OnDeviceLeft(deviceAddress);
        }
    }

    [DCStateRegistration(DCState.P2PHostedConnecting)]
    [DCStateRegistration(DCState.P2PHosted)]
    [DCStateRegistration(DCState.P2PConnected)]
    [DCStateRegistration(DCState.P2PInviting)]
    [DCStateRegistration(DCState.P2PDisconnecting)]
    [DCStateRegistration(DCState.P2PHostedScanning)]
    [DCStateRegistration(DCState.P2PConnectedScanning)]
    public sealed class DCDeviceAuthenticatedEvent : DCEventBase<String>
    {
        public override void OnEnter(String deviceAddress)
        {
            IDCContext dcContext = this.Context;
            DCP2PConnectedContext connectedContext = dcContext.GetP2PConnectedContext();
            // The authentication is recorded first, in every registered state; only a pending
            // host-side connect or invitation is also completed below.
            connectedContext.OnDeviceAuthenticated(deviceAddress);

            DCState state = dcContext.State;

            // In P2PHostedConnecting the peer being connected has authenticated, so the device is
            // read, the state goes back to P2PHosted and the wizard gets a Success result.
            if (state == DCState.P2PHostedConnecting)
            {
                // Read before GoBack leaves the connecting state.
                DCP2PConnectingContext connectingContext = dcContext.GetStateContext<DCP2PConnectingContext>();
                DCP2PDevice device = connectingContext.RemoteDevice;

                dcContext.GoBack(DCState.P2PHosted);

                DCP2PConnectResult result = new DCP2PConnectResult(device, DCP2PConnectResultState.Success);
                dcContext.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
            }
            else if (state == DCState.P2PInviting)
            {
                // An invited peer completes the same way: back to P2PHosted, then Success for that
                // device.
                DCP2PInvitingContext invitingContext = dcContext.GetStateContext<DCP2PInvitingContext>();
                DCP2PDevice device = invitingContext.RemoteDevice;

                dcContext.GoBack(DCState.P2PHosted);

                DCP2PConnectResult result = new DCP2PConnectResult(device, DCP2PConnectResultState.Success);
                dcContext.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
            }
        }
    }

    [DCStateRegistration(DCState.P2PConnecting)]
    [DCStateRegistration(DCState.P2PHostedConnecting)]
    [DCStateRegistration(DCState.P2PJoining)]
    [DCStateRegistration(DCState.P2PReinvoking)]
    public sealed class DCP2PCancelConnectingEvent : DCEventBase<Nil>
    {
        public override void OnEnter(Nil payload)
        {
            IDCContext dcContext = this.Context;
            // The connecting context is taken as the current state context, so this handler relies
            // on running in one of its four registered connecting states.
            DCP2PConnectingContext connectingContext = dcContext.GetStateContext<DCP2PConnectingContext>();

            // The device is dropped from the reconnectable set only if it is in it.
            if (dcContext.IsReconnectable(connectingContext.RemoteDevice))
            {
                dcContext.RemoveReconnectable(connectingContext.RemoteDevice);
            }

            // The connect is cancelled before the state change, while its context is still
            // current.
            connectingContext.CancelConnect();

            DCState state = dcContext.State;
            // Cancelling a host-side connect returns to P2PHosted; P2PConnecting, P2PJoining and
            // P2PReinvoking return to P2PEnabled.
            if (state == DCState.P2PHostedConnecting)
            {
                dcContext.GoBack(DCState.P2PHosted);
            }
            else
            {
                dcContext.GoBack(DCState.P2PEnabled);
            }
        }
    }

    [DCStateRegistration(DCState.P2PJoining)]
    [DCStateRegistration(DCState.P2PConnecting)]
    public sealed class DCP2PConnectCompletedEvent : DCEventBase<DCP2PVInterface.P2PConnectionResult>
    {
        public override void OnEnter(DCP2PVInterface.P2PConnectionResult error)
        {
            // Only failure is handled here; CommandExecuteOk leaves the state unchanged.
            if (error != DCP2PVInterface.P2PConnectionResult.CommandExecuteOk)
            {
                // connecting failed
                IDCContext dcContext = this.Context;
                DCP2PConnectingContext connectingContext = dcContext.GetStateContext<DCP2PConnectingContext>();
                DCP2PDevice device = connectingContext.RemoteDevice;
                 
                // The device is read before GoBack, and the Failed result is sent to the wizard
                // afterwards.
                dcContext.GoBack(DCState.P2PEnabled);

                DCP2PConnectResult result = new DCP2PConnectResult(device, DCP2PConnectResultState.Failed);
                dcContext.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
            }
        }
    }

    [DCStateRegistration(DCState.P2PConnected)]
    [DCStateRegistration(DCState.P2PHosted)]
    [DCStateRegistration(DCState.P2PHostedScanning)]
    [DCStateRegistration(DCState.P2PConnectedScanning)]
    public sealed class DCP2PDisconnectEvent : DCEventBase<Nil>
    {
        public override void OnEnter(Nil payload)
        {
            IDCContext dcContext = this.Context;

            DCState state = dcContext.State;

            // The scanning sub-states step back to their base state first, so the disconnect runs
            // from P2PHosted or P2PConnected.
            if (state == DCState.P2PHostedScanning)
            {
                dcContext.GoBack(DCState.P2PHosted);
            }
            else if (state == DCState.P2PConnectedScanning)
            {
                dcContext.GoBack(DCState.P2PConnected);
            }

            DCP2PConnectedContext connectedContext = dcContext.GetP2PConnectedContext();
            // No callback is passed, so unlike DCDisconnectedFromNetworkEvent no state change is
            // requested when the disconnect finishes.
            connectedContext.DisconnectAsync(null);
        }
    }

    [DCStateRegistration(DCState.P2PReinvoking)]
    [DCStateRegistration(DCState.P2PInviting)]
    public sealed class DCP2PInvitationResultEvent : DCEventBase<DCP2PVInterface.P2PInvitationResult>
    {
        public override void OnEnter(DCP2PVInterface.P2PInvitationResult result)
        {
            IDCContext dcContext = this.Context;

            // Reinvoking and inviting treat the same results differently: a failed reinvoke
            // cancels the connect, and a failed invite returns to P2PHosted. Results not listed in
            // a switch cause no action.
            if (dcContext.State == DCState.P2PReinvoking)
            {
                switch (result)
                {
                    // If the device is not found, there is no reply in time or a send error
                    // occurs, the reinvoke ends: the cancel event goes back to P2PEnabled and the
                    // wizard gets Failed.
                    case DCP2PVInterface.P2PInvitationResult.DeviceNotFound:
                    case DCP2PVInterface.P2PInvitationResult.NoResultInTime:
                    case DCP2PVInterface.P2PInvitationResult.SendExceptionOccur:
                        DCP2PConnectingContext connectingContext = dcContext.GetStateContext<DCP2PConnectingContext>();
                        DCP2PDevice device = connectingContext.RemoteDevice;

                        dcContext.FireEvent<DCP2PCancelConnectingEvent>();

                        DCP2PConnectResult connectResult = new DCP2PConnectResult(device, DCP2PConnectResultState.Failed);
                        dcContext.FireWizardEvent<DCWizardConnectCompletedEvent>(connectResult);
                        break;

                    case DCP2PVInterface.P2PInvitationResult.UnknownGroup:
                        // An unknown group does not fail the connect. connectingContext is
                        // declared in the case above and shares the switch block's scope, so it is
                        // assigned again here before use.
                        connectingContext = dcContext.GetStateContext<DCP2PConnectingContext>();
                        connectingContext.StartPendingPersistGroup();
                        break;
                }
            }
            else
            {
                switch (result)
                {
                    case DCP2PVInterface.P2PInvitationResult.DeviceNotFound:
                    case DCP2PVInterface.P2PInvitationResult.NoResultInTime:
                    case DCP2PVInterface.P2PInvitationResult.SendExceptionOccur:

                        DCP2PInvitingContext invitingContext = dcContext.GetStateContext<DCP2PInvitingContext>();
                        DCP2PDevice device = invitingContext.RemoteDevice;

                        // A failed invitation returns to P2PHosted, and then the wizard gets
                        // Failed for the invited device.
                        dcContext.GoBack(DCState.P2PHosted);

                        DCP2PConnectResult connectResult = new DCP2PConnectResult(device, DCP2PConnectResultState.Failed);
                        dcContext.FireWizardEvent<DCWizardConnectCompletedEvent>(connectResult);
                        break;
                }
            }
        }
    }

    [DCStateRegistration(DCState.P2PHosted)]
    public sealed class DCP2PInvitePeerEvent : DCEventBase<DCP2PDevice>
    {
        /// <summary>
        /// Passed to DCP2PInvitingContext as its timeout; that class defines the unit.
        /// </summary>
        private const uint P2P_INVITE_TIMEOUT = 150;
        
        public override void OnEnter(DCP2PDevice device)
        {
            IDCContext dcContext = this.Context;

            Pritebex.DCWlan.DCP2PVInterface p2pInterface = dcContext.P2PVInterface;
            // The invitation is sent before P2PInviting is entered with a new context that holds
            // the device and the timeout. The outcome arrives later as DCP2PInvitationResultEvent,
            // DCDeviceAuthenticatedEvent or DCP2PInvitePeerTimeoutEvent, each registered for
            // P2PInviting.
            p2pInterface.InvitePeer(device);

            DCP2PInvitingContext invitingContext = new DCP2PInvitingContext(dcContext, device, P2P_INVITE_TIMEOUT);
            dcContext.GoTo(DCState.P2PInviting, invitingContext);

            // The wizard is told of the invitation only after the state change.
            dcContext.FireWizardEvent<DCWizardConnectInvitedEvent>(device);
        }
    }

    [DCStateRegistration(DCState.P2PInviting)]
    public sealed class DCP2PInvitePeerTimeoutEvent : DCEventBase<DCP2PConnectedContext>
    {
        public override void OnEnter(DCP2PConnectedContext previousStateContext)
        {
            IDCContext dcContext = this.Context;
            // The payload is not read. The remote device comes from the inviting context, read
            // before GoBack to P2PHosted, and is reported with a Timeout result.
            DCP2PInvitingContext invitingContext = dcContext.GetStateContext<DCP2PInvitingContext>();

            dcContext.GoBack(DCState.P2PHosted);

            DCP2PConnectResult result = new DCP2PConnectResult(invitingContext.RemoteDevice, DCP2PConnectResultState.Timeout);
            dcContext.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
        }
    }
}
