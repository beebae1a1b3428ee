using System;

namespace DirectConnect
{
    /// <summary>
    /// DirectConnect specific registration attribute, all profiles derive their functionality from this attribute
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Class)]
    public class RegistrationAttribute : System.Attribute
    {
    }

    /// <summary>
    /// Defines a Views binding to a specific device property
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PropertiesRegistrationAttribute : RegistrationAttribute, IPropertiesRegistration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesRegistrationAttribute"/> class.
        /// </summary>
        /// <param name="category">The category which this View belongs to.</param>
        /// <param name="viewType">The type of the View.</param>
        public PropertiesRegistrationAttribute(string category, Type viewType)
        {
            // The category labels the page, such as "General" or "Debug"; viewType is the control
            // shown for it.
            Category = category;
            ViewType = viewType;
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category
        {
            // Set once through the constructor. AllowMultiple = false gives each class a single
            // category.
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of the view.
        /// </summary>
        /// <value>The type of the view.</value>
        public Type ViewType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the order index.
        /// </summary>
        /// <value>The order index.</value>
        public int OrderIndex
        {
            // An optional named argument, 0 when omitted; DebugViewModel sets 1.
            get;
            set;
        }
    }
}
