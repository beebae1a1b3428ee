/*
 * Builds the property pages for one DCDevice. ImportPages scans the executing assembly for classes
 * carrying PropertiesRegistrationAttribute and sorts them by OrderIndex. For each class it creates
 * that class with the device, creates the registered view, and binds the two. PageableWindowModel
 * calls ImportPages lazily, on the first read of Pages.
 */
namespace DirectConnect
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;

    using Pritebex.DCWlan;

    public class DCDevicePropertiesWindowModel : PageableWindowModel
    {
        public DCDevicePropertiesWindowModel(DCDevice device)
        {
            // Every page view model is built with this device, so a null device is rejected here
            // rather than inside each page.
            if(device == null)
                throw new ArgumentNullException("device");

            _device = device;
        }

        public string FriendlyDeviceName
        {
            get
            {
                var name = _device.friendlyName;
                // Falls back to the device's name when friendlyName is null or empty.
                return !string.IsNullOrEmpty(name) ? name : _device.name;
            }
        }

        protected override object[] ImportPages()
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var results = Registration.Scan<PropertiesRegistrationAttribute>(executingAssembly);
            var pages =
                results.OrderBy(result => ((IPropertiesRegistration)result.Attributes.First()).OrderIndex)
                       .Select(result => CreatePage(result));
            return pages.ToArray();
        }

        private object CreatePage(Registration registration)
        {
            // The registered class needs a constructor that accepts a DCDevice; otherwise
            // Activator throws MissingMethodException and no page list is built.
            var pageViewModel = Activator.CreateInstance(registration.Type, _device);
            var discovery = registration.Attributes.First() as IPropertiesRegistration;
            // ViewType must have a parameterless constructor and derive from FrameworkElement, or
            // the cast or the creation throws.
            var page = (FrameworkElement)Activator.CreateInstance(discovery.ViewType);
            page.DataContext = pageViewModel;
            // The window's tab header shows the Tag.
            page.Tag = discovery.Category;
            return page;
        }

        private readonly DCDevice _device;
    }
}
