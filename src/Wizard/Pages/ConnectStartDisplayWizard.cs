/*
 * Wizard page that starts showing the display of the peer device passed in and, on completion,
 * moves the wizard to ConnectResultView with a result. OnWizardEnter builds a
 * StartingDisplayContext with a 60-second timeout, subscribes to its completion through the
 * DisplayContext setter and starts it; OnWizardExiting clears and drops that context. Each
 * completion status is mapped to a DCDisplayConnectResult state for the result page.
 */
using Pritebex.Remoting;
using Pritebex.Toolkit;
using Pritebex.DCWlan;

namespace DirectConnect.Wizard.Pages
{
    [WizardRegistration("ConnectStartDisplayView", typeof(DirectConnect.Wizard.Pages.ConnectStartDisplayView))]
    public class ConnectStartDisplayWizard: ObservableObject, IWizard
    {
        #region Fields
        private const double START_DISPLAY_TIMEOUT = 60.0; /* 60s */
        #endregion

        public string XDeviceType
        {
            get
            {
                return typeof(DCP2PDevice).Name;
            }
        }

        public DCP2PDevice RemoteDevice
        {
            get
            {
                if (_displayContext == null)
                    return null;

                return _displayContext.RemoteDevice;
            }
        }

        #region DisplayContext
        /// <summary>
        /// Non-null only between OnWizardEnter and OnWizardExiting, and the completion handler is
        /// attached only while it is set.
        /// </summary>
        private StartingDisplayContext _displayContext;

        private StartingDisplayContext DisplayContext
        {
            get
            {
                return _displayContext;
            }
            set
            {
                if (_displayContext != value)
                {
                    if (_displayContext != null)
                    {
                        _displayContext.StartDisplayCompleted -= DisplayContext_StartDisplayCompleted;
                    }

                    _displayContext = value;

                    if (_displayContext != null)
                    {
                        _displayContext.StartDisplayCompleted += DisplayContext_StartDisplayCompleted;
                    }
                }
            }
        }
        #endregion

        #region IWizard implementation
        /// <summary>
        /// args must be a DCP2PDevice: another type throws InvalidCastException at the cast, and
        /// null reaches StartingDisplayContext, which throws ArgumentNullException.
        /// </summary>
        public void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args)
        {
            DCP2PDevice device = (DCP2PDevice)args;
            DisplayContext = new StartingDisplayContext(device, START_DISPLAY_TIMEOUT);
            DisplayContext.StartDisplay();
        }

        /// <summary>
        /// Clear stops the timeout and detaches the context's own handlers; setting DisplayContext
        /// to null then removes the completion handler, so a completion already posted but not yet
        /// run finds no subscriber. Always returns true.
        /// </summary>
        public bool OnWizardExiting(IWizardService service, WizardExitMethod method)
        {
            DisplayContext.Clear();
            DisplayContext = null;
            return true;
        }
        #endregion

        private void DisplayContext_StartDisplayCompleted(object sender, StartDisplayCompletedEventArgs e)
        {
            // Playing maps to DisplayStreaming; SessionStarted and PlayFailed both map to
            // DisplaySessionReady, as a session exists without a stream; SessionFailed and every
            // other status, such as Timeout or Failed, map to DisplaySessionFailed.
            DCDisplayConnectResult result = null;
            DCP2PDevice device = DisplayContext.RemoteDevice;
            switch (e.Status)
            {
                case StartDisplayStatus.Playing:
                    result = new DCDisplayConnectResult(device, DCDisplayConnectResultState.DisplayStreaming);
                    break;
                case StartDisplayStatus.SessionFailed:
                    result = new DCDisplayConnectResult(device, DCDisplayConnectResultState.DisplaySessionFailed);
                    break;
                case StartDisplayStatus.SessionStarted:
                case StartDisplayStatus.PlayFailed:
                    result = new DCDisplayConnectResult(device, DCDisplayConnectResultState.DisplaySessionReady);
                    break;
                default:
                    result = new DCDisplayConnectResult(device, DCDisplayConnectResultState.DisplaySessionFailed);
                    break;
            }

            IWizardService wizard = ServiceLocator.GetInstance<IWizardService>();
            wizard.GoTo("ConnectResultView", result);
        }
        
    }
}
