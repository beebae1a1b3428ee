/*
 * Defines events that are registered for particular direct connect states and change the context
 * when fired. The two scan events return from a scanning or listening state to the state it came
 * from. DCResetAdapterEvent, registered for all states, swaps the active adapter: it clears the
 * old adapter's interfaces, enables P2P and, if configured, Wi-Fi display on the new one, and
 * moves to P2PEnabled or P2PDisabled. It also turns ProcessEvent notifications from the wlan
 * interface into FireEvent calls on the context. Resets run one at a time: a request that arrives
 * during a reset is stored and applied when the reset completes.
 */
using System;
using System.Linq;
using DCWlan = Pritebex.DCWlan;
using DCWiFiDisplay = Pritebex.DCWiFiDisplay;
using Pritebex.Toolkit;

namespace DirectConnect
{
    #region Scanning listen events.
    /// <summary>
    /// The RoutedEvent is raised when a P2P scanning listen timeouts.
    /// </summary>
    /// 
    [DCStateRegistration(DCState.P2PScanning)]
    [DCStateRegistration(DCState.P2PConnectedScanning)]
    [DCStateRegistration(DCState.P2PHostedScanning)]
    [DCStateRegistration(DCState.P2PListening)]
    public sealed class DCP2PScanListenTimeoutEvent : DCEventBase<Nil>
    {
        /// <summary>
        /// P2PConnectedScanning returns to P2PConnected and P2PHostedScanning to P2PHosted.
        /// P2PScanning and P2PListening fall to P2PEnabled. GoBack also pops the stacked context
        /// that was pushed when scanning began.
        /// </summary>
        public override void OnEnter(Nil payload)
        {
            switch (Context.State)
            {
                case DCState.P2PConnectedScanning:                    
                    Context.GoBack(DCState.P2PConnected);
                    break;
                case DCState.P2PHostedScanning:
                    Context.GoBack(DCState.P2PHosted);
                    break;
                default: // default to enabled.
                    Context.GoBack(DCState.P2PEnabled);
                    break;
            }
           
        }
    }
    #endregion

    #region Stop Scan Listen events.

    /// <summary>
    /// The RoutedEvent is raised when APP wants to stop scanning or listening.
    /// </summary>    
    [DCStateRegistration(DCState.P2PConnectedScanning)]
    [DCStateRegistration(DCState.P2PScanning)]
    [DCStateRegistration(DCState.P2PListening)]
    [DCStateRegistration(DCState.P2PHostedScanning)]
    public class DCP2PStopScanListenEvent : DCEventBase<Nil>
    {
        /// <summary>
        /// Uses the same mapping as the timeout event, but here it runs when the app asks to stop
        /// rather than when time runs out.
        /// </summary>
        public override void OnEnter(Nil payload)
        {
            switch (Context.State)
            {
                case DCState.P2PConnectedScanning:
                    Context.GoBack(DCState.P2PConnected);
                    break;
                case DCState.P2PHostedScanning:
                    Context.GoBack(DCState.P2PHosted);
                    break;
                default: // default to enabled.
                    Context.GoBack(DCState.P2PEnabled);
                    break;
            }            
        }
    }
    #endregion

    #region Adapter events.

    /// <summary>
    /// The RoutedEvent is raised when APP has attached an adapter.
    /// </summary>    
    [DCStateRegistration(DCStates.ALL)]
    public sealed class DCResetAdapterEvent : DCEventBase<DCWlan::DCAdapter>
    {
        /// <summary>
        /// A request for the adapter that is already active, including null when none is set, is
        /// ignored. Otherwise the adapter is recorded as pending. While a reset runs, only the
        /// pending value changes, so the latest request wins. Example: a reset to A is running, B
        /// arrives and then C, so pending ends as C and B is never applied.
        /// </summary>
        public override void OnEnter(DCWlan::DCAdapter adapter)
        {
            var dc = Context;
            if (dc.Adapter == adapter)
            {
                return;
            }

            _pendingAdapter = adapter;
            if (_isReady)
            {
                this.ResetAdapterAsync(dc, adapter);
            }
        }

        /// <summary>
        /// Clears the ready flag first so OnEnter only records later requests. With a current state
        /// context, clearing and setting wait for its ResetAsync callback; without one they run at
        /// once.
        /// </summary>
        private void ResetAdapterAsync(IDCContext dc, DCWlan::DCAdapter adapter)
        {
            Logging.Info("DCResetAdapterEvent -> ResetAdapterAsync: {0}", adapter != null ? adapter.name : "null");
            _isReady = false;

            var stateContext = dc.StateContext;
            if (stateContext != null)
            {
                stateContext.ResetAsync(() =>
                {
                    ClearAdapter(dc);
                    SetAdapter(dc, adapter);
                });
            }
            else
            {
                ClearAdapter(dc);
                SetAdapter(dc, adapter);
            }
        }

        /// <summary>
        /// Discovery is stopped before the P2P interface is dropped. The handler is removed before
        /// the wlan interface is disposed, so the old interface no longer feeds events into the
        /// context.
        /// </summary>
        private void ClearAdapter(IDCContext dc)
        {
            Logging.Info("DCResetAdapterEvent -> ClearAdapter: {0}", dc.Adapter != null ? dc.Adapter.name : "null");

            if (dc.P2PVInterface != null)
            {
                dc.P2PVInterface.StopDiscovery();
                dc.P2PVInterface = null;
            }

            if (dc.WFDInterface != null)
            {
                dc.WFDInterface = null;
            }

            if (dc.WlanVInterface != null)
            {
                dc.WlanVInterface.ProcessEvent -= this.OnDCWlanInterfaceProcessEvent;
                dc.WlanVInterface.Dispose();
                dc.WlanVInterface = null;
            }

            dc.Adapter = null;
        }

        /// <summary>
        /// A null adapter or one without a wlan interface goes straight to P2PDisabled. It still
        /// calls the completion step, so the ready flag is restored and any pending adapter is
        /// applied.
        /// </summary>
        private void SetAdapter(IDCContext dc, DCWlan::DCAdapter adapter)
        {
            Logging.Info("DCResetAdapterEvent -> SetAdapter: {0}", adapter != null ? adapter.name : "null");

            if (adapter == null || adapter.wlanInterface == null)
            {
                dc.GoTo(DCState.P2PDisabled);
                OnSetAdapterCompleted(dc, adapter);
                return;
            }

            var wlanInterface = adapter.wlanInterface;
            // Attached before the interface is stored in the context. It is removed again below if
            // P2P could not be enabled and the interface was never stored.
            wlanInterface.ProcessEvent += this.OnDCWlanInterfaceProcessEvent;

            bool isP2PEnabled = false;
            bool isWFDEnabled = false;
            try
            {
                var profile = wlanInterface.CreateHostProfile();

                DCWlan::DCP2PConfig p2pSettings = profile.p2pSettings;

                // The context receives the adapter and interfaces only when P2P mode returns an
                // interface. Otherwise the context keeps the values that ClearAdapter left.
                DCWlan::DCP2PVInterface p2pVInterface = wlanInterface.EnableP2PMode(true, p2pSettings);
                if (p2pVInterface != null)
                {
                    dc.Adapter = adapter;
                    dc.WlanVInterface = wlanInterface;
                    dc.P2PVInterface = p2pVInterface;

                    // ForceHT40 defaults to false and ForceDisplay to true. ForceDisplay is read
                    // only after P2P succeeds, so display is never enabled without P2P.
                    bool forceHT40 = dc.Enviroment.AppGet<bool>("ForceHT40", false);
                    p2pVInterface.EnableHT40Mode(forceHT40);

                    Logging.Info("ForceHT40 Mode flag read from enviroment: {0}", forceHT40);

                    isWFDEnabled = dc.Enviroment.AppGet<bool>("ForceDisplay", true);
                }
                else
                {
                    Logging.Warn("Unable to enable P2P Mode for specified adapter.");
                }

                // Set before the display step, so an exception thrown while enabling display still
                // counts P2P as enabled.
                isP2PEnabled = p2pVInterface != null;

               // Enable WFD interface after p2p has been enabled.
                if (isWFDEnabled)
                {
                    // The wizard event fires only for a non-null display interface, but the
                    // context field is assigned either way, null included.
                    DCWiFiDisplay::DCWFDInterface wfdInterface = wlanInterface.EnableDisplay(true);
                    if (wfdInterface != null)
                    {
                        dc.FireWizardEvent<DCWizardDisplayEnabledEvent>();
                    }
                    else
                    {
                        Logging.Error("Unable to enable WIFI display.");
                    }

                    dc.WFDInterface = wfdInterface;
                }                
            }
            catch (Exception e)
            {
                Logging.Warn("Unable to enable P2P, Error: {0}.", e);
            }            

            // An interface that was not stored is never cleared by ClearAdapter, so the handler
            // comes off it here.
            if (dc.WlanVInterface != wlanInterface)
            {
                wlanInterface.ProcessEvent -= this.OnDCWlanInterfaceProcessEvent;
            }

            // P2PEnabled needs both a working P2P interface and the radio reported On; anything
            // else, including an exception above, ends in P2PDisabled.
            if (isP2PEnabled && wlanInterface != null && wlanInterface.GetRadioState() == DCWlan::DCRadioState.On)
            {
                dc.GoTo(DCState.P2PEnabled);
            }
            else
            {
                dc.GoTo(DCState.P2PDisabled);
            }            

            OnSetAdapterCompleted(dc, adapter);
        }

        /// <summary>
        /// Restores the ready flag. If another adapter was requested during this reset, another
        /// reset starts with it; otherwise the pending value is cleared. Example: A was applied
        /// while C was pending, so a reset to C begins at once.
        /// </summary>
        private void OnSetAdapterCompleted(IDCContext dc, DCWlan::DCAdapter adapter)
        {
            _isReady = true;
            if (adapter != _pendingAdapter)
            {
                ResetAdapterAsync(dc, _pendingAdapter);
            }
            else
            {
                _pendingAdapter = null;
            }           
        }

        #region Events

        /// <summary>
        /// A missing P2P interface is only logged; dispatch continues. Every forwarded event goes
        /// to the presentation of the current state through FireEvent.
        /// </summary>
        private void OnDCWlanInterfaceProcessEvent(object sender, DCWlan::DCEventArgs e)
        {
            if (Context.P2PVInterface == null)
            {
                Logging.Warn("The p2pVInterface is invalid.");
            }

            switch(e.type)
            {
                case DCWlan::DCEventType.DeviceLeft:
                    // eventObj is cast directly to string here and for DeviceAuthenticated, so a
                    // payload of another type throws InvalidCastException.
                    Context.FireEvent<DCDeviceLeftEvent>((string)e.eventObj);

                    Logging.Info("OnDCWlanInterfaceProcessEvent: {0} is handled.", e.type);
                    break;

                case DCWlan::DCEventType.DeviceAuthenticated:
                    Context.FireEvent<DCDeviceAuthenticatedEvent>((string)e.eventObj);

                    Logging.Info("OnDCWlanInterfaceProcessEvent: {0} is handled.", e.type);
                    break;
                
                case DCWlan::DCEventType.ConnectedToNetwork:
                    Context.FireEvent<DCConnectedToNetworkEvent>();
                    
                    Logging.Info("OnDCWlanInterfaceProcessEvent: {0} is handled.", e.type);
                    break;

                case DCWlan::DCEventType.ConnectToNetworkFailed:
                    Logging.Error("OnDCWlanInterfaceProcessEvent: {0} not handled.", e.type);
                    break;

                case DCWlan::DCEventType.DisconnectedFromNetwork:
                    Context.FireEvent<DCDisconnectedFromNetworkEvent>();
                    
                    Logging.Info("OnDCWlanInterfaceProcessEvent: {0} is handled.", e.type);
                    break;    
    
                case DCWlan::DCEventType.RadioStateChanged:
                    ProcessRadioStateChange();
                                        
                    Logging.Info("OnDCWlanInterfaceProcessEvent: {0} is handled.", e.type);
                    break;

                case DCWlan::DCEventType.ProfileChanged:
                    Logging.Warn("OnDCWlanInterfaceProcessEvent: {0} not handled.", e.type);
                    break;

                case DCWlan::DCEventType.ConnectStatusChanged:
                    Logging.Warn("OnDCWlanInterfaceProcessEvent: {0} not handled.", e.type);
                    break;
                    
                case DCWlan::DCEventType.DeviceDiscovered:
                    // The as cast yields null for a payload of another type, and that null is
                    // forwarded.
                    var device = e.eventObj as DCWlan::DCP2PDevice;

                    Context.FireEvent<DCP2PDeviceDiscoveredEvent>(device);
                    Logging.Info("Device discovered.");
                    break;

                case DCWlan::DCEventType.DeviceLost:
                    Logging.Warn("OnDCWlanInterfaceProcessEvent: {0} not handled.", e.type);
                    break;
                    
                // All connection kinds share one event and differ only by request type. Connect
                // requests map to P2PConnect, PBC start and PIN PRD requests to P2PJoin, and
                // invites to P2PInvite or P2PInvitePersistedGroup.
                case DCWlan::DCEventType.P2PConnectRequest:
                    var request = e.eventObj as DCWlan::DCP2PConnectionRequest;
                    var args = new DCP2PConnectionRequestArgs(request, DCP2PConnectionRequestType.P2PConnect);

                    Context.FireEvent<DCP2PConnectionRequestEvent>(args);                    

                    break;
                    
                case DCWlan::DCEventType.P2PPbcStartReq:
                    var pbcRequest = e.eventObj as DCWlan::DCP2PConnectionRequest;
                    var pbcArgs = new DCP2PConnectionRequestArgs(pbcRequest, DCP2PConnectionRequestType.P2PJoin);

                    Context.FireEvent<DCP2PConnectionRequestEvent>(pbcArgs);                    

                    break;

                case DCWlan::DCEventType.P2PPinPrdReq:
                    var pinRequest = e.eventObj as DCWlan::DCP2PConnectionRequest;
                    var pinArgs = new DCP2PConnectionRequestArgs(pinRequest, DCP2PConnectionRequestType.P2PJoin);

                    Context.FireEvent<DCP2PConnectionRequestEvent>(pinArgs);                    

                    break;

                case DCWlan::DCEventType.P2PPinConfReq:
                    Logging.Error("OnDCWlanInterfaceProcessEvent: {0} not handled.", e.type);
                    break;

                case DCWlan::DCEventType.P2PPinStartReq:
                    Logging.Warn("OnDCWlanInterfaceProcessEvent: {0} not handled.", e.type);
                    break;

                case DCWlan::DCEventType.P2PInviteReq:
                    // Someone wants to invite to a group...
                    var inviteRequest = e.eventObj as DCWlan::DCP2PConnectionRequest;
                    var inviteArgs = new DCP2PConnectionRequestArgs(inviteRequest, DCP2PConnectionRequestType.P2PInvite);
                    
                    Context.FireEvent<DCP2PConnectionRequestEvent>(inviteArgs);
                    Logging.Info("OnDCWlanInterfaceProcessEvent: {0} is handled.", e.type);

                    break;

                case DCWlan::DCEventType.P2PInvitePersistedGroupRequest:
                    var persistedInviteRequest = e.eventObj as DCWlan::DCP2PConnectionRequest;
                    var persistedInviteArgs = new DCP2PConnectionRequestArgs(persistedInviteRequest, DCP2PConnectionRequestType.P2PInvitePersistedGroup);

                    Context.FireEvent<DCP2PConnectionRequestEvent>(persistedInviteArgs);
                    Logging.Info("OnDCWlanInterfaceProcessEvent: {0} is handled.", e.type);

                    break;

                case DCWlan::DCEventType.P2PInviteResult:
                    Context.FireEvent<DCP2PInvitationResultEvent>(e.eventObj);
                    Logging.Info("OnDCWlanInterfaceProcessEvent: {0} is handled.", e.type);

                    break;

                case DCWlan::DCEventType.GroupStarted:                    
                    // Both GroupStarted and GroupNetworkEstablished fire DCP2PGroupStartedEvent
                    // with the profile cast directly from eventObj.
                    var profile = (DCWlan::P2PProfile)(e.eventObj);

                    Context.FireEvent<DCP2PGroupStartedEvent>(profile);

                    Logging.Info("Hosting Network SSID = {0}.", profile.ssid);
                    break;

                case DCWlan::DCEventType.GroupStartFailed:
                    Logging.Warn("OnDCWlanInterfaceProcessEvent: {0} not handled.", e.type);
                    break;

                case DCWlan::DCEventType.GroupNetworkEstablished:
                    var gprofile = (DCWlan::P2PProfile)(e.eventObj);

                    Context.FireEvent<DCP2PGroupStartedEvent>(gprofile);

                    Logging.Info("Connected to Network SSID = " + gprofile.ssid);
                    break;


                case DCWlan::DCEventType.GroupRemoved:
                    Logging.Info("OnDCWlanInterfaceProcessEvent: {0} is handling.", e.type);
                    Context.FireEvent<DCP2PGroupRemovedEvent>();
                    break;

                case DCWlan::DCEventType.P2PConnectResult:
                    // The result is forwarded as it is. P2PEnablingCompleted fires the same event
                    // with Success.
                    var result = (DCWlan::DCP2PVInterface.P2PConnectionResult)(e.eventObj);
                    
                    Context.FireEvent<DCP2PConnectCompletedEvent>(result);
                    Logging.Warn("Connection establishment failed, error code = " + result);
                    break;

                case DCWlan::DCEventType.P2PEnablingCompleted:
                    Context.FireEvent<DCP2PConnectCompletedEvent>(DCWlan::DCP2PVInterface.P2PConnectionResult.Success);
                    Logging.Info("OnDCWlanInterfaceProcessEvent: {0}", e.type);
                    break;

                case DCWlan::DCEventType.ConnectionLost:
                    // ConnectionLost and RadioSwitchCompleted fire this reset event with no args.
                    // Because the event is registered for every state, it reaches OnEnter in any
                    // state.
                    Context.FireEvent<DCResetAdapterEvent>();
                    break;

                case DCWlan::DCEventType.RadioSwitchCompleted:
                    Context.FireEvent<DCResetAdapterEvent>();
                    break;

                default:
                    Logging.Warn("OnDCWlanInterfaceProcessEvent: {0} not handled.", e.type);                    
                    break;
            }
        }

        /// <summary>
        /// Nothing happens without a wlan interface. Radio on only leaves P2PDisabled; radio off
        /// enters P2PDisabled from any other state, through the context's ResetAsync when a context
        /// exists.
        /// </summary>
        private void ProcessRadioStateChange()
        {
            var dc = Context;
            if (dc.WlanVInterface != null)
            {
                if (dc.WlanVInterface.GetRadioState() == DCWlan::DCRadioState.On)
                {
                    if (dc.State == DCState.P2PDisabled)
                    {
                        dc.GoTo(DCState.P2PEnabled);
                    }
                }
                else
                {
                    if (dc.State != DCState.P2PDisabled)
                    {
                        var stateContext = dc.StateContext;
                        if(stateContext != null)
                        {
                            stateContext.ResetAsync(() => dc.GoTo(DCState.P2PDisabled));
                        }
                        else
                        {
                            dc.GoTo(DCState.P2PDisabled);
                        }
                    }
                }
            }
        }
        #endregion

        #region private fields
        /// <summary>
        /// The latest adapter requested during a reset. The flag is false while a reset runs and
        /// starts true so the first request is applied at once.
        /// </summary>
        private DCWlan::DCAdapter _pendingAdapter;
        private bool _isReady = true;

        #endregion
    }
    #endregion
}
