/*
 * Static access to application settings. It reads and writes appSettings in the executable's
 * config file, falls back to the registry for the culture, builds file paths under the local
 * application data folder, and manages the autostart entry under the machine-wide Run key.
 */
namespace DirectConnect
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Reflection;

    using Microsoft.Win32;

    public static class Settings
    {
        public static string CultureName
        {
            get
            {
                // The config file is read first; the registry is tried only when that value is
                // null or empty.
                var value = Get("Culture", string.Empty);
                if (string.IsNullOrEmpty(value))
                {
                    try
                    {
                        Logging.Info("Not found the 'Culture' setting from application config file.");
                        Logging.Info("Try to find the 'Culture' setting from registry.");
                        // GetValue returns null when the key itself is missing, so the result can
                        // be null as well as empty.
                        value = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Pritebex", "Culture", string.Empty) as string;
                        if (string.IsNullOrEmpty(value))
                        {
                            Logging.Info("Not found a valid 'Culture' setting from registry key 'HKEY_CURRENT_USER\\Software\\Pritebex'");
                        }
                        else
                        {
                            Logging.Info("Found 'Culture' setting from registry key 'HKEY_CURRENT_USER\\Software\\Pritebex': {0}", value);
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are logged at info level, and the config value, empty at this
                        // point, is returned.
                        Logging.Info("Unable to found the 'Culture' setting from registry key 'HKEY_CURRENT_USER\\Software\\Pritebex': {0}", e);
                    }
                }
                else
                {
                    Logging.Info("Found the 'Culture' setting from application config file: {0}.", value);
                }
                return value;
            }
        }

        public static string AppFolder
        {
            get
            {
                // This is the location of the assembly that contains Settings.
                var folder = Assembly.GetExecutingAssembly().Location;
                return Path.GetDirectoryName(folder);
            }
        }

        public static string LocalAppDataDataFolder
        {
            get
            {
                var localDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // The trailing separator stays on the combined path.
                return Path.Combine(localDataFolder, @"Pritebex\DirectConnect\Data\");
            }
        }

        public static string LocalAppDataFolder
        {
            get
            {
                var localDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(localDataFolder, @"Pritebex\DirectConnect\");
            }
        }

        /// <summary>
        /// The log and settings files sit directly in LocalAppDataFolder, not in its Data
        /// subfolder.
        /// </summary>
        public static string FileLoggerPath
        {
            get { return Path.Combine(LocalAppDataFolder, "DirectDisplay.log"); }
        }

        public static string FileLoggerOldPath
        {
            get { return Path.Combine(LocalAppDataFolder, "DirectDisplayLast.log"); }
        }

        public static string DirectDisplaySettingPath
        {
            get { return Path.Combine(LocalAppDataFolder, "DirectDisplaySetting.xml"); }
        }

        private const string WINDOW_CURRENT_RUN = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string AUTO_STARUP_NAME = "DCHostUI";

        /// <summary>
        /// True only when the Run value equals the quoted executable path, ignoring case. A missing
        /// key or value, an entry with extra arguments, or an unquoted path all read as false.
        /// </summary>
        public static bool IsAutoStartup
        {
            get
            {
                try
                {
                    // If the Run key is missing, OpenSubKey returns null and the next call throws,
                    // which lands in the catch below.
                    using (var key = Registry.LocalMachine.OpenSubKey(WINDOW_CURRENT_RUN, false))
                    {
                        var value = (string)key.GetValue(AUTO_STARUP_NAME, default(string));
                        return string.Compare(value, AutoStartupCommandLine, StringComparison.InvariantCultureIgnoreCase) == 0;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unable to check if the application is run at startup: {0}", e);
                    return false;
                }
            }
            set
            {
                try
                {
                    // Opening a key under HKLM for writing normally needs elevation; without it
                    // the failure is only printed to the console.
                    using (var key = Registry.LocalMachine.OpenSubKey(WINDOW_CURRENT_RUN, true))
                    {
                        if (value)
                        {
                            // Overwrites any existing value, so setting true again after the
                            // executable has moved records the new path.
                            key.SetValue(AUTO_STARUP_NAME, AutoStartupCommandLine, RegistryValueKind.String);
                        }
                        else
                        {
                            // The value is deleted only when present, because DeleteValue throws
                            // for a missing name.
                            var v = (string) key.GetValue(AUTO_STARUP_NAME, default(string));
                            if (v != null)
                                key.DeleteValue(AUTO_STARUP_NAME);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unable to update the application startup auto run value: {0}", e);
                }
            }
        }

        public static string AutoStartupCommandLine
        {
            get
            {
                var fileName = Assembly.GetExecutingAssembly().Location;
                // Quoting keeps a path containing spaces as one token, e.g. C:\Program
                // Files\App\App.exe becomes "C:\Program Files\App\App.exe".
                return string.Format("\"{0}\"", fileName);
            }
        }

        /// <summary>
        /// A missing or empty setting returns the fallback, and so does a conversion that fails,
        /// which is also logged. For example, Get("Timeout", 30) with the text "45" returns 45,
        /// while the text "abc" throws FormatException inside, which is logged, and 30 is returned.
        /// </summary>
        public static T Get<T>(string name, T fallback)
        {
            try
            {
                var text = ConfigurationManager.AppSettings.Get(name);
                if (!string.IsNullOrEmpty(text))
                    return (T) Convert.ChangeType(text, typeof (T));
            }
            catch (Exception e)
            {
                Logging.Error("Unable to get application setting {0}: {1}", name, e);
            }
            return fallback;
        }

        /// <summary>
        /// Stored as value.ToString(); a null value throws before anything is written.
        /// </summary>
        public static void Set<T>(string name, T value)
        { Set(name, value.ToString()); }

        private static void Set(string name, string value)
        {
            try
            {
                // Writes the executable's own .config file, which can fail when its folder is not
                // writable; such failures are only logged.
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (config.AppSettings.Settings[name] != null)
                    config.AppSettings.Settings[name].Value = value;
                else
                    config.AppSettings.Settings.Add(name, value);
                config.Save(ConfigurationSaveMode.Modified);
                // Without the refresh, later AppSettings reads would keep returning the cached
                // section.
                ConfigurationManager.RefreshSection("appSettings");
            } catch (Exception e)
            {
                Logging.Warn("Unable to set application setting {0}: {1}", name, e);
            }
        }
    }
}
