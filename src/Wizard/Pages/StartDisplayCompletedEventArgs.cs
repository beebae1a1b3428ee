/*
 * Event data carrying the StartDisplayStatus that a StartingDisplayContext reports on completion.
 */
using System;

namespace DirectConnect.Wizard.Pages
{
    public class StartDisplayCompletedEventArgs: EventArgs
    {
        public StartDisplayCompletedEventArgs(StartDisplayStatus status)
        {
            Status = status;
        }

        public StartDisplayStatus Status { get; private set; }
    }
}
