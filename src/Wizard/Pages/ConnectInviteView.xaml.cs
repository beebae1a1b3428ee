/*
 * Wizard page for a remote device passed in on entry. It lets the user either invite that device
 * or, while already connected, drop the current connection for a new one with it. Both commands
 * read the shared IDCContext for their enabled tests and send their requests to it as events.
 */
using System.Windows;
using System.Windows.Controls;
using Pritebex.DCWlan;
using Pritebex.Toolkit;

namespace DirectConnect.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for ConnectInviteView.xaml
    /// </summary>
    public partial class ConnectInviteView : Page
    {
        public ConnectInviteView()
        {
            InitializeComponent();
        }
    }

    [WizardRegistration("ConnectInviteView", typeof(ConnectInviteView))]
    public class ConnectInviteViewWizard : ObservableObject, IWizard
    {
        public ConnectInviteViewWizard()
        {
            // Both commands must exist before RemoteDevice is first set, because its setter raises
            // CanExecuteChanged on them.
            InviteCommand = new DelegateCommand<object>(Invite, CanInvite);
            StartNewConnectionCommand = new DelegateCommand<object>(StartNewConnection, CanStartNewConnection);
        }

        #region RemoteDevice
        DCP2PDevice _device = null;
        public DCP2PDevice RemoteDevice
        {
            get { return _device; }
            private set
            {
                if (_device != value)
                {
                    _device = value;
                    RaisePropertyChanged("RemoteDevice");
                    // CanInvite and CanStartNewConnection depend on RemoteDevice, so both commands
                    // are re-queried whenever it changes.
                    InviteCommand.RaiseCanExecuteChanged();
                    StartNewConnectionCommand.RaiseCanExecuteChanged();
                }
            }
        }
        #endregion

        #region commands
        #region Invite
        public DelegateCommand<object> InviteCommand { get; private set; }
        void Invite(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            dc.FireEvent<DCP2PInvitePeerEvent>(RemoteDevice);
        }
        bool CanInvite(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            return (RemoteDevice != null) && dc.GetIsP2PEnabled();
        }
        #endregion

        #region StartNewConnection
        public DelegateCommand<object> StartNewConnectionCommand { get; private set; }
        void StartNewConnection(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            // The new-connection request is queued before the disconnect is fired, so it is
            // already in the context's queue when the disconnect event is raised.
            dc.QueueEvent<DCP2PStartNewConnectionEvent>(RemoteDevice);
            dc.FireEvent<DCP2PDisconnectEvent>();
        }
        bool CanStartNewConnection(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            // Requires an existing connection, since the action begins by disconnecting it.
            return (RemoteDevice != null) && dc.GetIsConnected();
        }
        #endregion
        #endregion

        #region IWizard
        public void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args)
        {
            // A hard cast: a null argument gives a null RemoteDevice and disables both commands,
            // while an argument of any other type throws InvalidCastException.
            RemoteDevice = (DCP2PDevice)args;
        }

        public bool OnWizardExiting(IWizardService service, WizardExitMethod method)
        {
            return true;
        }
        #endregion
    }
}
