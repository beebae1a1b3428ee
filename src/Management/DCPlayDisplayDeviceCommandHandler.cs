/*
 * Handles the play command by finding the display proxy whose MAC address matches the command's
 * display and starting its stream. A null display or unknown address does nothing, and a command
 * of another type fails the cast.
 */
using Pritebex.Remoting;

namespace DirectConnect.Management
{
    [MarkupCommandHandler(typeof(DCPlayDisplayDeviceCommand))]
    public sealed class DCPlayDisplayDeviceCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
    {
        public void Process(IMarkupCommand data, IDCManagamentContext context)
        {
            var dcd = context.DCDisplayContext;

            var cmd = (DCPlayDisplayDeviceCommand)data;
            var display = cmd.Parameter;
            
            if (display != null)
            {
                var proxy = dcd.GetDisplayProxy(display.MacAddress);
                if (proxy != null)
                {
                    proxy.StartStream();
                }
            }
        }
    }
}
