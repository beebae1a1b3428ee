/*
 * Handles the start command by finding the display proxy whose MAC address matches the command's
 * display and starting its session. A null display or unknown address does nothing, and a command
 * of another type fails the cast.
 */
using Pritebex.Remoting;

namespace DirectConnect.Management
{
    [MarkupCommandHandler(typeof(DCStartDisplayDeviceCommand))]
    public sealed class DCStartDisplayDeviceCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
    {
        public void Process(IMarkupCommand data, IDCManagamentContext context)
        {
            var dcd = context.DCDisplayContext;

            var cmd = (DCStartDisplayDeviceCommand)data;
            var display = cmd.Parameter;

            if (display != null)
            {
                var proxy = dcd.GetDisplayProxy(display.MacAddress);
                if (proxy != null)
                {
                    proxy.StartSession();
                }
            }
        }
    }
}
