/*
 * Enumerates the states the connection context moves through, from startup and enabling
 * peer-to-peer to scanning, connecting, hosting and disconnecting.
 */
namespace DirectConnect
{
    public enum DCState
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
    }

    public static class DCStates
    {
        /// <summary>
        /// This value lies outside the named states, which run from 0 to 16.
        /// </summary>
        public const DCState ALL = (DCState)0x00FFFFFF;
    }

    public delegate void DCStatusChangedEventHandler(object sender, DCStatusChangedEventArgs e);
}
