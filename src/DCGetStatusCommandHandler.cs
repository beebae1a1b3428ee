/*
 * Answers a get-status command by reading the DC context's current managed status and sending it
 * back in a DCUpdateStatusEvent whose Referrer is the command's Uin, which ties the reply to the
 * requester.
 */
using Pritebex.Remoting;
using Pritebex.Toolkit;

namespace DirectConnect
{
	[MarkupCommandHandler(typeof(DCGetStatusCommand))]
	public sealed class DCGetStatusCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
	{
		public void Process(IMarkupCommand data, IDCManagamentContext context)
		{
			IDCContext dc = context.DCContext;
			ManagedDCStatusChangedEventArgs e = dc.GetManagedDCStatusChangedEventArgs();
			DCUpdateStatusEvent evt = new DCUpdateStatusEvent();

			evt.Referrer = data.Uin;
			evt.Parameter = e;

			context.SendEvent(evt);
		}
	}
}
