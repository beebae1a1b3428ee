/*
 * Builds a table of events for each state by scanning an assembly for types with state
 * registration attributes. Each registered type is created once, initialized with the context, and
 * added to the presentation of each state it names, so one instance serves all of its states.
 * GetStatePresentation returns a state's table, or null for a state with no registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DirectConnect
{
    public class DCStateAggregator
    {
        /// <summary>
        /// Builds one event instance per registered type and shares it across all of its states.
        /// DCStates.ALL expands to every enum value.
        /// </summary>
        public void Build(IDCContext context, Assembly assembly)
        {
            IEnumerable<Registration> registrations = Registration.Scan<DCStateRegistrationAttribute>(assembly);
            foreach (Registration registration in registrations)
            {
                IDCEvent dcEvent = CreateEvent(context, registration.Type);
                
                foreach (IDCStateRegistration attribute in registration.Attributes)
                {
                    DCState state = attribute.State;
                    // A registration for ALL adds the event to every enum value instead of to one
                    // state.
                    if (state != DCStates.ALL)
                    {
                        AddStateEvent(state, registration.Type, dcEvent);
                    }
                    else
                    {
                        // Enum.GetValues gives one entry per name, so two names sharing a value
                        // would repeat it; Distinct prevents adding the same type twice to one
                        // state, which AddEvent's Dictionary.Add would reject with an exception.
                        foreach (DCState s in ((DCState[])Enum.GetValues(typeof(DCState))).Distinct())
                        {
                            AddStateEvent(s, registration.Type, dcEvent);
                        }
                    }
                }
            }
        }

        private static IDCEvent CreateEvent(IDCContext context, Type eventType)
        {
            // Activator.CreateInstance needs a public parameterless constructor, and the instance
            // is initialized before any state can fire it.
            IDCEvent ev = (IDCEvent)Activator.CreateInstance(eventType);
            ev.Initialize(context);
            return ev;
        }

        private void AddStateEvent(DCState state, Type eventType, IDCEvent dcEvent)
        {
            // Presentations are created lazily, the first time a state receives an event.
            IDCStatePresentaion statePresentation = GetStatePresentation(state);
            if (statePresentation == null)
            {
                statePresentation = new DCStatePresentaion();
                _transform.Add(state, statePresentation);
            }
            // One event type may appear only once per state: for example, a type registered for a
            // specific state and also for ALL reaches that state twice, and the dictionary throws
            // ArgumentException.
            statePresentation.AddEvent(eventType, dcEvent);
        }

        public IDCStatePresentaion GetStatePresentation(DCState state)
        {
            IDCStatePresentaion ev = null;
            if (_transform.TryGetValue(state, out ev))
            {
                return ev;
            }
            return null;
        }

        private readonly Dictionary<DCState, IDCStatePresentaion> _transform = new Dictionary<DCState, IDCStatePresentaion>();
    }

}
