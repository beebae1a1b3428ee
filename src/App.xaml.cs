namespace DirectConnect
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Configures and starts the application.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Only an explicit Shutdown call ends the app, so closing the last window does not
            // stop the process.
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            this._bootstrapper.Run(e.Args);
        }

        /// <summary>
        /// Stops before the application exits.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // An exit code of -1 skips stopping the bootstrapper; any other code stops it before
            // base exit handling.
            if (e.ApplicationExitCode != -1)
            {
                this._bootstrapper.Stop();
            }

            base.OnExit(e);
        }

        /// <summary>
        /// The application's main bootstrapper.
        /// </summary>
        private Bootstrapper _bootstrapper = new Bootstrapper();
    }
}
