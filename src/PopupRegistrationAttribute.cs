/*
 * Class attribute giving a popup its name and the view type shown for it, exposed through
 * IPopupRegistration; a class can carry at most one.
 */
using System;
using Pritebex.Toolkit;
using Pritebex.Remoting;

namespace DirectConnect
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PopupRegistrationAttribute : RegistrationAttribute, IPopupRegistration
    {
        public PopupRegistrationAttribute(string name, Type viewType)
        {
            Name = name;
            ViewType = viewType;
        }

        #region IPopupRegistration implementation
        public string Name { get; private set; }
        public Type ViewType { get; private set; }
        #endregion IPopupRegistration implementation
    }

}
