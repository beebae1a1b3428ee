/*
 * Reads the application's on/off switches and management port from the Windows registry, using an
 * administrator value under the local-machine hive and a per-user value under the current-user
 * hive. Every getter catches registry and cast errors, traces or logs them, and falls back to a
 * default, so callers never see an exception from here.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;

namespace DirectConnect
{
    public static class DCAppConfig
    {
        const string ROOT_ADMIN_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Pritebex Direct Connect\Products\DirectDisplay";

        const string ROOT_USER_PATH = @"HKEY_CURRENT_USER\Software\Pritebex\DirectConnect";

        /// <summary>
        /// Tri-state: Registry.GetValue returns null when the key is missing and the -1 default
        /// when only the value is missing. A stored 2 gives true and 0 gives false, while a missing
        /// key, a missing value, a negative number or a non-integer value gives null, meaning the
        /// administrator has not decided.
        /// </summary>
        public static bool? IsAdminEnabled
        {
            get
            {
                try
                {
                    var enable = Registry.GetValue(ROOT_ADMIN_PATH, "Enable", -1);
                    if (enable != null)
                    {
                        int value = (int)enable;
                        if (value > 0)
                        {
                            return true;
                        }
                        else if (value == 0)
                        {
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.ToString());
                }
                
                Trace.WriteLine("'Enable' admin setting is not found.");
                return null;
            }
        }

        /// <summary>
        /// Defaults to enabled: a missing key, a missing value (default 1) or an unreadable value
        /// all yield true, and only a stored value of 0 or less yields false.
        /// </summary>
        public static bool IsUserEnabled
        {
            get
            {
                try
                {
                    var enable = Registry.GetValue(ROOT_USER_PATH, "Enable", 1);
                    if (enable != null)
                    {
                        return (int)enable > 0;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.ToString());
                }

                Trace.WriteLine("'Enable' user setting is not found.");
                return true;
            }
            set
            {
                try
                {
                    int enabled = (value ? 1 : 0);
                    // Written as a DWORD so the getter's int cast succeeds on the next read;
                    // Registry.SetValue creates the key if it does not exist.
                    Registry.SetValue(ROOT_USER_PATH, "Enable", enabled, RegistryValueKind.DWord);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Unable to set value to 'Enable'.");
                    Trace.WriteLine(e.ToString());
                }
            }
        }

        public static int ManagementPort
        {
            get
            {
                try
                {
                    // Read from the admin key; the default port is used when the key or value is absent.
                    var mp = Registry.GetValue(ROOT_ADMIN_PATH, "ManagementPort", DCManagement.DC_IPC_CONTROL_PORT);
                    // Only the administrator hive is consulted; a non-integer value throws on the
                    // cast, is logged, and also falls through to the default port.
                    if (mp != null)
                    {
                        return (int)mp;
                    }
                }
                catch (Exception e)
                {
                    Logging.Info(e.ToString());
                }

                var message = String.Format(CultureInfo.CurrentCulture,
                    "The managment port is not found in registry, use the default port {0}.",
                    DCManagement.DC_IPC_CONTROL_PORT);
                Logging.Info(message);

                return DCManagement.DC_IPC_CONTROL_PORT;
            }
        }
    }
}
