/*
 * Declares the handler signature for start-display completion and a six-value status enum numbered
 * 0 (SessionStarted) to 5 (Failed).
 */
using System.Windows;
using DirectConnect.Management;

namespace DirectConnect.Wizard.Pages
{
    public delegate void StartDisplayCompletedEventHandler(object sender, StartDisplayCompletedEventArgs e);  

    public enum StartDisplayStatus
    {
        SessionStarted,
        SessionFailed,
        PlayFailed,
        Playing,
        Timeout,
        Failed
    }
}
