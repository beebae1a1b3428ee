using System;

namespace DirectConnect
{
    /// <summary>
    /// The DCStatusChangedEventArgs provides arguments for events that notifies that the direct connect state has been changed.
    /// </summary>
    public class DCStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the new state, the context in effect after the transition, and the state before
        /// it. The constructor is internal, so only this assembly creates them.
        /// </summary>
        internal DCStatusChangedEventArgs(DCState state, IDCStateContext context, DCState previousState)
        {
            State = state;
            Context = context;
            PreviousState = previousState;
        }

        public DCState State { get; private set; }
        public IDCStateContext Context { get; private set; }
        public DCState PreviousState { get; private set; }
    }   
}
