/*
 * Sets up one simulated DirectConnect program for each test. It writes the requested peer lines to
 * a temporary file named by DC_SIMULATED_PEERS, creates the manager, registers the program's
 * services in ServiceKit, subscribes to connect results, and waits until the program reaches
 * P2PEnabled. Posted work runs on the test thread's dispatcher, and the program only moves forward
 * while Pump is running frames. ManagementContext and RecordingWizard stand in for the remoting
 * and wizard sides and record what the program asks of them.
 */
namespace DirectConnect.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Threading;
    using Pritebex.Toolkit;

    /// <summary>
    /// Joins the program's own services the way Bootstrapper.RegisterAppServices does, with a
    /// wizard service of its own that records what is asked for.
    /// </summary>
    public sealed class Fixture
    {
        /// <summary>
        /// Static, so every Fixture in the process writes to this one path, and each new
        /// constructor overwrites the peers left by the last one.
        /// </summary>
        public static readonly string PeersFile = Path.Combine(Path.GetTempPath(), "dc-peers-" + Guid.NewGuid().ToString("N") + ".txt");

        public Fixture(params string[] peers)
        {
            // As in the running program, posted work comes back on the dispatcher's thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new DispatcherContext());
            // The file is written before the environment variable points at it. An empty params
            // array writes an empty file, which gives a program with no peers.
            File.WriteAllLines(PeersFile, peers);
            Environment.SetEnvironmentVariable("DC_SIMULATED_PEERS", PeersFile);
            // Each fixture gets a new path under the temp folder that does not exist yet.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "dc-data-" + Guid.NewGuid().ToString("N")));
            // The manager type is looked up by name in the assembly that defines IDCContext. If
            // that name is absent, GetType returns null and CreateInstance throws.
            Context = (IDCContext)Activator.CreateInstance(typeof(IDCContext).Assembly.GetType("DirectConnect.DCManager"));
            // ServiceKit.Register replaces any earlier entry for the type, so each fixture
            // replaces the previous test's services. The factory-registered types below get a
            // fresh instance on their first lookup.
            ServiceKit.Register<IDCContext>(Context);
            ServiceKit.Register<IDCEnviroment, DCEnviroment>();
            ServiceKit.Register<IDisplayCapabilitiesAssessor, DisplayCapabilitiesAssessor>();
            Display = new DCDisplayManager();
            ServiceKit.Register<IDCDisplayContext>(Display);
            ServiceKit.Register<IDCDisplayWizardManager>(new DCDisplayWizardManager());
            ServiceKit.Register<IWizardService>(Wizard);
            ServiceKit.Register<IExperienceTracker, ExperienceTracker>();
            // Every completed connect, successful or failed, is appended to Results. Tests wait on
            // Results.Count to know that a connection attempt has finished.
            Context.SubscribeWizardEvent<DCWizardConnectCompletedEvent>((s, r) => { Results.Add((DCP2PConnectResult)r); return true; }, 0, uint.MaxValue, true);
            Context.FireEvent<DCInitializeEvent>();
            // The result of Pump is ignored here. If the program stalls, the constructor still
            // returns after two seconds, and the test's own assertions catch it.
            Pump(() => Context.State == DCState.P2PEnabled);
        }

        public const string TV = "TV;02-00-00-00-00-01;DC_DirectDisplay;pbc+keypad;3;no;yes;127.0.0.2;accept;none";
        public const string Phone = "Phone;02-00-00-00-00-02;DC_SmartPhone;pbc+display+keypad;15;no;no;127.0.0.3;accept;pbc";
        public const string Box = "Box;02-00-00-00-00-03;DC_MediaDevice;pbc;1;no;no;127.0.0.4;refuse;none";
        public const string Pad = "Pad;02-00-00-00-00-04;DC_Camera;keypad;1;no;no;127.0.0.5;accept;none";
        public const string Sink2 = "Sink2;02-00-00-00-00-05;DC_DirectDisplay;pbc;1;no;yes;127.0.0.6;accept;none";
        public const string Laptop = "Laptop;02-00-00-00-00-06;DC_Notebook;pbc;1;no;no;127.0.0.7;accept;pbc";

        public List<DCP2PConnectResult> Results { get; } = new List<DCP2PConnectResult>();

        public IDCContext Context { get; private set; }

        public DCDisplayManager Display { get; private set; }

        public RecordingWizard Wizard { get; } = new RecordingWizard();

        /// <summary>
        /// Scans until the named peer is found, then stops the scan.
        /// </summary>
        public Pritebex.DCWlan.DCP2PDevice Find(string name)
        {
            Context.FireEvent<DCP2PScanEvent>(0u);
            // If the peer never shows up, the pump gives up after two seconds. Single then throws
            // on a missing peer, and also on two peers with the same description.
            Pump(() => Context.P2PVInterface.peers.Any(p => p.Description == name));
            Context.FireEvent<DCP2PStopScanListenEvent>();
            return Context.P2PVInterface.peers.Single(p => p.Description == name);
        }

        public bool PumpTo(DCState state)
        {
            return Pump(() => Context.State == state);
        }

        /// <summary>
        /// Finds the peer, connects it with the given action and waits for the state.
        /// </summary>
        public Pritebex.DCWlan.DCP2PDevice Connect(string name, DCState state, Action<IDCContext, Pritebex.DCWlan.DCP2PDevice> connect = null)
        {
            var device = Find(name);
            (connect ?? ((dc, d) => dc.QuickConnect(d)))(Context, device);
            // The result is not checked, because some callers wait for a state that the program
            // only passes through on the way to another.
            PumpTo(state);
            return device;
        }

        /// <summary>
        /// The file's text, or nothing while it is missing or being written.
        /// </summary>
        public static string Read(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                // FileNotFoundException and DirectoryNotFoundException both derive from
                // IOException, so a missing file also yields the empty string.
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs the dispatcher until the condition holds or two seconds pass.
        /// </summary>
        public static bool Pump(Func<bool> condition, int milliseconds = 2000)
        {
            var deadline = DateTime.Now.AddMilliseconds(milliseconds);
            // The condition is checked before any frame runs, so a condition that already holds
            // returns at once without processing any queued work.
            while (!condition() && DateTime.Now < deadline)
            {
                var frame = new DispatcherFrame();
                // The frame-ending callback is queued at ContextIdle, below Normal. Work already
                // posted at higher priority runs first, and only then does PushFrame return so the
                // condition can be checked again.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
            }

            // The condition is evaluated one last time, so a condition that becomes true exactly
            // at the deadline still returns true.
            return condition();
        }
    }

    /// <summary>
    /// Posts to the dispatcher of the thread that made it (Mono lacks DispatcherSynchronizationContext).
    /// </summary>
    public sealed class DispatcherContext : System.Threading.SynchronizationContext
    {
        /// <summary>
        /// This captures the dispatcher of the thread that constructs the context, which is the
        /// test thread in the Fixture constructor.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public override void Post(System.Threading.SendOrPostCallback callback, object state)
        {
            // Posts run at Normal priority, so Pump processes them before its own ContextIdle
            // callback. Send is not overridden and runs the callback directly on the calling
            // thread.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => callback(state)));
        }
    }

    /// <summary>
    /// Hands the command handlers the fixture's contexts and records the events they send.
    /// </summary>
    public sealed class ManagementContext : IDCManagamentContext
    {
        public ManagementContext(Fixture fixture)
        {
            DCContext = fixture.Context;
            DCDisplayContext = fixture.Display;
            WizardService = fixture.Wizard;
        }

        public List<Pritebex.Remoting.IMarkupEvent> Events { get; } = new List<Pritebex.Remoting.IMarkupEvent>();

        public IDCContext DCContext { get; private set; }

        public IDCDisplayContext DCDisplayContext { get; private set; }

        public IWizardService WizardService { get; private set; }

        public void SendEvent(Pritebex.Remoting.IMarkupEvent markupEvent)
        {
            Events.Add(markupEvent);
        }
    }

    public sealed class RecordingWizard : IWizardService
    {
        public List<string> Pages { get; } = new List<string>();

        public List<KeyValuePair<string, object>> Popups { get; } = new List<KeyValuePair<string, object>>();

        public string WizardName { get; private set; }

        public void WizardTo(string name, object args) { GoTo(name, args); }

        public void WizardTo(string name) { GoTo(name, null); }

        /// <summary>
        /// Both overloads of WizardTo and GoTo end here. The arguments are dropped, only the page
        /// name is kept, and WizardName always holds the last page recorded.
        /// </summary>
        public void GoTo(string name, object args) { Pages.Add(WizardName = name); }

        public void GoTo(string name) { GoTo(name, null); }

        public void PopUp(string name, object args) { Popups.Add(new KeyValuePair<string, object>(name, args)); }

        public void PopUp(string name) { PopUp(name, null); }

        /// <summary>
        /// This always returns an empty sequence, whatever popups have been recorded.
        /// </summary>
        public IEnumerable<object> GetPopup(string name) { return new object[0]; }

        /// <summary>
        /// This removes every recorded popup with the name and returns how many were removed. For
        /// example, it returns 0 when none matched.
        /// </summary>
        public int TryClosePopup(string name) { return Popups.RemoveAll(p => p.Key == name); }

        public bool Activate() { return true; }
    }
}
