/*
 * Handler signature for status-change events: the sender plus the event arguments.
 */
namespace DirectConnect
{
    public delegate void ManagedDCStatusChangedEventHandler(object sender, ManagedDCStatusChangedEventArgs e);
}
