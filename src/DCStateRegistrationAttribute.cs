/*
 * Class attribute naming a DCState an event class is registered for; AllowMultiple lets one class
 * list several states, as DCP2PStartNewConnectionEvent does with five.
 */
using System;

using Pritebex.Remoting;
using Pritebex.Toolkit;

namespace DirectConnect
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class DCStateRegistrationAttribute : RegistrationAttribute, IDCStateRegistration
    {
        public DCStateRegistrationAttribute(DCState state)
        {
            State = state;
        }

        #region IDCStateRegistration implementation
        public DCState State
        {
            get;
            private set;
        }
        #endregion IDCStateRegistration implementation

    }
}
