/*
 * View model for the searching-result page, registered for SearchingResultView. On entry it takes
 * a SearchingHistoryDeviceResult as its wizard args and exposes its device and state text for
 * binding. Both properties read null until a result arrives.
 */
using System.Windows;
using Pritebex.Toolkit;

namespace DirectConnect.Wizard.Pages
{        
    /// <summary>
    /// Presents historical devices searching operation result view model.
    /// </summary>    
    [WizardRegistration("SearchingResultView", typeof(SearchingResultView))]
    public class SearchingResultWizard : ObservableObject, IWizard
    {
        #region Construtions.
        public SearchingResultWizard()
        {            
        }
        #endregion

        #region Properties.
        public HistoryDevice Device
        {
            get 
            {
                if (_result == null) return null;
                return _result.Device; 
            }
        }
        
        /// <summary>
        /// State description word.
        /// </summary>
        public string State
        {
            get
            {
                if (_result == null) return null;
                return _result.State;
            }
        }                
        #endregion
                
        #region IWizard Members.
        public void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args)
        {
            // The args are cast directly, so any other type throws InvalidCastException. A single
            // notification for both names refreshes the bindings after the result is replaced.
            _result = (SearchingHistoryDeviceResult)args;                        
            base.RaisePropertyChanged("Device", "State");
        }
             
        public bool OnWizardExiting(IWizardService service, WizardExitMethod method)
        {
            // Never blocks leaving the page, whatever the exit method.
            return true;
        }
        #endregion   

        private SearchingHistoryDeviceResult _result;
    }  
    
    /// <summary>
    /// A argument encapsulates the searching result of a historical device.
    /// </summary>
    public class SearchingHistoryDeviceResult
    {
        public SearchingHistoryDeviceResult(HistoryDevice device, string state)
        {
            Device = device;
            State = state;
        }
        public HistoryDevice Device { get; private set; }
        public string State { get; private set; }
    }    
}
