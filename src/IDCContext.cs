/*
 * Declares the core contracts of the connection engine. The context exposes adapter and interface
 * handles and the current DCState with an optional state context. It moves between states with
 * GoTo and GoBack and dispatches events named by type, either at once or through a queue. Wizard
 * events form a separate typed channel with subscribe, unsubscribe and fire calls, and their
 * handlers return bool. A management context bundles the connection context, the display context
 * and the wizard service.
 */
using System;
using Pritebex.DCWiFiDisplay;
using Pritebex.DCWlan;
using Pritebex.Remoting;

namespace DirectConnect
{
    /// <summary>
    /// Handlers return bool, and IDCWizardEvent.Subscribe takes them together with priority, repeat
    /// and keepAlive values.
    /// </summary>
    public delegate bool DCWizardEventHandler(object sender, object args);

    public interface IDCContext
    {
        DCAdaptersManager AdaptersManager { get; }
        DCAdapter Adapter { get; set; }
        DCWlanVInterface WlanVInterface { get; set; }
        DCP2PVInterface P2PVInterface { get; set; }
        DCWFDInterface WFDInterface { get; set; }
        IDCEnviroment Enviroment { get; }
        DCState State { get; }
        IDCStateContext StateContext { get; }

        void GoTo(DCState state);
        void GoTo(DCState state, IDCStateContext context);
        void GoBack(DCState state);

        event DCStatusChangedEventHandler StatusChanged;

        /// <summary>
        /// Events are named by type parameter, not passed as instances; FireEvent returns a bool,
        /// while QueueEvent returns nothing.
        /// </summary>
        bool FireEvent<TEvent>(object args) where TEvent : IDCEvent;
        bool FireEvent<TEvent>() where TEvent : IDCEvent;
        void QueueEvent<TEvent>(object args) where TEvent : IDCEvent;
        void QueueEvent<TEvent>() where TEvent : IDCEvent;
        void ClearEventQueue();

        void SubscribeWizardEvent<TWizardEvent>(DCWizardEventHandler action) where TWizardEvent : IDCWizardEvent;
        void SubscribeWizardEvent<TWizardEvent>(DCWizardEventHandler action, int priority, uint repeat, bool keepAlive) where TWizardEvent : IDCWizardEvent;
        void UnsubscribeWizardEvent<TWizardEvent>(DCWizardEventHandler action) where TWizardEvent : IDCWizardEvent;
        void FireWizardEvent<TWizardEvent>() where TWizardEvent : IDCWizardEvent;
        void FireWizardEvent<TWizardEvent>(object args) where TWizardEvent : IDCWizardEvent;
    }

    public interface IDCEnviroment
    {
        T AppGet<T>(string key, T fallback);
    }

    public interface IDCEvent
    {
        void Initialize(IDCContext context);
        void Enter(object eventArgs);
    }

    public interface IDCManagamentContext
    {
        IDCContext DCContext { get; }
        IDCDisplayContext DCDisplayContext { get; }
        IWizardService WizardService { get; }

        void SendEvent(IMarkupEvent markupEvent);
    }

    public interface IDCStateContext
    {
        void OnExit();
        void ResetAsync(Action callback);
    }

    /// <summary>
    /// Adds a stack of nested state contexts on top of the base OnExit and ResetAsync contract.
    /// </summary>
    public interface IDCStackedStateContext : IDCStateContext
    {
        void Push(IDCStateContext context);
        IDCStateContext Pop();
        IDCStateContext Peek();
    }

    public interface IDCStatePresentaion
    {
        void AddEvent<TEvent>(TEvent ev) where TEvent : IDCEvent;
        void AddEvent(Type eventType, IDCEvent ev);
        bool FireEvent<TEvent>(object args) where TEvent : IDCEvent;
    }

    public interface IDCStateRegistration
    {
        DCState State { get; }
    }

    public interface IDCWizardEvent
    {
        void Subscribe(DCWizardEventHandler action, int priority, uint repeat, bool keepAlive);
        void Unsubscribe(DCWizardEventHandler action);
        void Fire(object sender, object args);
    }
}
