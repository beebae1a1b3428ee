/*
 * Keeps a priority-ordered list of handler subscriptions for one wizard event type and calls them
 * when the event is fired. Subscribe wraps each handler in a private entry and inserts it by
 * priority. Fire walks the list from its end, so higher priorities run first. As it goes, it
 * counts down each entry's remaining calls and drops entries that are spent or whose handler is
 * gone. A handler returning false stops the walk for everything below it.
 */
using System;
using System.Collections.Generic;
using Pritebex.Toolkit;
using Pritebex.DCWlan;

namespace DirectConnect
{
    /// <summary>
    /// A IDCWizardEvent
    /// </summary>
    public abstract class DCWizardEvent<TArgs> : IDCWizardEvent
    {
        /// <summary>
        /// Registers a new action with the specified priority and repetitions.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="repeat">The amount of repetitions where 0 is no repetitions and uint.MaxValue is infinity.</param>
        /// <param name="keepAlive">if set to <c>true</c> [keep alive].</param>
        public void Subscribe(DCWizardEventHandler action, int priority, uint repeat, bool keepAlive)
        {
            // A null handler makes the entry's constructor throw ArgumentNullException before
            // anything is inserted.
            DCWizardEventAction item = new DCWizardEventAction(action, priority, repeat, keepAlive);
            SortableInsert(item);
        }

        /// <summary>
        /// Unsubscribes the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        public void Unsubscribe(DCWizardEventHandler action)
        {
            // Only the first entry whose current target equals the handler is removed, so a
            // handler subscribed twice needs two calls; weak entries whose target now yields null
            // never match.
            DCWizardEventAction item = null;

            foreach (DCWizardEventAction sub in _subscriptions)
            {
                if (action.Equals(sub.Target))
                {
                    item = sub;
                    break;
                }
            }

            if (item != null)
            {
                _subscriptions.Remove(item);
            }
        }

        /// <summary>
        /// Fires the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="TArgs"/> instance containing event data.</param>
        /// <remarks>Any exceptions thrown by the eventhandlers are propagated up to the caller.</remarks>
        public void Fire(object sender, object args)
        {
            // we run backwards because some subs might get removed
            for (int i = _subscriptions.Count - 1; i >= 0; i--)
            {
                DCWizardEventAction action = _subscriptions[i];

                // Walking from the end means RemoveAt(i) shifts only entries already visited, so
                // no unvisited entry is skipped.
                bool? propagate = action.Invoke(sender, args);

                // An entry is dropped when Invoke returns null (no calls left, or no handler to
                // call) or when this call used up its last repetition.
                if (!propagate.HasValue || action.Repeat == 0)
                {
                    _subscriptions.RemoveAt(i);
                }

                // Stop propagation
                if (propagate.HasValue && !propagate.Value)
                {
                    // The current entry has already been counted and possibly removed; only the
                    // lower-priority entries are skipped.
                    break;
                }
            }
        }

        /// <summary>
        /// Inserts before the lowest-indexed entry with a strictly higher priority, keeping the
        /// list ascending. Example: priorities [1, 5, 9] plus a new 5 gives index 2 and [1, 5, new
        /// 5, 9], so Fire runs 9, new 5, 5, 1; among equal priorities the latest subscriber runs
        /// first.
        /// </summary>
        private void SortableInsert(DCWizardEventAction action)
        {
            int index = _subscriptions.Count;

            for (int i = _subscriptions.Count - 1; i >= 0; i--)
            {
                DCWizardEventAction sub = _subscriptions[i];
                if (sub.Priority > action.Priority)
                {
                    index = i;
                }
            }

            _subscriptions.Insert(index, action);
        }

        #region Private
        private class DCWizardEventAction
        {
            /// <summary>
            /// Holds either the handler itself or, when keepAlive is false, a WeakDelegateReference
            /// wrapping it; Target and Invoke unwrap it the same way.
            /// </summary>
            readonly object _action;
            /// <summary>
            /// Calls left; uint.MaxValue means unlimited and is never decremented.
            /// </summary>
            uint _repeat;
            readonly int _priority;
            public DCWizardEventAction(DCWizardEventHandler action, int priority, uint repeat, bool keepAlive)
            {
                if (action == null)
                {
                    throw new ArgumentNullException("action");
                }

                if (keepAlive)
                {
                    _action = action;
                }
                else
                {
                    _action = new WeakDelegateReference(action);
                }

                _repeat = repeat;
                _priority = priority;
            }

            public int Priority
            {
                get { return _priority; }
            }

            public uint Repeat
            {
                get { return _repeat; }
            }

            public DCWizardEventHandler Target
            {
                get
                {
                    DCWizardEventHandler target = null;

                    WeakDelegateReference weakHandler = _action as WeakDelegateReference;
                    if (weakHandler != null)
                    {
                        target = (DCWizardEventHandler)weakHandler.Target;
                    }
                    else
                    {
                        target = (DCWizardEventHandler)_action;
                    }

                    return target;
                }
            }

            public bool? Invoke(object sender, object args)
            {
                // An entry created with repeat 0 is never called, and the first Fire removes it.
                // With repeat 2, two Fires call the handler, leaving 1 then 0, and the second Fire
                // removes it.
                if (_repeat == 0)
                {
                    return null;
                }

                DCWizardEventHandler handler = null;
                WeakDelegateReference weakHandler = _action as WeakDelegateReference;
                if (weakHandler != null)
                {
                    handler = (DCWizardEventHandler)weakHandler.Target;
                }
                else
                {
                    handler = (DCWizardEventHandler)_action;
                }

                // A null handler here means the weak reference no longer yields a delegate;
                // returning null makes Fire drop the entry.
                if (handler != null)
                {
                    bool propagate = handler(sender, args);
                    // If the handler throws, this decrement is skipped and the exception leaves
                    // Fire, so the remaining entries are not called.
                    if (_repeat != uint.MaxValue)
                    {
                        _repeat--;
                    }

                    return propagate;
                }

                return null;
            }
        }

        private readonly List<DCWizardEventAction> _subscriptions = new List<DCWizardEventAction>();
        #endregion
    }
}
