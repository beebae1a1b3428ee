/*
 * Drives one shared wizard window and any number of popup windows, both built from name
 * registrations found by reflection over the executing assembly. To navigate, the service asks the
 * current page's view model to exit and detaches it. It then creates the named view and view
 * model, shows the view and pushes the name and arguments onto a history stack whose top is the
 * current page. WizardTo keeps this history, while GoTo and closing the window clear it; going
 * back re-creates the previous page from its stored arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using Pritebex.Toolkit.Controls;
using Pritebex.Toolkit;
using Pritebex.DCWlan;
using Pritebex.Trace;
using System.Reflection;

namespace DirectConnect
{
    public class WizardService : IWizardService
    {
        /// <summary>
        /// Created lazily by GetWizardWindow and set to null in WizardWindow_Closed, so the next
        /// page opens in a new window.
        /// </summary>
        private Wizard.WizardWindow _wizardWindow;

        private readonly Dictionary<string, WizardDefine> _wizardTypes = new Dictionary<string, WizardDefine>();
        /// <summary>
        /// History of shown pages, with the current page on top; ExitCurrentWizard treats an empty
        /// stack as no page shown.
        /// </summary>
        private readonly Stack<WizardOperation> _wizardOperations = new Stack<WizardOperation>();

        private readonly Dictionary<string, PopupDefine> _popupTypes = new Dictionary<string, PopupDefine>();
        /// <summary>
        /// Open popups; several may share a name, because PopUp does not check for one already
        /// open.
        /// </summary>
        private readonly List<Window> _popups = new List<Window>();

        public WizardService()
        {
            ImportDefines();
        }

        private void ImportDefines()
        {
            Assembly executeAssembly = Assembly.GetExecutingAssembly();
            IEnumerable<Registration> registrations = Registration.Scan<RegistrationAttribute>(executeAssembly);

            foreach (var registration in registrations)
            {
                foreach (var attribute in registration.Attributes)
                {
                    // The two checks are independent, so an attribute implementing both interfaces
                    // registers a page and a popup under its name.
                    if (attribute is IWizardRegistration)
                    {
                        var wizard = (IWizardRegistration)attribute;
                        // Dictionary.Add throws ArgumentException on a repeated name, which makes
                        // the constructor fail.
                        this._wizardTypes.Add(wizard.Name, new WizardDefine(wizard.ViewType, registration.Type));
                    }

                    if (attribute is IPopupRegistration)
                    {
                        var popup = (IPopupRegistration)attribute;
                        this._popupTypes.Add(popup.Name, new PopupDefine(popup.ViewType, registration.Type));
                    }

                }
            }
        }

        #region Wizard API
        /// <summary>
        /// A request for the page already on top refreshes it in place. With no page shown,
        /// ExitCurrentWizard returns null, and null == false is false, so navigation goes on. The
        /// Wizard exit method leaves the stack alone, so the new page is pushed above the old one,
        /// which stays reachable by going back.
        /// </summary>
        public void WizardTo(string name, object args)
        {
            if (this.TryUpdateCurrentWizard(name, args))
            {
                return;
            }

            // A page that blocks its exit stays.
            if (this.ExitCurrentWizard(WizardExitMethod.Wizard) == false)
            {
                return;
            }

            // With a null name, EnterNewWizard returns false without showing anything, which
            // leaves the content cleared by the exit.
            this.EnterNewWizard(WizardEnterMethod.Wizard, name, args);

            // A window left with no content is closed.
            if (_wizardWindow != null && _wizardWindow.Content == null)
            {
                _wizardWindow.Close();
            }
        }

        public void WizardTo(string name)
        {
            this.WizardTo(name, null);
        }

        /// <summary>
        /// Follows the same flow as WizardTo, but the Go exit method clears the history, so the new
        /// page becomes the only entry.
        /// </summary>
        public void GoTo(string name, object args)
        {
            if (this.TryUpdateCurrentWizard(name, args))
            {
                return;
            }

            if (this.ExitCurrentWizard(WizardExitMethod.Go) == false)
            {
                return;
            }

            this.EnterNewWizard(WizardEnterMethod.Go, name, args);

            if (_wizardWindow != null && _wizardWindow.Content == null)
            {
                _wizardWindow.Close();
            }
        }

        public void GoTo(string name)
        {
            this.GoTo(name, null);
        }

        public string WizardName
        {
            get 
            { 
                if (this._wizardOperations.Count > 0)
                {
                    return this._wizardOperations.Peek().Name;
                }
                return null;
            }
        }

        #endregion

        #region Wizard Inner
        /// <summary>
        /// Bound as the window's go-back command. The exit pops the current entry, then the
        /// previous entry is popped and re-entered, which pushes it again. Example: history [A, B]
        /// becomes [A] after the exit, empty after the pop, and [A] again once A is re-created with
        /// its stored arguments as a new view model.
        /// </summary>
        private void WizardGoBack(object parameter)
        {
            var result = this.ExitCurrentWizard(WizardExitMethod.GoBack);
            if (result ?? false)
            {
                var operation = this._wizardOperations.Pop();
                this.EnterNewWizard(WizardEnterMethod.GoBack, operation.Name, operation.Arguments);
            }
        }

        private bool CanWizardGoBack(object parameter)
        {
            // Requires a page below the current one, so the second Pop in WizardGoBack has an
            // entry to take.
            return this._wizardOperations.Count > 1;
        }

        /// <summary>
        /// Does not exit the current page, so callers run ExitCurrentWizard first. A null name
        /// returns false and an unregistered one throws InvalidOperationException; on success the
        /// page is shown before its entry is pushed.
        /// </summary>
        public bool EnterNewWizard(WizardEnterMethod method, string name, object args)
        {
            if (name == null)
            {
                return false;
            }

            WizardDefine wd = null;
            if (this._wizardTypes.TryGetValue(name, out wd))
            {
                FrameworkElement wizard = wd.CreateWizard(this, method, args);
                this.ShowWizard(wizard);

                var op = new WizardOperation(name, args);
                this._wizardOperations.Push(op);
                this.RaiseWizardCanExecuteGoBackChanged();
            }
            else 
            {
                throw new InvalidOperationException(string.Format("Unable to create wizard {0}.", name));
            }

            return true;
        }

        /// <summary>
        /// When the named page is already on top, its view model gets an exiting call, whose result
        /// is ignored, then an enter call with the new arguments. The stack stays unchanged and the
        /// window is brought forward; the name match is case-sensitive.
        /// </summary>
        public bool TryUpdateCurrentWizard(string name, object args)
        {
            if (this._wizardOperations.Count == 0)
            {
                return false;
            }

            var wizardOp = this._wizardOperations.Peek();
            if (wizardOp.Name.Equals(name))
            {
                Logging.Warn("We have on the wizard {0} already.", wizardOp.Name);
                FrameworkElement currentWizard = (FrameworkElement)this._wizardWindow.Content;
                IWizard oldWizard = (IWizard)currentWizard.DataContext;
                oldWizard.OnWizardExiting(this, WizardExitMethod.Wizard);
                oldWizard.OnWizardEnter(this, WizardEnterMethod.Wizard, args);
                this._wizardWindow.Show();
                this._wizardWindow.Activate();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when no page is shown, false when the page's view model refuses, and true
        /// once the page is detached. The history then changes by method: GoBack pops one entry, Go
        /// and Close clear it, and Wizard leaves it for the caller to push onto.
        /// </summary>
        private bool? ExitCurrentWizard(WizardExitMethod method)
        {
            if (this._wizardOperations.Count == 0)
            {
                return null;
            }

            FrameworkElement currentWizard = (FrameworkElement)this._wizardWindow.Content;
            IWizard wizard = currentWizard.DataContext as IWizard;
            // A view model that does not implement IWizard is never asked and cannot block.
            if (wizard != null && wizard.OnWizardExiting(this, method) == false)
            {
                Logging.Warn("The current wizard {0} prevent from wizarding to next wizard.", currentWizard.Name);
                return false;
            }

            // dispose wizard
            currentWizard.DataContext = null;
            this._wizardWindow.Content = null;


            // update wizard operations stack
            if (method == WizardExitMethod.GoBack)
            {
                this._wizardOperations.Pop();
                this.RaiseWizardCanExecuteGoBackChanged();
            }
            else if (method == WizardExitMethod.Go || method == WizardExitMethod.Close)
            {
                this._wizardOperations.Clear();
                this.RaiseWizardCanExecuteGoBackChanged();
            }

            return true;
        }

        private void ShowWizard(FrameworkElement wizard)
        {
            Window wizardWindow = this.GetWizardWindow();
            wizardWindow.Content = wizard;
            if (wizard != null)
            {
                // The window takes the page's flow direction, so a right-to-left page lays out the
                // whole window right to left.
                wizardWindow.FlowDirection = wizard.FlowDirection;
            }
            // we have shared wizard window, so we need to show again and activate again.
            wizardWindow.Show();
            wizardWindow.ForceActivate();
        }

        private void RaiseWizardCanExecuteGoBackChanged()
        {
            if (this._wizardWindow != null)
            {
                // Raising this lets the back button re-query CanWizardGoBack after the stack has
                // changed.
                var goBackCmd = (DelegateCommand<object>)this._wizardWindow.GoBackCommand;
                goBackCmd.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Creates the window once and wires the go-back command and the Closing and Closed
        /// handlers to that instance; later calls reuse it until it closes.
        /// </summary>
        private Window GetWizardWindow()
        {
            if (this._wizardWindow != null)
            {
                return this._wizardWindow;
            }

            this._wizardWindow = new Wizard.WizardWindow();
            this._wizardWindow.GoBackCommand = new DelegateCommand<object>(WizardGoBack, CanWizardGoBack);
            this._wizardWindow.Closing += new CancelEventHandler(WizardWindow_Closing);
            this._wizardWindow.Closed += new EventHandler(WizardWindow_Closed);
            return this._wizardWindow;
        }


        private void WizardWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancels only when the page refuses. A null result (no page) ?? true and a true
            // result both give Cancel false, while false gives Cancel true.
            e.Cancel = !(this.ExitCurrentWizard(WizardExitMethod.Close) ?? true);
        }

        /// <summary>
        /// Unhooks the handlers and drops the command and the window reference, so GetWizardWindow
        /// builds and wires a fresh window next time.
        /// </summary>
        private void WizardWindow_Closed(object sender, EventArgs e)
        {
            this._wizardWindow.Closing -= new CancelEventHandler(WizardWindow_Closing);
            this._wizardWindow.Closed -= new EventHandler(WizardWindow_Closed);
            this._wizardWindow.GoBackCommand = null;
            this._wizardWindow = null;

            ExperimentalGC.Collect();
        }

        #endregion

        #region Wizard operation
        /// <summary>
        /// Keeps each page's name and arguments so WizardGoBack can re-create it.
        /// </summary>
        private class WizardOperation
        {
            public WizardOperation(string name, object args)
            {
                this.Name = name;
                this.Arguments = args;
            }
            public string Name { get; private set; }
            public object Arguments { get; private set; }
        }

        #endregion

        #region Wizard define
        private class WizardDefine : ViewViewModelDefine
        {
            public WizardDefine(Type viewType, Type viewModeType)
                : base(viewType, viewModeType)
            {
            }

            /// <summary>
            /// Activator.CreateInstance needs a public parameterless constructor on both types. The
            /// view model receives OnWizardEnter with the arguments before it becomes the
            /// DataContext.
            /// </summary>
            public FrameworkElement CreateWizard(WizardService service, WizardEnterMethod method, object args)
            {
                FrameworkElement wizard = (FrameworkElement)Activator.CreateInstance(this.ViewType);
                object wizardViewModel = Activator.CreateInstance(this.ViewModelType);
                IWizard iWizard = wizardViewModel as IWizard;
                if (iWizard != null)
                {
                    iWizard.OnWizardEnter(service, method, args);
                }
                wizard.DataContext = wizardViewModel;
                return wizard;
            }
        }
        #endregion

        #region Popup
        private class PopupDefine : ViewViewModelDefine
        {
            public PopupDefine(Type viewType, Type viewModeType)
                : base(viewType, viewModeType)
            {
            }

            /// <summary>
            /// Works like CreateWizard, but the view type must be a Window and the view model
            /// receives OnPopupEnter.
            /// </summary>
            public Window CreatPopup(WizardService service, object args)
            {
                Window popup = (Window)Activator.CreateInstance(this.ViewType);
                object popupViewModel = Activator.CreateInstance(this.ViewModelType);
                IPopup iPopup = popupViewModel as IPopup;
                if (iPopup != null)
                {
                    iPopup.OnPopupEnter(args);
                }
                popup.DataContext = popupViewModel;
                return popup;
            }
        }
        #endregion

        #region Popup API

        public void PopUp(string name, object args)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            PopupDefine pd = null;
            if (this._popupTypes.TryGetValue(name, out pd))
            {
                this.ShowPopup(name, pd, args);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Unable to create Popup {0}.", name));
            }
        }

        public void PopUp(string name)
        {
            this.PopUp(name, null);
        }

        /// <summary>
        /// Returns a deferred query over the live list, so it reflects the popups open when it is
        /// enumerated, not when it was called.
        /// </summary>
        public IEnumerable<object> GetPopup(string name)
        {
            var result = from p in this._popups where p.Name == name select p;
            return result;
        }

        public int TryClosePopup(string name)
        {
            // ToList takes a snapshot because each Close raises Closed, which removes the popup
            // from _popups while the loop runs.
            var result = this._popups.Where(p => p.Name == name).ToList();
            foreach (var p in result)
            {
                p.Close();
            }

            // The count includes popups whose view model cancelled the close, so it is the number
            // matched, not the number closed.
            return result.Count;
        }

        private void ShowPopup(string name, PopupDefine pd, object args)
        {
            Window popup = pd.CreatPopup(this, args);
            // GetPopup and TryClosePopup match on this name.
            popup.Name = name;
            popup.Closing += new CancelEventHandler(Popup_Closing);
            popup.Closed += new EventHandler(Popup_Closed);
            this._popups.Add(popup);
            popup.Show();
            popup.Activate();
        }

        private void Popup_Closing(object sender, CancelEventArgs e)
        {
            Window popup = (Window)sender;

            IPopup ipopup = popup.DataContext as IPopup;
            if (ipopup != null)
            {
                e.Cancel = !ipopup.OnPopupExiting();
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            Window popup = (Window)sender;
            popup.Closing -= new CancelEventHandler(this.Popup_Closing);
            popup.Closed -= new EventHandler(this.Popup_Closed);

            popup.DataContext = null;

            this._popups.Remove(popup);
            ExperimentalGC.Collect();
        }
        #endregion

        #region IWiazrd Members


        public bool Activate()
        {
            // Returns false when no wizard window is open; otherwise it returns the result of
            // ForceActivate.
            return this._wizardWindow != null && this._wizardWindow.ForceActivate();
        }

        #endregion
    }
}
