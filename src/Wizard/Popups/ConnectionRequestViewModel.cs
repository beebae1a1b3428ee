/*
 * Backs the popup shown for an incoming peer-to-peer connection request. The wizard service
 * creates this view model and hands it the request through OnPopupEnter before binding it to the
 * view. The view then binds to RemoteDevice and to the two commands. Accept passes the request on
 * to the connection context and closes the popup by its registered name.
 */
using System.Windows;
using System.Windows.Controls;
using Pritebex.Toolkit;
using DirectConnect;
using Pritebex.DCWlan;

namespace DirectConnect.Wizard.Popups
{
    /// <summary>
    /// The name registered here is the one Accept and Deny later pass to TryClosePopup, so the two
    /// must stay in step.
    /// </summary>
    [PopupRegistration("ConnectionRequestView", typeof(ConnectionRequestView))]
    public class ConnectionRequestViewModel : ObservableObject, IPopup
    {
        /// <summary>
        /// Null until OnPopupEnter runs; it is set through RequestArgs so that bindings and
        /// commands are notified.
        /// </summary>
        private DCP2PConnectionRequestArgs _requestArgs;

        private DelegateCommand<object> _acceptCommand;

        private DelegateCommand<object> _denyCommand;
        public ConnectionRequestViewModel()
        {
            this.AcceptCommand = new DelegateCommand<object>(this.Accept);
            this.DenyCommand = new DelegateCommand<object>(this.Deny);
        }


        /// <summary>
        /// Looked up afresh on each read. It is null when no request is held or the context has no
        /// P2P interface; otherwise it is the peer info for the request's device address.
        /// </summary>
        public DCP2PDevice RemoteDevice
        {
            get
            {
                if (this._requestArgs != null)
                {
                    IDCContext dc = ServiceLocator.GetInstance<IDCContext>();

                    DCP2PVInterface p2pVIF = dc.P2PVInterface;
                    if (p2pVIF != null)
                    {
                        DCP2PConnectionRequest request = this._requestArgs.Request;
                        return p2pVIF.GetPeerInfo(request.deviceAddr);
                    }
                }
                return null;
            }
        }

        private DCP2PConnectionRequestArgs RequestArgs
        {
            get
            {
                return _requestArgs;
            }
            set
            {
                if (this._requestArgs != value)
                {
                    this._requestArgs = value;
                    // RemoteDevice has no field of its own, so its change is raised here, where
                    // its input changes.
                    RaisePropertyChanged("RemoteDevice");
                    
                    this.AcceptCommand.RaiseCanExecuteChanged();
                    this.DenyCommand.RaiseCanExecuteChanged();
                }
            }
        }

        #region IPopup interface

        public void OnPopupEnter(object args)
        {
            // The cast throws InvalidCastException for any other argument type; a null argument
            // leaves the request null.
            this.RequestArgs = (DCP2PConnectionRequestArgs)args;
        }

        public bool OnPopupExiting()
        {
            // Never blocks closing, so Popup_Closing in the wizard service always lets this popup
            // close.
            return true;
        }

        #endregion

        #region Accept
        public DelegateCommand<object> AcceptCommand
        {
            get { return this._acceptCommand; }
            private set
            {
                if (this._acceptCommand != value)
                {
                    this._acceptCommand = value;
                    RaisePropertyChanged("AcceptCommand");
                }
            }
        }

        /// <summary>
        /// Passes the stored request to the context and closes the popup; the request is not
        /// checked here, so Accept before OnPopupEnter passes null.
        /// </summary>
        private void Accept(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            dc.ProcessConnetionRequest(this._requestArgs);
            ServiceLocator.GetInstance<IWizardService>().TryClosePopup("ConnectionRequestView");
        }

        #endregion

        #region Deny
        public DelegateCommand<object> DenyCommand
        {
            get { return this._denyCommand; }
            private set
            {
                if (this._denyCommand != value)
                {
                    this._denyCommand = value;
                    RaisePropertyChanged("DenyCommand");
                }
            }
        }
        #endregion

        /// <summary>
        /// Deny does not answer the request; it only closes the popup.
        /// </summary>
        private void Deny(object parameter)
        {
            ServiceLocator.GetInstance<IWizardService>().TryClosePopup("ConnectionRequestView");
        }

    }
}
