/*
 * Handles the pause command by finding the display proxy whose MAC address matches the command's
 * display and stopping its stream. A null display or unknown address does nothing, and a command
 * of another type fails the cast.
 */
using Pritebex.Remoting;

namespace DirectConnect.Management
{
    [MarkupCommandHandler(typeof(DCPauseDisplayDeviceCommand))]
    public sealed class DCPauseDisplayDeviceCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
    {
        public void Process(IMarkupCommand data, IDCManagamentContext context)
        {
            var dcd = context.DCDisplayContext;

            var cmd = (DCPauseDisplayDeviceCommand)data;
            var display = cmd.Parameter;

            if (display != null)
            {
                var proxy = dcd.GetDisplayProxy(display.MacAddress);
                if (proxy != null)
                {
                    proxy.StopStream();
                }
            }
        }
    }
}
