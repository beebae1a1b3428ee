/*
 * Class attribute naming a wizard page and its view type, exposed through IWizardRegistration;
 * ConnectStartDisplayWizard uses it to pair the name ConnectStartDisplayView with its view.
 */
using System;
using Pritebex.Remoting;
using Pritebex.Toolkit;

namespace DirectConnect
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class WizardRegistrationAttribute : RegistrationAttribute, IWizardRegistration
    {
        public WizardRegistrationAttribute(string name, Type viewType)
        {
            Name = name;
            ViewType = viewType;
        }

        #region IWizardRegistration implementation
        public string Name { get; private set; }
        public Type ViewType { get; private set; }
        #endregion IWizardRegistration implementation
    }

}
