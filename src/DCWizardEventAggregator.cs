/*
 * Hands out one shared event instance per wizard event type. It creates the instance on first
 * request and caches it in a type-keyed dictionary, so every later GetEvent call for that type
 * subscribes to and fires the same list.
 */
using System;
using System.Collections.Generic;
using Pritebex.Toolkit;

namespace DirectConnect
{
    public class DCWizardEventAggregator
    {
        readonly Dictionary<Type, IDCWizardEvent> _events = new Dictionary<Type, IDCWizardEvent>();

        /// <summary>
        /// Gets an event for the specified Event Aggregator.
        /// </summary>
        /// <typeparam name="TWizardEvent"></typeparam>
        /// <returns></returns>
        public IDCWizardEvent GetEvent<TWizardEvent>()
            where TWizardEvent : IDCWizardEvent
        {
            IDCWizardEvent existingEvent = null;
            if (_events.TryGetValue(typeof(TWizardEvent), out existingEvent))
            {
                return existingEvent;
            }

            // Requires TWizardEvent to have a public parameterless constructor.
            existingEvent = Activator.CreateInstance<TWizardEvent>();
            _events.Add(typeof(TWizardEvent), existingEvent);

            return existingEvent;
        }
    }
}
