/*
 * Wizard page that shows the outcome of a connection attempt, handed in as a
 * DCDisplayConnectResult on entry. RemoteDevice and State are read through that result, and the
 * single command returns to ScanningView when the outcome or the connection state allows it.
 */
using System.Windows;
using System.Windows.Controls;
using Pritebex.DCWlan;
using Pritebex.Toolkit;

namespace DirectConnect.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for ConnectResultView.xaml
    /// </summary>
    public partial class ConnectResultView : Page
    {
        public ConnectResultView()
        {
            InitializeComponent();
        }
    }

    [WizardRegistration("ConnectResultView", typeof(ConnectResultView))]
    public class ConnectResultViewWizard : ObservableObject, IWizard
    {
        public ConnectResultViewWizard()
        {
            GoToScanningViewCommand = new DelegateCommand<object>(GotoScanningView, CanGotoScanningView);
        }

        public void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args)
        {
            // A null argument or one of another type gives a null result, so State reports
            // DisplayNotInited and GoToScanningViewCommand is enabled.
            Result = args as DCDisplayConnectResult;
        }

        public bool OnWizardExiting(IWizardService service, WizardExitMethod method)
        {
            return true;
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
                if (_result != null) return _result.RemoteDevice;
                else return null;
            }
        }
        #endregion

        #region State
        public DCDisplayConnectResultState State
        {
            get
            {
                if (_result != null) return _result.ResultState;
                else return DCDisplayConnectResultState.DisplayNotInited;
            }
        }
        #endregion

        #region connect result
        DCDisplayConnectResult _result = null;
        DCDisplayConnectResult Result
        {
            get { return _result; }
            set
            {
                if (_result != value)
                {
                    _result = value;
                    // Both derived properties are notified in one call since both read _result;
                    // the command is re-queried because CanGotoScanningView depends on _result
                    // too.
                    RaisePropertyChanged(new string[] { "RemoteDevice", "State" });
                    GoToScanningViewCommand.RaiseCanExecuteChanged();
                }
            }
        }
        #endregion

        #region commands
        #region GoToScanningViewCommand
        public DelegateCommand<object> GoToScanningViewCommand { get; private set; }
        void GotoScanningView(object parameter)
        {
            IWizardService wizard = ServiceLocator.GetInstance<IWizardService>();
            wizard.GoTo("ScanningView");
        }
        bool CanGotoScanningView(object parameter)
        {
            // Allowed with no result or after Failed, Timeout or ContentProtected. For any other
            // result state it is allowed only while the context is in P2PHosted, so such a result
            // with the context in P2PInviting returns false.
            if (_result == null || _result.ResultState == DCDisplayConnectResultState.Failed ||
                _result.ResultState == DCDisplayConnectResultState.Timeout || 
                _result.ResultState == DCDisplayConnectResultState.ContentProtected)
            {
                return true;
            }
            else
            {
                IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
                if (dc.State == DCState.P2PHosted)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
        #endregion
    }
}
