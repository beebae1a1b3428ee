/*
 * Routes connection-wizard events from the DC context to wizard views and records connected
 * devices in a history store. The constructor subscribes six handlers to wizard events and, when a
 * display context is available, one handler for its device changes. When a connection completes,
 * the handler shows the result view in most cases. It hands off to the start-display view through
 * TryToStartDisplayWizard only when display start is allowed, the connection succeeded and a
 * display context exists, and it falls back to the result view if that hand-off fails. Services
 * are resolved from the service locator each time they are used and the class has no fields.
 */
using System;
using System.Linq;
using Pritebex.DCWiFiDisplay;
using Pritebex.DCWlan;

namespace DirectConnect
{
    public sealed class DCDisplayWizardManager : IDCDisplayWizardManager
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DCDisplayWizardManager()
        {
            #region Wizard events.
            // The context is used without a null check, unlike the display context resolved below.
            var context = Pritebex.Toolkit.ServiceLocator.GetInstance<IDCContext>();
            context.SubscribeWizardEvent<DCWizardConnectStartedEvent>(OnWizardConnectStarted);
            context.SubscribeWizardEvent<DCWizardConnectCompletedEvent>(OnWizardConnectCompleted);
            context.SubscribeWizardEvent<DCWizardConnectEnterPinEvent>(OnWizardConnectEnterPin);
            context.SubscribeWizardEvent<DCWizardConnectInvitedEvent>(OnWizardConnectInvited);
            context.SubscribeWizardEvent<DCWizardConnectRequestEvent>(OnWizardConnectRequest);
            context.SubscribeWizardEvent<DCWizardConnectSetupEvent>(OnWizardConnectSetup);
            #endregion

            // The display context is optional. DevicesChanged is hooked only when the locator
            // returns one, so without it no device is added to history through
            // OnDisplayContextDevicesChanged.
            var ddc = Pritebex.Toolkit.ServiceLocator.GetInstance<IDCDisplayContext>(null);
            if (ddc != null)
            {
                ddc.DevicesChanged += OnDisplayContextDevicesChanged;
            }
        }

        #region DCContext events handler.
        /// <summary>
        /// Like every handler here it returns true whatever happens, and navigation is its only
        /// effect.
        /// </summary>
        private bool OnWizardConnectStarted(object sender, object args)
        {
            WizardService.GoTo("ConnectingView");
            return true;
        }

        private bool OnWizardConnectCompleted(object sender, object result)
        {
            // The payload is hard-cast, so anything other than a DCP2PConnectResult throws
            // InvalidCastException, and a null payload fails on the next line.
            var connectResult = (DCP2PConnectResult)result;
            var device = connectResult.RemoteDevice;
            var state = connectResult.ResultState;

            // There are three outcomes. If display start is not allowed, the result view is shown,
            // and history is updated only for Success. If start is allowed but the connection
            // failed or there is no display context, the result view is shown with no history
            // update. Otherwise the start-display view is tried. For example, with
            // AutoStartDisplay off and state Success, the device is added to history and then
            // ConnectResultView opens.
            var canStart = GetCanStartDisplay(device);
            if (canStart == false)
            {
                if (state == DCP2PConnectResultState.Success)
                {
                    UpdateHistoryDevice(device);
                }
                // The enum cast maps by numeric value, so each DCP2PConnectResultState member must
                // share its number with the matching DCDisplayConnectResultState member.
                var displayResult = new DCDisplayConnectResult(device, (DCDisplayConnectResultState)state);
                WizardService.GoTo("ConnectResultView", displayResult);
                return true;
            } //!canStart 

            var ddc = Pritebex.Toolkit.ServiceLocator.GetInstance<IDCDisplayContext>(null);
            if (state != DCP2PConnectResultState.Success || ddc == null)
            {
                var displayResult = new DCDisplayConnectResult(device, (DCDisplayConnectResultState)state);
                WizardService.GoTo("ConnectResultView", displayResult);
                return true;
            } //ddc == null

            // This is reached only with state Success and a display context. If the device has no
            // display proxy, the result view receives Success cast to the display enum.
            var res = TryToStartDisplayWizard(ddc, device);
            if (res == false)
            {
                var displayResult = new DCDisplayConnectResult(device, (DCDisplayConnectResultState)state);
                WizardService.GoTo("ConnectResultView", displayResult);
            } //failed to start DisplayWizard.

            return true;
        }


        private bool OnWizardConnectEnterPin(object sender, object device)
        {
            WizardService.WizardTo("ConnectEnterPinView", device);
            return true;
        }


        private bool OnWizardConnectInvited(object sender, object device)
        {
            WizardService.WizardTo("ConnectInvitingView", device);

            return true;
        }


        private bool OnWizardConnectRequest(object sender, object args)
        {
            // The service is held in a local so the popup check and the PopUp call use one
            // resolved instance.
            var wizardService = WizardService;

            const string viewName = "ConnectionRequestView";
            // While a ConnectionRequestView popup is already open, a further request is logged and
            // dropped, so this handler never stacks a second one.
            var requestPopUp = wizardService.GetPopup(viewName).FirstOrDefault();
            if (requestPopUp != null)
            {
                Logging.Warn("DCWizardConnectRequestEventHandler: Ignore the event since we have a pop up the reqeust view already.");
            }
            else
            {
                wizardService.PopUp(viewName, args);
            }

            return true;
        }

        private bool OnWizardConnectSetup(object sender, object device)
        {
            WizardService.WizardTo("ConnectSetupView", device);
            return true;
        }

        #endregion

        /// <summary>
        /// The service is looked up from the locator on every read; no instance is kept.
        /// </summary>
        private IWizardService WizardService
        {
            get
            {
                return Pritebex.Toolkit.ServiceLocator.GetInstance<IWizardService>();
            }
        }
        /// <summary>
        /// The save result is logged and returned, but OnDisplayContextDevicesChanged does not use
        /// it.
        /// </summary>
        private bool SaveDisplayDeviceNetworkInfo(IDCDisplayDeviceProxy displayDevice)
        {
                IDCContext dc = Pritebex.Toolkit.ServiceLocator.GetInstance<IDCContext>();
                bool ret = dc.SaveDeviceNetworkInfo(displayDevice.Target);
                Logging.Info("DCDisplayWizardManager: Save disaplay device network info {0}.", ret);
                return ret;
        }


        /// <summary>
        /// Builds a history entry from a display proxy. FriendlyName falls back to DeviceName when
        /// it is null, and both addresses are formatted with
        /// PhysicalAddressFormatter.ToFriendlyString.
        /// </summary>
        private void UpdateHistoryDevice(IDCDisplayDeviceProxy device)
        {
            var t = Pritebex.Toolkit.ServiceLocator.GetInstance<IExperienceTracker>();
            var hd = new HistoryDevice
            {
                DeviceName = device.DeviceName,
                FriendlyName =(device.FriendlyName ?? device.DeviceName),
                DeviceType = device.DeviceType,
                MacAddress = Pritebex.Toolkit.PhysicalAddressFormatter.ToFriendlyString(device.MacAddress),
                P2PMacAddress = Pritebex.Toolkit.PhysicalAddressFormatter.ToFriendlyString(device.P2PMacAddress),
            };

            t.AddHistoryDevice(hd);
        }

        /// <summary>
        /// Looks up the full device record in the connected P2P context and records nothing if
        /// either the context or the device is missing. MacAddress comes from that record, but
        /// P2PMacAddress comes from the passed P2P device.
        /// </summary>
        private void UpdateHistoryDevice(DCP2PDevice p2pDevice)
        {
            var dc = Pritebex.Toolkit.ServiceLocator.GetInstance<IDCContext>();
            var ctx = dc.GetP2PConnectedContext();
            if (ctx != null)
            {
                var device = ctx.GetDevice(p2pDevice);
                if (!ReferenceEquals(device, null))
                {
                    var hd = new HistoryDevice
                                 {
                                     DeviceName = device.name,
                                     FriendlyName = (device.friendlyName ?? device.name),
                                     DeviceType = device.type,
                                     MacAddress = Pritebex.Toolkit.PhysicalAddressFormatter.ToFriendlyString(device.macAddress),
                                     P2PMacAddress = Pritebex.Toolkit.PhysicalAddressFormatter.ToFriendlyString(p2pDevice.p2pDeviceAddress)
                                 };
                    var t = Pritebex.Toolkit.ServiceLocator.GetInstance<IExperienceTracker>();
                    t.AddHistoryDevice(hd);
                }
            }
        }

        /// <summary>
        /// Returns true only when the context reports display enabled and the AutoStartDisplay
        /// setting, which defaults to true, is on.
        /// </summary>
        private bool GetCanStartDisplay(DCP2PDevice device)
        {
            var dc = Pritebex.Toolkit.ServiceLocator.GetInstance<IDCContext>();
            return dc.GetIsDisplayEnabled() && Settings.Get<bool>("AutoStartDisplay", true);
        }

        /// <summary>
        /// add history device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDisplayContextDevicesChanged(object sender, DCDisplayContextDeviceChangedEventArgs e)
        {
            // The sender is cast to IDCDisplayContext, which matches the context this handler is
            // attached to in the constructor. Only Add is handled and other actions are ignored;
            // an Add whose MAC address yields no proxy records nothing.
            var ddc = (IDCDisplayContext)sender;
            #region AddDevice
            if (e.Action == DCDisplayContextDeviceChangedAction.Add)
            {
                var device = ddc.GetDisplayProxy(e.DeviceMacAddress);
                if (device != null)
                {
                    // Network info is saved only when DirectConnectSavePersistent is set (default
                    // false), and the save happens before the history update.
                    if (Settings.Get("DirectConnectSavePersistent", false))
                    {
                        SaveDisplayDeviceNetworkInfo(device);
                    }

                    UpdateHistoryDevice(device);
                }
            }//AddDevice
            #endregion
        }


        /// <summary>
        /// The device is P2P device.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>

        private bool TryToStartDisplayWizard(IDCDisplayContext ddc, DCP2PDevice device)
        {
            // Navigation passes the P2P device, not the display proxy, to ConnectStartDisplayView.
            // Returning false makes OnWizardConnectCompleted show the result view instead.
            var displayDevice = ddc.GetDisplayProxy(device);
            if (displayDevice != null)
            {
                Logging.Info("DCDisplayWizardManager: The display device {0} wizard to display.", displayDevice.DeviceName);
                WizardService.GoTo("ConnectStartDisplayView", device);
                return true;
            }

            Logging.Warn("DCDisplayWizardManager: The device {0} is not a display device.", device.Description);
            return false;
        }

      }

    /// <summary>
    /// This is the payload handed to ConnectResultView. The internal constructor means only this
    /// assembly creates it, and no code here changes its properties after construction.
    /// </summary>
    public class DCDisplayConnectResult
    {
        internal DCDisplayConnectResult(DCP2PDevice device, DCDisplayConnectResultState state)
        {
            RemoteDevice = device;
            ResultState = state;
        }

        public DCP2PDevice RemoteDevice { get; private set; }
        public DCDisplayConnectResultState ResultState { get; private set; }
    }
}
