/*
 * Attribute marking an options page class with its category, view type and order.
 * Registration.Scan finds it as a RegistrationAttribute, and each class may carry only one.
 */
namespace DirectConnect.Options
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class OptionRegistrationAttribute : RegistrationAttribute, OptionRegistration
    {
        public OptionRegistrationAttribute(string category, Type viewType)
        {
            Category = category;
            ViewType = viewType;
        }

        public string Category { get;  private set; }

        public Type ViewType { get; private set; }

        /// <summary>
        /// Optional named argument; it defaults to 0 when omitted.
        /// </summary>
        public int OrderIndex { get; set; }
    }
}
