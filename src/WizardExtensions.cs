/*
 * Picks how to start a peer-to-peer connection with a chosen device. The choice depends on the
 * current state, on whether the device can be reconnected, on the configured connection method and
 * on which methods the device supports.
 */
using System;
using Pritebex.Toolkit;
using DirectConnect.Wizard.Popups;
using Pritebex.DCWlan;

namespace DirectConnect
{
    public static class WizardExtensions
    {
        /// <summary>
        /// The DirectConnectConnectionMethod setting is compared with these values. Setup is the
        /// default and matches neither of the first two branches, so the device's support decides.
        /// </summary>
        private const string CONNECT_QUICK = "QuickConnect";
        private const string CONNECT_PIN = "Pin";
        private const string CONNECT_SETUP = "Setup";

        public static void WizardConnect(this IDCContext dc, DCP2PDevice device)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            // A hosting context opens the invite wizard page instead of connecting; a connected
            // one fires a new-connection event, and a reconnectable device fires a reconnect
            // event.
            if (dc.State == DCState.P2PHostedScanning || dc.State == DCState.P2PHosted)
            {
                var wizardService = ServiceLocator.GetInstance<IWizardService>();
                wizardService.WizardTo("ConnectInviteView", device);
            }
            else if (dc.State == DCState.P2PConnectedScanning || dc.State == DCState.P2PConnected)
            {
                dc.FireEvent<DCP2PStartNewConnectionEvent>(device);
            }
            else if (dc.IsReconnectable(device))
            {
                dc.FireEvent<DCP2PReconnectEvent>(device);
            }
            else
            {
                string connectMethod = Settings.Get<string>("DirectConnectConnectionMethod", CONNECT_SETUP);

                // The setting wins only when the device supports the chosen method; otherwise the
                // device's support decides. Example: with the setting Pin and a push-button-only
                // device, the Pin branch and the both-methods branch are skipped, and the device
                // is quick-connected.
                if (connectMethod == CONNECT_QUICK && device.configMethodSupportPBC)
                {
                    dc.QuickConnect(device);
                }
                else if (connectMethod == CONNECT_PIN && device.configMethodSupportEnterPin)
                {
                    dc.ConnectUsingRandomPin(device);
                }
                else if (device.configMethodSupportPBC && device.configMethodSupportEnterPin)
                {
                    dc.FireEvent<DCP2PStartNewConnectionEvent>(device);
                }
                else if (device.configMethodSupportPBC)
                {
                    dc.QuickConnect(device);
                }
                else if (device.configMethodSupportEnterPin)
                {
                    dc.ConnectUsingRandomPin(device);
                }
                else
                {
                    // With no advertised method the setting alone decides, and the default Setup
                    // ends in the general connection event.
                    Logging.Warn("WizardConnect: The device doesn't support any WPS method, we assume that it support all the methods.");
                    if (connectMethod == CONNECT_QUICK)
                    {
                        dc.QuickConnect(device);
                    }
                    else if (connectMethod == CONNECT_PIN)
                    {
                        dc.ConnectUsingRandomPin(device);
                    }
                    else
                    {
                        dc.FireEvent<DCP2PStartNewConnectionEvent>(device);
                        Logging.Warn("WizardConnect: The device doesn't support any WPS method and don't know how to connect.");
                    }
                }
            }
        }
    }
}
