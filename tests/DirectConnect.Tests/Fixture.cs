namespace DirectConnect.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Threading;
    using Pritebex.Toolkit;

    /// <summary>
    /// Joins the program's own services the way Bootstrapper.RegisterAppServices does, with a
    /// wizard service of its own that records what is asked for.
    /// </summary>
    public sealed class Fixture
    {
        public static readonly string PeersFile = Path.Combine(Path.GetTempPath(), "dc-peers-" + Guid.NewGuid().ToString("N") + ".txt");

        public Fixture(string peers = "")
        {
            File.WriteAllText(PeersFile, peers);
            Environment.SetEnvironmentVariable("DC_SIMULATED_PEERS", PeersFile);
            Context = (IDCContext)Activator.CreateInstance(typeof(IDCContext).Assembly.GetType("DirectConnect.DCManager"));
            ServiceKit.Register<IDCContext>(Context);
            ServiceKit.Register<IDCEnviroment, DCEnviroment>();
            ServiceKit.Register<IDisplayCapabilitiesAssessor, DisplayCapabilitiesAssessor>();
            Display = new DCDisplayManager();
            ServiceKit.Register<IDCDisplayContext>(Display);
            ServiceKit.Register<IDCDisplayWizardManager>(new DCDisplayWizardManager());
            ServiceKit.Register<IWizardService>(Wizard);
            ServiceKit.Register<IExperienceTracker, ExperienceTracker>();
            Context.FireEvent<DCInitializeEvent>();
            Pump(() => Context.State == DCState.P2PEnabled);
        }

        public IDCContext Context { get; private set; }

        public DCDisplayManager Display { get; private set; }

        public RecordingWizard Wizard { get; } = new RecordingWizard();

        /// <summary>
        /// Runs the dispatcher until the condition holds or two seconds pass.
        /// </summary>
        public static bool Pump(Func<bool> condition, int milliseconds = 2000)
        {
            var deadline = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < deadline)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
            }

            return condition();
        }
    }

    public sealed class RecordingWizard : IWizardService
    {
        public List<string> Pages { get; } = new List<string>();

        public List<KeyValuePair<string, object>> Popups { get; } = new List<KeyValuePair<string, object>>();

        public string WizardName { get; private set; }

        public void WizardTo(string name, object args) { GoTo(name, args); }

        public void WizardTo(string name) { GoTo(name, null); }

        public void GoTo(string name, object args) { Pages.Add(WizardName = name); }

        public void GoTo(string name) { GoTo(name, null); }

        public void PopUp(string name, object args) { Popups.Add(new KeyValuePair<string, object>(name, args)); }

        public void PopUp(string name) { PopUp(name, null); }

        public IEnumerable<object> GetPopup(string name) { return new object[0]; }

        public int TryClosePopup(string name) { return 0; }

        public bool Activate() { return true; }
    }
}
