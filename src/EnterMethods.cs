using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
namespace DirectConnect
{
    /// <summary>
    /// Enter mode
    /// </summary>
    public enum WizardEnterMethod
    {
        /// <summary>
        /// By clickin Enter button
        /// </summary>
        Wizard,
        /// <summary>
        /// Invoked by arguments
        /// </summary>
        Go,
        /// <summary>
        /// By clicking Back button
        /// </summary>
        GoBack
    }
    /// <summary>
    /// Exit mode
    /// </summary>
    public enum WizardExitMethod
    {
        /// <summary>
        /// By clicking Next button
        /// </summary>
        Wizard,
        /// <summary>
        /// Invoked by parameters
        /// </summary>
        Go,
        /// <summary>
        /// By clicking Close button
        /// </summary>
        Close,
        /// <summary>
        /// By clicking Back button
        /// </summary>
        GoBack
    }
}
