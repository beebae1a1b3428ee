/*
 * Moves the context through Initializing to P2PDisabled when it starts up from the NotInitialized
 * state. It subscribes to the adapter manager's broadcasts and asks for the first WLAN adapter to
 * be reset. Each later adapter added or removed broadcast fires the same reset event, so the reset
 * always points at whatever adapter is first at that moment.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Pritebex.DCWlan;

namespace DirectConnect
{
    [DCStateRegistration(DCState.NotInitialized)]
    public sealed class DCInitializeEvent : DCEventBase<object[]>
    {
        public override void OnEnter(object[] args)
        {
            IDCContext context = this.Context;

            context.GoTo(DCState.Initializing);

            // Subscribed before the P2PDisabled transition so that adapter changes reported from
            // this point on lead to a reset.
            context.AdaptersManager.BroadcastEvent += this.OnDCAdaptersManagerBroadcastEvent;

            context.GoTo(DCState.P2PDisabled);
            
            ReadOnlyObservableCollection<DCAdapter> wlanadapters = this.Context.AdaptersManager.wlanAdapters;
            if (wlanadapters != null)
            {
                // FirstOrDefault yields null on an empty collection, so the reset still fires,
                // with a null adapter. A null collection skips the reset entirely.
                context.FireEvent<DCResetAdapterEvent>(wlanadapters.FirstOrDefault());
            }
        }

        private void OnDCAdaptersManagerBroadcastEvent(object sender, DCEventArgs e)
        {
            DCAdaptersManager adaptersManager = (DCAdaptersManager)sender;
            switch (e.type)
            {
                case DCEventType.DCEVENT_ADAPTER_ADDED:
                case DCEventType.DCEVENT_ADAPTER_REMOVED:
                    // Reset wlan adapter's index to 1st one whenever adapter(s) have been added/removed
                    ReadOnlyObservableCollection<DCAdapter> wlanadapters = adaptersManager.wlanAdapters;
                    DCAdapter firstWlanAdapter = null;
                    if (wlanadapters != null)
                    {
                        firstWlanAdapter = wlanadapters.FirstOrDefault();
                    }
                    // Unlike OnEnter, this fires even when the collection itself is null, passing
                    // a null adapter.
                    this.Context.FireEvent<DCResetAdapterEvent>(firstWlanAdapter);
                    break;
                default:
                    // Every other broadcast type is only logged.
                    Logging.Warn("DCAdaptersManager_BroadcastEvent {0} not handled.", e.type);
                    break;
            }
        }
    }
}
