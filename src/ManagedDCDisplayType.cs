/*
 * Display roles: Source to SourceAndSink take 0 to 3, and Undefined is set apart at 0xFFFF.
 */
namespace DirectConnect
{
    public enum ManagedDCDisplayType
    {
        Source,
        PrimarySink,
        SecondarySink,
        SourceAndSink,
        Undefined = 0xFFFF,
     }
}
