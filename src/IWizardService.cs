/*
 * Declares the contracts between the wizard service and its pages and popups: registration
 * attributes map a name to a view type, and view models receive enter and exiting calls. In the
 * shown service, a false from OnWizardExiting keeps the current page, a false from OnPopupExiting
 * cancels the popup's close, and TryClosePopup returns how many popups matched the name.
 */
using System;
using System.Collections.Generic;

namespace DirectConnect
{
    public interface IWizard
    {
        void OnWizardEnter(IWizardService service, WizardEnterMethod method, object args);
        bool OnWizardExiting(IWizardService service, WizardExitMethod method);
    }

    public interface IWizardRegistration
    {
        string Name { get; }
        Type ViewType { get; }
    }

    public interface IPopup
    {
        void OnPopupEnter(object args);
        bool OnPopupExiting();
    }

    public interface IPopupRegistration
    {
        string Name { get; }
        Type ViewType { get; }
    }

    public interface IPropertiesRegistration
    {
        string Category { get; }
        Type ViewType { get; }
        int OrderIndex { get; }
    }

    public interface IWizardService
    {
        void WizardTo(string name, object args);
        void WizardTo(string name);
        void GoTo(string name, object args);
        void GoTo(string name);
        string WizardName { get; }
        void PopUp(string name, object args);
        void PopUp(string name);
        IEnumerable<object> GetPopup(string name);
        int TryClosePopup(string name);
        bool Activate();
    }
}
