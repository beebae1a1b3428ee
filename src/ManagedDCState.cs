/*
 * P2P connection states with implicit values from 0 (NotInitialized) to 17 (Unknown).
 */
namespace DirectConnect
{
    /// <summary>
    /// Inserting a member renumbers every member after it.
    /// </summary>
    public enum ManagedDCState
    {
        NotInitialized,
        Initializing,
        P2PDisabled,
        P2PEnabled,
        P2PScanning,
        P2PListening,
        P2PConnecting,
        P2PConnectCancelling,
        P2PConnected,
        P2PConnectedScanning,
        P2PHosted,
        P2PHostedConnecting,
        P2PHostedScanning,
        P2PJoining,
        P2PInviting,
        P2PReinvoking,
        P2PDisconnecting,
        Unknown
    }
}
