/*
 * Wizard page where the user types a PIN for a remote device handed in on entry. Each change of
 * the Pin binding re-queries the Okay command, and Okay passes the device and the PIN to the
 * IDCContext's ConnectUsingPin.
 */
using System.Windows;
using System.Windows.Controls;
using Pritebex.DCWlan;
using Pritebex.Toolkit;

namespace DirectConnect.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for ConnectEnterPinView.xaml
    /// </summary>
    public partial class ConnectEnterPinView : Page
    {
        public ConnectEnterPinView()
        {
            InitializeComponent();
        }
    }

    [WizardRegistration("ConnectEnterPinView", typeof(ConnectEnterPinView))]
    public class ConnectEnterPinViewWizard : ObservableObject, IWizard
    {
        public ConnectEnterPinViewWizard()
        {
            // Created before any property can be set, because the Pin setter calls
            // RaiseCanExecuteChanged on it.
            OkayCommand = new DelegateCommand<object>(Okay, CanOkay);
        }

        #region Pin
        string _pin = null;
        public string Pin
        {
            get { return _pin; }
            set
            {
                if (_pin != value)
                {
                    _pin = value;
                    RaisePropertyChanged("Pin");
                    // CanOkay depends on the PIN's length.
                    OkayCommand.RaiseCanExecuteChanged();
                }
            }
        }
        #endregion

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
                }
            }
        }
        #endregion

        #region IWizard
        public void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args)
        {
            // The as cast leaves RemoteDevice null for any argument that is not a DCP2PDevice,
            // which keeps Okay disabled.
            RemoteDevice = args as DCP2PDevice;
        }

        public bool OnWizardExiting(IWizardService service, WizardExitMethod method)
        {
            return true;
        }
        #endregion

        #region Commands
        #region Okay
        DelegateCommand<object> _okayCommand = null;
        public DelegateCommand<object> OkayCommand
        {
            get { return _okayCommand; }
            private set { _okayCommand = value; }
        }
        void Okay(object parameter)
        {
            IDCContext dc = ServiceLocator.GetInstance<IDCContext>();
            dc.ConnectUsingPin(_device, _pin);
        }
        bool CanOkay(object parameter)
        {
            // Requires exactly eight characters: "1234567" or "123456789" keeps the button
            // disabled, "12345678" enables it; the characters are not checked to be digits.
            return _device != null && _pin != null && _pin.Length == 8;
        }
        #endregion
        #endregion
    }
}
