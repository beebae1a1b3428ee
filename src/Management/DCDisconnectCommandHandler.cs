/*
 * Handles the disconnect command by firing the P2P disconnect event on the connection context, but
 * only when that context reports that a disconnect is currently allowed.
 */
using Pritebex.Remoting;

namespace DirectConnect.Management
{
    [MarkupCommandHandler(typeof(DCDisconnectCommand))]
    public sealed class DCDisconnectCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
    {
        public void Process(IMarkupCommand data, IDCManagamentContext context)
        {
            var dc = context.DCContext;
            if (dc.GetCanDisconnect())
            {
                dc.FireEvent<DCP2PDisconnectEvent>();
            }
        }
    }
}
