/*
 * Names the outcomes a display connection attempt can report, from plain success or failure to
 * session, streaming and protection states.
 */
using Pritebex.Trace;
using Pritebex.Toolkit;
using Pritebex.DCWlan;

namespace DirectConnect
{
    public enum DCDisplayConnectResultState
    {
        Unknown,
        Success,
        Timeout,
        Failed,
        DisplayNotInited,
        DisplaySessionFailed,
        DisplaySessionReady,
        DisplayStreaming,
        ContentProtected,
    }
}
