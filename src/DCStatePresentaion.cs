using System;
using System.Collections.Generic;


namespace DirectConnect
{
    /// <summary>
    /// Presentation and actions based on a context state.
    /// </summary>
    public sealed class DCStatePresentaion : IDCStatePresentaion
    {
        /// <summary>
        /// Adds event to the state. The event passed in will be executed when the state entered.
        /// </summary>
        /// <typeparam name="TEvent">Event type.</typeparam>
        /// <param name="ev">Event object.</param>
        public void AddEvent<TEvent>(TEvent ev) where TEvent : IDCEvent
        {
            // Dictionary.Add throws if the same event type is added twice to one state.
            _events.Add(typeof(TEvent), ev);
        }

        public void AddEvent(Type eventType, IDCEvent ev)
        {
            _events.Add(eventType, ev);
        }

        /// <summary>
        /// Returns false when this state has no event registered for the type, so callers can tell
        /// an unhandled event from a handled one.
        /// </summary>
        public bool FireEvent<TEvent>(object args) where TEvent : IDCEvent
        {
            IDCEvent ev = null;

            if (_events.TryGetValue(typeof(TEvent), out ev))
            {
                Logging.Info("DCManager FireEvent: {0} Enter", typeof(TEvent));
                ev.Enter(args);
                return true;
            }
            return false;
        }

        private readonly Dictionary<Type, IDCEvent> _events = new Dictionary<Type, IDCEvent>();
    }
}
