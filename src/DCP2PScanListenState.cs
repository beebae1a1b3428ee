/*
 * Holds two state-machine events and their argument type. The discovered event relays each found
 * peer to the active scanning/listening context. The connect event picks a join, connect,
 * random-PIN or peer-PIN call on the P2P interface from the PIN argument and whether the peer
 * hosts a group. It then moves to P2PJoining or P2PConnecting with a connecting context that
 * carries the PIN and the MAX_CONNECT_TIME limit. Any failure is logged and reported to the wizard
 * as a Failed result instead of a started event.
 */
using System;
using Pritebex.DCWlan;

namespace DirectConnect
{
    /// <summary>
    /// event used to notify device discovered as a result of scanning or listening
    /// </summary>
    [DCStateRegistration(DCState.P2PListening)]
    [DCStateRegistration(DCState.P2PHostedScanning)]
    [DCStateRegistration(DCState.P2PScanning)]
    [DCStateRegistration(DCState.P2PConnectedScanning)]
    public sealed class DCP2PDeviceDiscoveredEvent : DCEventBase<DCP2PDevice>
    {
        public override void OnEnter(DCP2PDevice device)
        {
            IDCContext context = this.Context;
            DCP2PScanningListeningContext scanningContext = context.GetP2PScanningListeningContext();
            // The scanning context keeps the device list; this event only passes the device on.
            scanningContext.OnDeviceDiscovered(device);
        }
    }

    /// <summary>
    /// Event to request connecting
    /// </summary>
    [DCStateRegistration(DCState.P2PScanning)]
    [DCStateRegistration(DCState.P2PEnabled)]
    [DCStateRegistration(DCState.P2PListening)]
    public sealed class DCP2PConnectEvent : DCEventBase<DCP2PConnectArgs>
    {
        // the maxium time to wait for the discovered device to connect
        private const uint MAX_CONNECT_TIME = 120;

        public override void OnEnter(DCP2PConnectArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }
            IDCContext context = this.Context;

            DCState fromState = context.State;
            // Scanning or listening is left first by going back to P2PEnabled, so the later GoTo
            // starts from the enabled state; from P2PEnabled no step back is needed.
            if (fromState == DCState.P2PScanning || fromState == DCState.P2PListening)
            {
                context.GoBack(DCState.P2PEnabled);
            }

            DCP2PDevice device = args.Device;
            string pin = args.Pin;
            bool isPersistent = args.Persistent;

            DCP2PVInterface csrP2PVInterface = context.P2PVInterface;

            // Defaults to P2PConnecting; only the two group-join branches switch it to P2PJoining.
            DCState state = DCState.P2PConnecting;
            try
            {
                // Three PIN cases: null connects with no PIN, String.Empty asks the interface to
                // generate a PIN, and any other value is passed as the peer's PIN. Example:
                // String.Empty with a group-owner device goes to JoinPeerGroupUsingRandomPin and
                // the state becomes P2PJoining.
                if (pin == null)
                {
                    if (device.isNetworkHost)
                    {
                        csrP2PVInterface.JoinPeerGroup(device, isPersistent);
                        state = DCState.P2PJoining;
                    }
                    else
                    {
                        csrP2PVInterface.ConnectPeer(device, isPersistent);
                    }
                }
                else if (pin == String.Empty)
                {
                    if (device.isNetworkHost)
                    {
                        Logging.Info("DCP2PConnectEvent::OnEnter, isNetworkHost = true, JoinPeerGroupUsingRandomPin");
                        // The returned PIN replaces the empty one, so the connecting context below
                        // stores the generated value.
                        pin = csrP2PVInterface.JoinPeerGroupUsingRandomPin(device, isPersistent);
                        state = DCState.P2PJoining;
                    }
                    else
                    {
                        Logging.Info("DCP2PConnectEvent::OnEnter, isNetworkHost = false, ConnectPeerUsingRandomPin");
                        pin = csrP2PVInterface.ConnectPeerUsingRandomPin(device, isPersistent);
                    }
                }
                else
                {
                    // The peer-PIN path has no group-join variant, so a supplied PIN always leads
                    // to P2PConnecting, even for a network host.
                    csrP2PVInterface.ConnectPeerUsingPeerPin(device, pin, isPersistent);
                }
                
                // Save the device being connected -- used when canceling a pending connect
                DCP2PConnectingContext connectingContext = new DCP2PConnectingContext(context, device, pin, MAX_CONNECT_TIME);
                // The connecting context is entered only after the interface call returns, so a
                // throwing call leaves the state as it was after the earlier GoBack.
                context.GoTo(state, connectingContext);

                context.FireWizardEvent<DCWizardConnectStartedEvent>();
            }
            catch (Exception e)
            {
                // Exceptions from the interface calls, the transition or the started event all end
                // here.
                Logging.Error("DCP2PConnectEvent: {0}", e);
                DCP2PConnectResult result = new DCP2PConnectResult(device, DCP2PConnectResultState.Failed);
                context.FireWizardEvent<DCWizardConnectCompletedEvent>(result);
            }
        }
    }

    /// <summary>
    /// Read-only holder for a connect request; the two-argument constructor leaves Persistent
    /// false.
    /// </summary>
    public class DCP2PConnectArgs
    {
        internal DCP2PConnectArgs(DCP2PDevice device, string pin)
        {
            this.Device = device;
            this.Pin = pin;
        }
        internal DCP2PConnectArgs(DCP2PDevice device, string pin, bool isPersistent)
        {
            this.Device = device;
            this.Pin = pin;
            this.Persistent = isPersistent;
        }
        public DCP2PDevice Device
        {
            get;
            private set;
        }
        public string Pin
        {
            get;
            private set;
        }
        public bool Persistent
        {
            get;
            private set;
        }
    }
}
