/*
 * View model for the connect setup page. It receives the remote peer as its wizard argument and
 * offers two commands that pass that peer to the DC context: a quick connect and a connect using a
 * random PIN. Both commands are enabled only while a device is set and P2P is enabled. Setting the
 * device re-raises CanExecuteChanged on both commands so that bound controls query them again.
 */
using Pritebex.Remoting;
using Pritebex.Toolkit;
using Pritebex.DCWlan;

namespace DirectConnect.Wizard.Pages
{
    [WizardRegistration("ConnectSetupView", typeof(ConnectSetupView))]
    public class ConnectSetupViewWizard : ObservableObject, IWizard
    {
        public ConnectSetupViewWizard()
        {
            // The commands are created before any RemoteDevice can be set, because the setter
            // raises CanExecuteChanged on both of them.
            this.QuickConnectCommand = new DelegateCommand<object>(this.QuickConnect, this.CanQuickConnect);
            this.ConnectUsingRandomPinCommand = new DelegateCommand<object>(this.ConnectUsingRandomPin, this.CanConnectUsingRandomPin);
        }

        #region RemoteDevice

        private DCP2PDevice _device;

        public DCP2PDevice RemoteDevice
        {
            get { return this._device; }
            private set
            {
                if (this._device != value)
                {
                    this._device = value;
                    this.RaisePropertyChanged("RemoteDevice");

                    // Only a device change re-raises the commands in this class, so a change in
                    // P2P status by itself is not pushed to them from here.
                    this.QuickConnectCommand.RaiseCanExecuteChanged();
                    this.ConnectUsingRandomPinCommand.RaiseCanExecuteChanged();
                }
            }
        }

        #endregion RemoteDevice

        #region QuickConnectCommand

        private DelegateCommand<object> _quickConnectCommand;

        public DelegateCommand<object> QuickConnectCommand
        {
            get { return this._quickConnectCommand; }
            private set
            {
                this._quickConnectCommand = value;
            }
        }

        private void QuickConnect(object parameter)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            // The context chooses how the connection is made; this page only passes the device on.
            context.QuickConnect(this.RemoteDevice);
        }

        private bool CanQuickConnect(object parameter)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            // P2P status is read from the context each time the command is queried, so the answer
            // reflects the moment of the query.
            return this.RemoteDevice != null && context.GetIsP2PEnabled();
        }

        #endregion QuickConnectCommand

        #region ConnectUsingRandomPinCommand

        private DelegateCommand<object> _connectUsingRandomPinCommand;

        public DelegateCommand<object> ConnectUsingRandomPinCommand
        {
            get { return this._connectUsingRandomPinCommand; }
            private set
            {
                this._connectUsingRandomPinCommand = value;
            }
        }

        private void ConnectUsingRandomPin(object parameter)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            context.ConnectUsingRandomPin(this.RemoteDevice);
        }

        private bool CanConnectUsingRandomPin(object parameter)
        {
            IDCContext context = ServiceLocator.GetInstance<IDCContext>();
            return this.RemoteDevice != null && context.GetIsP2PEnabled();
        }

        #endregion ConnectUsingRandomPinCommand

        #region IWizard

        public void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args)
        {
            // args must be a DCP2PDevice or null; null leaves both commands disabled.
            this.RemoteDevice = (DCP2PDevice)args;
        }

        public bool OnWizardExiting(IWizardService service, WizardExitMethod method)
        {
            // Exit is never blocked.
            return true;
        }

        #endregion IWizard

    }
}
