namespace DirectConnect
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using Pritebex.Toolkit;

    /// <summary>
    /// The AboutBox view model.
    /// </summary>
    public class AboutBoxModel : ObservableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutBoxModel" /> class.
        /// </summary>
        public AboutBoxModel()
        {
            // Versions are read from files beside the running assembly, so the component files
            // must sit in the same folder as this assembly.
            this.AppFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Driver files are looked up under the system directory's drivers subfolder.
            this.DriversFolder = Path.Combine(Environment.SystemDirectory, "drivers");
        }

        /// <summary>
        /// Gets the DirectDisplay app version.
        /// </summary>
        public string DirectDisplayVersion
        {
            get
            {
                var filePath = Path.Combine(this.AppFolder, "DirectDisplay.exe");
                return GetFileProductVersion(filePath);
            }
        }

        /// <summary>
        /// Gets the DirectDisplay AppSdk version.
        /// </summary>
        public string AppSdkVersion
        {
            get
            {
                var filePath = Path.Combine(this.AppFolder, "DCWlan.dll");
                return GetFileProductVersion(filePath);
            }
        }

        /// <summary>
        /// Gets the DirectDisplay Server version.
        /// </summary>
        public string DirectDisplayServerVersion
        {
            get
            {
                var filePath = Path.Combine(this.AppFolder, "DDServerFiles\\DirectDisplayServer.exe");
                return GetFileProductVersion(filePath);
            }
        }

        /// <summary>
        /// Gets the supplicant version.
        /// </summary>
        public string SupplicantVersion
        {
            get
            {
                var filePath = Path.Combine(this.AppFolder, "DCWpaSupplicant.exe");
                return GetFileProductVersion(filePath);
            }
        }

        /// <summary>
        /// Gets the driver version.
        /// </summary>
        public string DriverVersion
        {
            get
            {
                // A 64-bit Windows is checked for athrx.sys, any other for athr.sys; the check is
                // on the OS, not on the process bitness.
                var fileName = Environment.Is64BitOperatingSystem ? "athrx.sys" : "athr.sys";
                var filePath = Path.Combine(this.DriversFolder, fileName);
                return GetFileProductVersion(filePath);
            }
        }

        /// <summary>
        /// Gets or sets the current application folder.
        /// </summary>
        private string AppFolder { get; set; }

        /// <summary>
        /// Gets or sets the Windows drivers folder.
        /// </summary>
        private string DriversFolder { get; set; }

        /// <summary>
        /// Gets the product version of the file at the given path.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>The product version.</returns>
        private static string GetFileProductVersion(string path)
        {
            // A missing or unreadable file yields null rather than throwing, so one absent
            // component leaves only its own version blank in the about box.
            try
            {
                var fileVersion = FileVersionInfo.GetVersionInfo(path);
                return fileVersion.ProductVersion;
            }
            catch (Exception ex)
            {
                Logging.Error(
                    "Exception on getting the file '{0}' product version: {1}.",
                    path,
                    ex);
                return null;
            }
        }
    }
}
