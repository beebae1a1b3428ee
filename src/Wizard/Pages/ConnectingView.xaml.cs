/*
 * Wizard page shown during a connection attempt; it mirrors the IDCContext's connecting context
 * (remote device and PIN) and lets the user cancel. Entering the page reads the context once and
 * subscribes to StatusChanged, and each status change is posted to the synchronization context
 * captured at construction before the connecting context is read again. A user cancel is tracked
 * in the three-valued _cancelManually, which holds the page open until the connecting context
 * disappears and then closes the wizard.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Pritebex.DCWlan;
using Pritebex.Toolkit;

namespace DirectConnect.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for ConnectingView.xaml
    /// </summary>
    public partial class ConnectingView : Page
    {
        public ConnectingView()
        {
            InitializeComponent();
        }
    }

    [WizardRegistration("ConnectingView", typeof(ConnectingView))]
    public class ConnectingViewWizard : ObservableObject, IWizard
    {
        readonly SynchronizationContext _synchronizationContext;
        public ConnectingViewWizard()
        {
            _synchronizationContext = SynchronizationContext.Current;
        }

        #region formatting strings
        public string XDeviceType
        {
            get { return typeof(DCP2PDevice).Name; }
        }
        #endregion

        #region RemoteDevice
        public DCP2PDevice RemoteDevice
        {
            get
            {
                if (_connectingContext != null) return _connectingContext.RemoteDevice;
                else return null;
            }
        }
        #endregion

        #region Pin
        public string Pin
        {
            get
            {
                if (_connectingContext != null) return _connectingContext.Pin;
                else return null;
            }
        }
        #endregion

        #region IsReady
        public bool IsReady
        {
            get { return true; }
        }
        #endregion

        #region connecting context
        DCP2PConnectingContext _connectingContext = null;
        DCP2PConnectingContext ConnectingContext
        {
            get { return _connectingContext; }
            // An unchanged context still raises IsReady, whose value is always true, so every
            // update produces a notification.
            set
            {
                if (_connectingContext != value)
                {
                    _connectingContext = value;
                    RaisePropertyChanged("RemoteDevice");
                    RaisePropertyChanged("Pin");
                }
                else
                {
                    RaisePropertyChanged("IsReady");
                }
            }
        }
        #endregion

        #region IWizard
        public void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            UpdateConnectingContext(dc);
            dc.StatusChanged += OnDCContextStatusChanged;
        }

        /// <summary>
        /// false: no cancel yet; true: the cancel event returned true and the page waits for the
        /// connecting context to go away; null: it has gone and the wizard is being closed.
        /// </summary>
        bool? _cancelManually = false;
        public bool OnWizardExiting(IWizardService service, WizardExitMethod method)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();

            // Trace: on Close with a connecting context the cancel event returns true, the handler
            // stays subscribed and false is returned, vetoing the exit. Once
            // UpdateConnectingContext sees no context it sets null and CloseAsync exits again,
            // which skips the cancel, unsubscribes and returns true. If the event returns false,
            // the exit proceeds at once.
            if ((method == WizardExitMethod.Close || method == WizardExitMethod.GoBack) && _cancelManually != true && 
                _cancelManually != null && ConnectingContext != null)
            {
                _cancelManually = dc.FireEvent<DCP2PCancelConnectingEvent>();
            }

            if (_cancelManually != true)
            {
                dc.StatusChanged -= OnDCContextStatusChanged;
            }

            // Equivalent to _cancelManually != true.
            return _cancelManually != true || _cancelManually == null;
        }
        #endregion

        #region
        void OnDCContextStatusChanged(object sender, DCStatusChangedEventArgs e)
        {
            _synchronizationContext.Post(s =>
            {
                UpdateConnectingContext((IDCContext)s);
            }, sender);
        }

        void UpdateConnectingContext(IDCContext dc)
        {
            ConnectingContext = dc.GetP2PConnectingContext();

            if (_cancelManually == true && ConnectingContext == null)
            {
                _cancelManually = null;
                CloseAsync();
            }
        }
        #endregion

        #region private helpers
        static void CloseAsync()
        {
            // Uses the context current at call time, which is the captured one when reached
            // through OnDCContextStatusChanged; posting defers GoTo(null) until the current update
            // call has returned.
            var sc = SynchronizationContext.Current;
            var wizard = ServiceLocator.GetInstance<IWizardService>();
            sc.Post(s =>
            {
                ((IWizardService)s).GoTo(null);
            }, wizard);
        }
        #endregion
    }
}
