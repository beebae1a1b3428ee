/*
 * Declares the outcome values of a peer-to-peer connect attempt, the kinds of incoming connection
 * request, and the signature of the device-discovered callback.
 */
using Pritebex.DCWlan;

namespace DirectConnect
{
    public enum DCP2PConnectResultState
    {
        Unknown,
        Success,
        Timeout,
        Failed,
    }

    public enum DCP2PConnectionRequestType
    {
        P2PConnect,
        P2PJoin,
        P2PInvite,
        P2PInvitePersistedGroup,
    }

    public delegate void DCP2PDeviceDiscoveredHandler(object sender, DCP2PDevice device);
}
