/*
 * Event handlers for the P2P part of the connection state machine. Each sealed class handles one
 * event, and its attributes list the states in which that event is accepted. OnEnter reads the
 * current state from Context and then does one or more of these: moves the machine with GoTo or
 * GoBack, fires further events, or notifies the wizard. The per-state contexts carry the remote
 * device between handlers. For example, group start builds a connected context next to the
 * connecting context that an earlier connect or add-device step stored.
 */
using Pritebex.DCWlan;

namespace DirectConnect
{
    [DCStateRegistration(DCState.P2PHostedConnecting)]
    [DCStateRegistration(DCState.P2PHosted)]
    [DCStateRegistration(DCState.P2PEnabled)]
    [DCStateRegistration(DCState.P2PInviting)]
    [DCStateRegistration(DCState.P2PListening)]
    [DCStateRegistration(DCState.P2PHostedScanning)]
    [DCStateRegistration(DCState.P2PScanning)]
    [DCStateRegistration(DCState.P2PConnected)]
    [DCStateRegistration(DCState.P2PConnectedScanning)]
    public sealed class DCP2PConnectionRequestEvent : DCEventBase<DCP2PConnectionRequestArgs>
    {
        public override void OnEnter(DCP2PConnectionRequestArgs args)
        {
            var dc = Context;
            DCState state = dc.State;

            // While inviting, the machine first returns to P2PHosted, so the request is processed
            // from the hosted state and not alongside the pending invitation.
            if (state == DCState.P2PInviting)
            {
                // stop inviting
                dc.GoBack(DCState.P2PHosted);

                dc.ProcessConnetionRequest(args);
            }

            else if (state == DCState.P2PHostedConnecting)
            {
                // In P2PHostedConnecting only a request from the device already being connected is
                // handled. A request from any other device falls through and is dropped without
                // reaching the wizard.
                var connectingContext = dc.GetStateContext<DCP2PConnectingContext>();
                

                // handle the case that a device connect to the current connecting device
                if (connectingContext.RemoteDevice.Address.Equals(args.Request.deviceAddr))
                {
                    // stop connecting
                    connectingContext.CancelConnect();
                    // The pending connect is cancelled before leaving P2PHostedConnecting, and the
                    // request is then processed from P2PHosted.
                    dc.GoBack(DCState.P2PHosted);

                    dc.ProcessConnetionRequest(args);
                }
            }
            else
            {

                // Invite a persisted group
                if (args.RequestType == DCP2PConnectionRequestType.P2PInvitePersistedGroup)
                {
                    // Invitations to a persisted group are processed directly without a wizard
                    // prompt, and the return skips the wizard event below.
                    dc.ProcessConnetionRequest(args);

                    return;
                }

                // host or other group member may receive invite request
                dc.FireWizardEvent<DCWizardConnectRequestEvent>(args);
            }
        }
    }

    [DCStateRegistration(DCState.P2PJoining)]
    [DCStateRegistration(DCState.P2PConnecting)]
    [DCStateRegistration(DCState.P2PReinvoking)]
    public sealed class DCP2PGroupStartedEvent : DCEventBase<P2PProfile>
    {
        /// <summary>
        /// With goMode set, the connected context is pushed onto the connecting context and the
        /// machine enters P2PHostedConnecting. Otherwise the machine enters P2PConnected and the
        /// wizard gets a success result for the device that was being connected.
        /// </summary>
        public override void OnEnter(P2PProfile profile)
        {
            Logging.Info("DCP2PGroupStartedEvent.OnEnter");
            var dc = Context;
            var connectingContext = dc.GetStateContext<DCP2PConnectingContext>();
            var hostVInterface = dc.WlanVInterface.hostInterface;

            DCP2PConnectedContext connectedContext = new DCP2PConnectedContext(dc, hostVInterface);

            if (profile.goMode)
            {
                connectingContext.Push(connectedContext);
                dc.GoTo(DCState.P2PHostedConnecting, connectingContext);
            }
            else
            {
                // The remote device is read from the connecting context before the transition to
                // P2PConnected.
                var connectedDevice = connectingContext.RemoteDevice;

                dc.GoTo(DCState.P2PConnected, connectedContext);
                var result = new DCP2PConnectResult(connectedDevice, DCP2PConnectResultState.Success);
                dc.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
            }
        }
    }

    [DCStateRegistration(DCState.P2PConnected)]
    [DCStateRegistration(DCState.P2PDisconnecting)]
    [DCStateRegistration(DCState.P2PConnectedScanning)]
    [DCStateRegistration(DCState.P2PConnecting)]
    [DCStateRegistration(DCState.P2PJoining)]
    [DCStateRegistration(DCState.P2PHosted)]
    [DCStateRegistration(DCState.P2PHostedScanning)]
    [DCStateRegistration(DCState.P2PHostedConnecting)]
    [DCStateRegistration(DCState.P2PInviting)]
    public sealed class DCP2PGroupRemovedEvent : DCEventBase<Nil>
    {
        public override void OnEnter(Nil payload)
        {
            var dc = Context;
            DCState state = dc.State;

            // The three connecting states and P2PInviting cancel, report a failed connect to the
            // wizard and return. The two scanning states step back to their base state and then
            // fall through to the shared disconnect below. Any other state goes straight to that
            // disconnect.
            switch (state)
            {
                case DCState.P2PConnecting:
                case DCState.P2PJoining:
                case DCState.P2PHostedConnecting:
                    {
                        var connectingContext = dc.GetP2PConnectingContext();
                        var device = connectingContext.RemoteDevice;

                        // The cancel event is fired before the failed result is reported.
                        dc.FireEvent<DCP2PCancelConnectingEvent>();

                        var result = new DCP2PConnectResult(device, DCP2PConnectResultState.Failed);
                        dc.FireWizardEvent<DCWizardConnectCompletedEvent>(result);

                        // The result is not checked here, so unlike the path below, no
                        // GoTo(P2PEnabled) is issued when there is no connected context.
                        TryPerformDisconnect(dc);

                        return;
                    }
                case DCState.P2PInviting:
                    {
                        var invitingContext = dc.GetStateContext<DCP2PInvitingContext>();
                        var device = invitingContext.RemoteDevice;

                        dc.FireEvent<DCP2PCancelInvitingEvent>();

                        var result = new DCP2PConnectResult(device, DCP2PConnectResultState.Failed);
                        dc.FireWizardEvent<DCWizardConnectCompletedEvent>(result);

                        TryPerformDisconnect(dc);

                        return;
                    }
                case DCState.P2PConnectedScanning:
                    dc.GoBack(DCState.P2PConnected);
                    break;
                case DCState.P2PHostedScanning:
                    dc.GoBack(DCState.P2PHosted);
                    break;
            }

            // With a connected context, P2PEnabled is entered from the callback of the async
            // reset. Without one it is entered at once.
            if (!TryPerformDisconnect(dc))
            {
                dc.GoTo(DCState.P2PEnabled);
            }
        }

        /// <summary>
        /// Returns true as soon as a reset has been started on an existing connected context; it
        /// does not wait for the reset to finish.
        /// </summary>
        private static bool TryPerformDisconnect(IDCContext dc)
        {
            var connectedContext = dc.GetP2PConnectedContext();
            if (connectedContext != null)
            {
                connectedContext.TryResetAsync(() => dc.GoTo(DCState.P2PEnabled));
                return true;
            }

            return false;
        }
	}

    [DCStateRegistration(DCState.P2PHosted)]
    [DCStateRegistration(DCState.P2PHostedScanning)]
    public sealed class DCP2PAddDeviceEvent : DCEventBase<DCP2PConnectArgs>
    {
        /// <summary>
        /// Passed to the connecting context as its time limit. The unit is defined by
        /// DCP2PConnectingContext.
        /// </summary>
        private const uint MAX_CONNECT_TIME = 120;

        public override void OnEnter(DCP2PConnectArgs args)
        {
            var dc = Context;
            DCState state = dc.State;

            // Scanning is ended first, so the connect starts from P2PHosted.
            if (state == DCState.P2PHostedScanning)
                dc.GoBack(DCState.P2PHosted);

            var device = args.Device;
            var pin = args.Pin;

            var hostVInterface = dc.WlanVInterface.hostInterface;
            // A null pin selects WPS push-button mode, and any other pin selects PIN mode. The pin
            // is also stored in the connecting context.
            if (pin == null)
            {
                hostVInterface.StartWPSPushButtonMode();
            }
            else
            {
                hostVInterface.StartWPSPinMode(pin);
            }

            // WPS is started on the host interface before entering P2PHostedConnecting, and the
            // wizard is notified last.
            var connectingContext = new DCP2PConnectingContext(dc, device, pin, MAX_CONNECT_TIME);
            dc.GoTo(DCState.P2PHostedConnecting, connectingContext);

            dc.FireWizardEvent<DCWizardConnectStartedEvent>();
        }
    }
}
