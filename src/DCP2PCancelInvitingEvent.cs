/*
 * Registered for the P2PInviting state; on entry it reads the inviting state context from the
 * current context and calls GoBack with P2PHosted.
 */
using Pritebex.Remoting;
using Pritebex.Toolkit;
using Pritebex.DCWlan;

namespace DirectConnect
{

    #region DCP2PCancelInvitingEvent
    [DCStateRegistration(DCState.P2PInviting)]
    public sealed class DCP2PCancelInvitingEvent : DCEventBase<Nil>
    {
        public override void OnEnter(Nil payload)
        {
            IDCContext context = Context;
            DCP2PInvitingContext inviting = context.GetStateContext<DCP2PInvitingContext>();
            context.GoBack(DCState.P2PHosted);
        }
    }
    #endregion
}
