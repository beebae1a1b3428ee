/*
 * Applies the managed host profile from the command onto the DC context's current profile in
 * place, and saves the profile only if pushing its P2P settings to the context returns true. When
 * there is no current profile, nothing changes.
 */
using Pritebex.DCWlan;
using Pritebex.Remoting;
using Pritebex.Toolkit;

namespace DirectConnect
{
	[MarkupCommandHandler(typeof(DCUpdateHostProfileCommand))]
	public sealed class DCUpdateHostProfileCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
	{
		public void Process(IMarkupCommand data, IDCManagamentContext context)
		{
			DCUpdateHostProfileCommand cmd = (DCUpdateHostProfileCommand)data;
			IDCContext dc = context.DCContext;
			ManagedDCHostProfile parameter = cmd.Parameter;

			Pritebex.DCWlan.DCHostProfile hostProfile = dc.GetHostProfile();
			if (hostProfile != null)
			{
				hostProfile.Update(parameter);
				if (dc.UpdateP2PConfig(hostProfile.p2pSettings))
				{
					dc.SaveHostProfile(hostProfile);
				}
			}
		}
	}
}
