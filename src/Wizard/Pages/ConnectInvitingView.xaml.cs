/*
 * Wizard page shown while an invitation is in progress. It takes the inviting context from the
 * IDCContext once, at construction, exposes that context's remote device, and cancels the
 * invitation when the user closes the wizard or goes back.
 */
using System.Windows;
using System.Windows.Controls;
using Pritebex.DCWlan;
using Pritebex.Toolkit;

namespace DirectConnect.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for ConnectInvitingView.xaml
    /// </summary>
    public partial class ConnectInvitingView : Page
    {
        public ConnectInvitingView()
        {
            InitializeComponent();
        }
    }

    [WizardRegistration("ConnectInvitingView", typeof(ConnectInvitingView))]
    public class ConnectInvitingViewWizard : ObservableObject, IWizard
    {
        public ConnectInvitingViewWizard()
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            ResetInvitingContext(dc);
        }

        /// <summary>
        /// Takes the context only when the state is P2PInviting at that moment; in any other state
        /// RemoteDevice reads null. Nothing here calls it again after construction.
        /// </summary>
        void ResetInvitingContext(IDCContext dc)
        {
            if (dc.State == DCState.P2PInviting)
            {
                InvitingContext = dc.GetStateContext<DCP2PInvitingContext>();
            }
            else
            {
                InvitingContext = null;
            }
        }

        #region RemoteDevice
        public DCP2PDevice RemoteDevice
        {
            get
            {
                if (_invitingContext != null) return _invitingContext.RemoteDevice;
                else return null;
            }
        }
        #endregion

        #region inviting context
        DCP2PInvitingContext _invitingContext = null;
        DCP2PInvitingContext InvitingContext
        {
            get { return _invitingContext; }
            set
            {
                if (_invitingContext != value)
                {
                    _invitingContext = value;
                    RaisePropertyChanged("RemoteDevice");
                }
            }
        }
        #endregion

        #region IWizard
        public void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args)
        {
        }

        public bool OnWizardExiting(IWizardService service, WizardExitMethod method)
        {
            // Other exit methods leave the invitation running; the exit is never vetoed, whatever
            // the cancel event returns.
            if (method == WizardExitMethod.Close || method == WizardExitMethod.GoBack)
            {
                IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
                dc.FireEvent<DCP2PCancelInvitingEvent>();
            }

            return true;
        }
        #endregion
    }
}
