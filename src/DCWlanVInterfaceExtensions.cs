/*
 * Helpers for the WLAN virtual interface. They obtain or build the hosted-network profile, save a
 * profile again by deleting and recreating it, and report radio state. GetHostProfile returns the
 * first stored host profile and calls CreateHostProfile only when there is none. CreateHostProfile
 * builds defaults (open, unencrypted, 2.4 GHz channel 1, SSID from the machine name), or renames
 * an existing profile to the machine name, and then stores it. The radio helpers combine the
 * hardware switch with the software radio states.
 */
using System;
using System.Linq;
using Pritebex.DCWlan;

namespace DirectConnect
{
    public static class DCWlanVInterfaceExtensions
    {
        public static DCHostProfile GetHostProfile(this DCWlanVInterface wlanVInterface)
        {
            DCHostProfile profile = null;
            if (wlanVInterface == null)
            {
                throw new ArgumentNullException("wlanVInterface");
            }

            profile = wlanVInterface.GetFirstHostProfile();
            // CreateHostProfile looks up the first host profile again, so when reached from here
            // it normally takes its default branch.
            profile = profile ?? CreateHostProfile(wlanVInterface);

            return profile;
        }

        public static DCHostProfile CreateHostProfile(this DCWlanVInterface wlanVInterface)
        {
            if (wlanVInterface == null)
            {
                throw new ArgumentNullException("wlanVInterface");
            }

            // An existing profile is reused, but its device name and SSID are overwritten with the
            // machine name.
            DCHostProfile profile = wlanVInterface.GetFirstHostProfile();
            
            if (profile == null)
            {
                profile = new DCHostProfile();
                profile.autoConnect = false;
                profile.hostapBand = DCAPWirelessBand.DC_AP_WIRELESS_BAND_16_2_4G;
				profile.hostChannel = 1;
                profile.authentication = DCAuthMethod.OPEN;
                profile.encryption = DCEncryptionMethod.NONE;
                profile.ssid = System.Environment.MachineName.Trim();
                // Sets the P2P group owner intent to 11 on the 0 to 15 Wi-Fi P2P scale.
                profile.p2pSettings.go_intent = 0xB;
            }
            else
            {
                profile.p2pSettings.devName = System.Environment.MachineName;
                profile.ssid = System.Environment.MachineName.Trim();
            }

            try
            {
                // Created once here, then SaveHostProfile deletes it and creates it again with the
                // connect user type, so the stored copy ends with that user type.
                wlanVInterface.CreateProfile(profile);
                SaveHostProfile(wlanVInterface, profile);
            }
            catch (System.Exception ex)
            {
                // Any failure is only logged, and the profile is still returned even if it was
                // never stored.
                Logging.Warn("DCWlanVInterfaceExtensions create profile: {0}.", ex);
            }
            return profile;
        }
        
        /// <summary>
        /// Returns true only when the final create succeeds. A failed delete, for example when no
        /// profile has that name, is logged and ignored. Null arguments give false without
        /// throwing.
        /// </summary>
        public static bool SaveHostProfile(this DCWlanVInterface wlanVInterface, DCHostProfile profile)
        {
            if (wlanVInterface != null && profile != null)
            {
                bool result = false;
                Logging.Info("Save host profile");
                try
                {
                    wlanVInterface.DeleteProfile(profile.profileName);
                }
                catch (System.Exception ex)
                {
                    Logging.Warn("Failed to delete profile:" + ex.Message);
                }

                // Changes the caller's profile object, so the new user type is still set after the
                // call returns, even if the create fails.
                profile.userType = DCProfileUserType.DC_USER_TYPE_CONNECT;
                try
                {
                    wlanVInterface.CreateProfile(profile);
                    result = true;
                }
                catch (System.Exception ex)
                {
                    Logging.Info("Failed to create profile:" + ex.Message);
                }

                return result;
            }
            return false;
        }

        /// <summary>
        /// Off if the hardware switch is off; otherwise on only if some software radio is on.
        /// Example: hardware on with radios [off, on] gives on; hardware on with no radios gives
        /// off.
        /// </summary>
        public static DCRadioState GetRadioState(this DCWlanVInterface wlanVInterface)
        {
            if (wlanVInterface == null)
            {
                throw new ArgumentNullException("wlanVInterface");
            }

            var s = wlanVInterface.radioHardware;
            if (s == DCRadioState.RadioOff)
            {
                return DCRadioState.RadioOff;
            }
            var radios = wlanVInterface.radios;
            var radio = radios.FirstOrDefault(r => r.state == DCRadioState.RadioOn);
            if (radio == null)
            {
                return DCRadioState.RadioOff;
            }

            return DCRadioState.RadioOn;
        }

        /// <summary>
        /// Ignores the hardware switch. The radio found always has state RadioOn, so the result is
        /// RadioOn whenever any radio is on, and RadioOff otherwise.
        /// </summary>
        public static DCRadioState GetSoftwareRadioState(this DCWlanVInterface wlanVInterface)
        {
            if (wlanVInterface == null)
            {
                throw new ArgumentNullException("wlanVInterface");
            }

            var radios = wlanVInterface.radios;
            var radio = radios.FirstOrDefault(r => r.state == DCRadioState.RadioOn);
            if (radio == null)
            {
                return DCRadioState.RadioOff;
            }

            return radio.state;
        }

        /// <summary>
        /// Returns the hardware switch state unchanged, with no check of the software radios.
        /// </summary>
        public static DCRadioState GetHardwareRadioState(this DCWlanVInterface wlanVInterface)
        {
            if (wlanVInterface == null)
            {
                throw new ArgumentNullException("wlanVInterface");
            }
            return wlanVInterface.radioHardware;
        }
        
    }
}
