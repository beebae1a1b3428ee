/*
 * Keeps the current DCState and its state context, and sends typed events to the presentation that
 * the state aggregator holds for the current state. GoTo and GoBack change the state, push or pop
 * the context, notify StatusChanged handlers and then retry every queued event. This retry step is
 * the only point where queued events run, and each stays queued until a presentation reports it
 * handled. Wizard events go through a separate aggregator and do not depend on the current state.
 * The manager also stores the adapter and virtual interfaces that event classes set through
 * IDCContext.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Controls;
using DCWlan = Pritebex.DCWlan;
using DCDisplay = Pritebex.DCWiFiDisplay;
using System.Reflection;
using Pritebex.Toolkit;

namespace DirectConnect
{
    /// <summary>
    /// Encapsulates the direct connect manaer.
    /// </summary>
    class DCManager : IDCContext, IDisposable
    {
        #region Constructions.

        public DCManager()
        {
            // Builds the aggregator with this manager as context and this assembly, so state
            // presentations can be found before the first FireEvent call.
            _stateAggergator.Build(this, Assembly.GetExecutingAssembly());
        }

        #endregion

        #region IDCContext Members.
        public DCWlan::DCAdaptersManager AdaptersManager { get { return _adaptersManager; } }
        public DCWlan::DCAdapter Adapter { get { return _adapter; } set { _adapter = value; } }
        public DCWlan::DCWlanVInterface WlanVInterface { get { return _wlanVInterface; } set { _wlanVInterface = value; } }
        public DCWlan::DCP2PVInterface P2PVInterface { get { return _p2pVInterface; } set { _p2pVInterface = value; } }
        public DCDisplay::DCWFDInterface WFDInterface { get { return _wfdInterface; } set { _wfdInterface = value; } }
        /// <summary>
        /// Resolved through the service locator on every read, not stored in the manager.
        /// </summary>
        public IDCEnviroment Enviroment { get { return ServiceLocator.GetInstance<IDCEnviroment>(); } }

        public DCState State { get { return _state; } private set { _state = value; } }
        public IDCStateContext StateContext { get { return _stateContext; } }
        /// <summary>
        /// The state is assigned before the context push and before handlers run, so handlers and
        /// queued events already see the new state. Queued events are retried last, against the
        /// presentation of the state just entered.
        /// </summary>
        public void GoTo(DCState state, IDCStateContext context)
        {
            Logging.Info("DCManager: {0} -> {1}.", State, state);

            var previousState = State;
            State = state;

            TryPushStateContext(context);

            RaiseStatusChanged(state, context, previousState);
            TriggerPendingActions();
        }
        public void GoTo(DCState state)
        {
            GoTo(state, null);
        }

        /// <summary>
        /// Mirrors GoTo, but pops the context instead of pushing one, and handlers receive whatever
        /// context is current after the pop.
        /// </summary>
        public void GoBack(DCState state)
        {
            Logging.Info("DCManager: {0} -> {1}.", State, state);

            var previousState = State;
            State = state;

            TryPopupStateContext();

            RaiseStatusChanged(state, StateContext, previousState);
            TriggerPendingActions();
        }

        /// <summary>
        /// Does nothing if the same context instance is passed again. A stacked context takes the
        /// current one onto its stack without calling OnExit, so GoBack can restore it. Any other
        /// context, including null from GoTo(state), exits the current one first. Example: current
        /// A, GoTo with stacked B, so B holds A and B is current; a later GoBack pops A, exits B,
        /// and A is current again.
        /// </summary>
        private void TryPushStateContext(IDCStateContext stateContext)
        {
            if (_stateContext != stateContext)
            {
                var stackedContext = stateContext as IDCStackedStateContext;
                if (stackedContext != null)
                {
                    stackedContext.Push(_stateContext);
                }
                else
                {
                    if (_stateContext != null) 
                        _stateContext.OnExit();
                }
                _stateContext = stateContext;
            }            
        }

        /// <summary>
        /// A stacked context returns its predecessor from Pop and is exited itself. A plain context
        /// is exited and cleared, leaving no current context.
        /// </summary>
        private void TryPopupStateContext()
        {
            var stackedContext = _stateContext as IDCStackedStateContext;
            if (stackedContext != null)
            {
                var stateContext = stackedContext.Pop();
                _stateContext.OnExit();
                _stateContext = stateContext;
            }
            else
            {
                if (_stateContext != null)
                {
                    _stateContext.OnExit();
                    _stateContext = null;
                }
            }
        }

        /// <summary>
        /// The index only advances when an action returns false. A removed action shifts the list
        /// left, so the same index is read again. Example: handled, not handled, handled leaves one
        /// action at index 0.
        /// </summary>
        private void TriggerPendingActions()
        {
            for (int index = 0; index < _pendingActions.Count;)
            {
                var pendingAction = _pendingActions[index];
                if (pendingAction())
                {
                    _pendingActions.Remove(pendingAction);
                }
                else
                {
                    index++;
                }
            }
        }

        public event DCStatusChangedEventHandler StatusChanged 
        { 
            add { _delegateManager.Add<DCStatusChangedEventHandler>(value); }
            remove { _delegateManager.Remove<DCStatusChangedEventHandler>(value); }
        }
        private void RaiseStatusChanged(DCState state, IDCStateContext context, DCState previousState)
        {
            var handlers = _delegateManager.Enumerate<DCStatusChangedEventHandler>();
            foreach (DCStatusChangedEventHandler handler in handlers)
            {
                // A new args object is built for each handler, so handlers don't share one
                // instance.
                var args = new DCStatusChangedEventArgs(state, context, previousState);
                handler(this, args);
            }
        }

        /// <summary>
        /// Returns false when no presentation is registered for the current state or when the
        /// presentation does not handle the event, and logs a warning in both cases. Queued events
        /// rely on this result to decide whether they stay queued.
        /// </summary>
        public bool FireEvent<TEvent>(object args) where TEvent : IDCEvent
        {
            bool isHandled = false;
            var currentStatePresentation = _stateAggergator.GetStatePresentation(this.State);
            if (currentStatePresentation != null)
            {
                isHandled = currentStatePresentation.FireEvent<TEvent>(args);
            }
            if (!isHandled)
            {
                Logging.Warn("DCManager: The state is {0}, unable to handle the specified event {1}.", State, typeof(TEvent));
            }

            return isHandled;
        }

        public bool FireEvent<TEvent>() where TEvent : IDCEvent
        {
            return this.FireEvent<TEvent>(null);
        }

        /// <summary>
        /// The event is not fired now. It is first tried at the next GoTo or GoBack and stays
        /// queued, with its captured args, until FireEvent returns true.
        /// </summary>
        public void QueueEvent<TEvent>(object args) where TEvent : IDCEvent
        {
            // Put into the eventQueue.
            _pendingActions.Add(() => { return this.FireEvent<TEvent>(args);});            
        }
        public void QueueEvent<TEvent>() where TEvent : IDCEvent
        {
            _pendingActions.Add(() => { return this.FireEvent<TEvent>(null); });
        }

        public void ClearEventQueue()
        {
            // Drops every queued event, handled or not yet tried.
            _pendingActions.Clear();
        }

        #region Wizard Events.

        /// <summary>
        /// Priority, repeat and keepAlive are handed unchanged to the wizard event, which defines
        /// how they apply.
        /// </summary>
        public void SubscribeWizardEvent<TWizardEvent>(DCWizardEventHandler action, int priority, uint repeat, bool keepAlive) where TWizardEvent : IDCWizardEvent
        {
            var wizardEvent = _wizardEventAggregator.GetEvent<TWizardEvent>();
            wizardEvent.Subscribe(action, priority, repeat, keepAlive);            
        }
        public void SubscribeWizardEvent<TWizardEvent>(DCWizardEventHandler action) where TWizardEvent : IDCWizardEvent
        {
            // Defaults are priority 0, repeat uint.MaxValue and keepAlive false.
            this.SubscribeWizardEvent<TWizardEvent>(action, 0, uint.MaxValue, false);
        }
        public void UnsubscribeWizardEvent<TWizardEvent>(DCWizardEventHandler action) where TWizardEvent : IDCWizardEvent
        {
            var wizardEvent = _wizardEventAggregator.GetEvent<TWizardEvent>();
            wizardEvent.Unsubscribe(action);
        }

        public void FireWizardEvent<TWizardEvent>() where TWizardEvent : IDCWizardEvent
        {
            this.FireWizardEvent<TWizardEvent>(null);
        }

        /// <summary>
        /// Wizard events are fired whatever the current State is, unlike FireEvent.
        /// </summary>
        public void FireWizardEvent<TWizardEvent>(object args) where TWizardEvent : IDCWizardEvent
        {
            Logging.Info("DCManager FireWizardEvent: {0}", typeof(TWizardEvent));

            var wizardEvent = _wizardEventAggregator.GetEvent<TWizardEvent>();            
            wizardEvent.Fire(this, args);
        }

        #endregion

        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            // Only the adapters manager is disposed here; the stored adapter and interfaces are
            // left as they are.
            _adaptersManager.Dispose();
        }
        #endregion

        #region Private fields
        private DCWlan::DCAdapter _adapter;
        private DCWlan::DCWlanVInterface _wlanVInterface;
        private DCWlan::DCP2PVInterface _p2pVInterface;
        private DCDisplay::DCWFDInterface _wfdInterface;

        private readonly DCStateAggregator _stateAggergator = new DCStateAggregator();
        private readonly DCWizardEventAggregator _wizardEventAggregator = new DCWizardEventAggregator();

        private DCState _state;
        private IDCStateContext _stateContext;

        private readonly WeakDelegateManager _delegateManager = new WeakDelegateManager();
        #endregion

        #region DC State Events

        // The adapters manager. Find and manage all adapters.
        private readonly DCWlan::DCAdaptersManager _adaptersManager = new DCWlan::DCAdaptersManager();

        /// <summary>
        /// Each entry is one queued FireEvent call and returns true once handled, which removes it.
        /// </summary>
        private List<Func<bool>> _pendingActions = new List<Func<bool>>();
        #endregion
    }
}
