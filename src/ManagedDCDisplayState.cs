/*
 * Display session states, valued 0 (NotInited) through 4 (Ready) in declared order.
 */
namespace DirectConnect
{
    public enum ManagedDCDisplayState
    {
        NotInited,
        CommandPending,
        SessionStarted,
        StreamStared,
        Ready,
    }
}
