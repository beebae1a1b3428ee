/*
 * Test parallelization is turned off because every Fixture shares a static peers file, process
 * environment variables, the thread's synchronization context and ServiceKit's static tables. Each
 * test builds a Fixture with only the peer lines it needs, drives the program by firing events,
 * calling context methods, running management command handlers or building wizard pages and view
 * models directly, then lets dispatcher work run with Pump or PumpTo. It then checks states,
 * connect results, recorded wizard pages and popups, or management events. Command and Requeries
 * use reflection to reach command properties and the private change handler of
 * DelegateCommand<object>.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DirectConnect.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using DirectConnect.Management;
    using DirectConnect.Options;
    using DirectConnect.Wizard.Pages;
    using DirectConnect.Wizard.Popups;
    using Pritebex.Toolkit;
    using Xunit;

    public class JobTests
    {
        [Fact]
        public void StartReachesP2PEnabledWithTheAdapterInterfaces()
        {
            // The constructor has already pumped toward P2PEnabled, so these assertions check that
            // it got there within two seconds.
            var dc = new Fixture().Context;

            Assert.Equal(DCState.P2PEnabled, dc.State);
            Assert.NotNull(dc.P2PVInterface);
            Assert.NotNull(dc.WFDInterface);
            Assert.Equal(ManagedDCState.P2PEnabled, dc.GetManagedDCStatusChangedEventArgs().State);
        }

        [Fact]
        public void CommandLineSetsTheUserSetting()
        {
            try
            {
                // No Fixture is built here. The command line works on the static DCAppConfig
                // setting directly.
                Assert.Null(CommandLineService.CreateOrSend(new[] { "set", "disable" }));
            }
            catch (InvalidOperationException)
            {
                // Mono has no named pipe channel to forward "exit" on.
            }

            // The setting is checked even when the call above threw, so the test needs the value
            // to be stored before any forwarding fails.
            Assert.False(DCAppConfig.IsUserEnabled);

            // "set enable" may return an object, which the test disposes only when it is
            // IDisposable.
            var service = CommandLineService.CreateOrSend(new[] { "set", "enable" }) as IDisposable;
            Assert.True(DCAppConfig.IsUserEnabled);
            if (service != null)
            {
                service.Dispose();
            }

            // An unrecognized value such as "maybe" must also give null.
            Assert.Null(CommandLineService.CreateOrSend(new[] { "set", "maybe" }));
        }

        [Fact]
        public void ScanListsThePeersAndStopAndTimeoutReturn()
        {
            var dc = new Fixture(Fixture.TV, Fixture.Phone).Context;
            var found = 0;

            dc.FireEvent<DCP2PScanEvent>(0u);
            // The handler is attached after the scan starts but still counts both peers. This
            // works because discoveries arrive through the dispatcher, and the dispatcher only
            // runs inside Pump.
            dc.GetP2PScanningListeningContext().DeviceDiscovered += (s, d) => found++;
            Assert.True(Fixture.Pump(() => found == 2));
            // The expected order, TV then Phone, is the order the lines were given to the Fixture
            // constructor.
            Assert.Equal(new[] { "TV", "Phone" }, dc.GetP2PScanningListeningContext().Devices.Select(d => d.Description));
            dc.FireEvent<DCP2PStopScanListenEvent>();
            Assert.Equal(DCState.P2PEnabled, dc.State);

            var page = new ScaningViewWizard();
            // The counter is installed before the selection changes, so the single raise seen
            // afterwards comes from setting SelectedDevice.
            var requeries = Requeries(page.GoNextCommand);
            page.SelectedDevice = dc.P2PVInterface.peers.First();
            Assert.Equal(1, requeries());
            Assert.True(page.GoNextCommand.CanExecute(null));

            // No stop event follows this scan, so it has to end by itself. The wait is 3000 ms
            // instead of the default 2000.
            dc.FireEvent<DCP2PScanEvent>(1u);
            Assert.Equal(DCState.P2PScanning, dc.State);
            Assert.True(Fixture.Pump(() => dc.State == DCState.P2PEnabled, 3000));
        }

        [Fact]
        public void ListenStartsAndStops()
        {
            var dc = new Fixture().Context;

            dc.FireEvent<DCP2PListenEvent>(0u);
            Assert.True(dc.GetIsListening());
            dc.FireEvent<DCP2PStopScanListenEvent>();
            Assert.Equal(DCState.P2PEnabled, dc.State);
        }

        [Fact]
        public void ConnectByPushButtonPinAndRefusal()
        {
            var fixture = new Fixture(Fixture.Box, Fixture.Phone);
            var dc = fixture.Context;

            // Results accumulate over the whole test: one entry after this connect, a second after
            // the PIN connect below, and a third after Box's attempt, which is why the wait below
            // is for a count of 3.
            fixture.Connect("Phone", DCState.P2PConnected);
            Assert.Equal(DCP2PConnectResultState.Success, fixture.Results.Single().ResultState);
            Assert.Equal("ConnectResultView", fixture.Wizard.Pages.Last());
            Assert.Equal("Phone", dc.GetP2PConnectedContext().Devices.Single().name);
            dc.FireEvent<DCP2PDisconnectEvent>();
            Assert.True(fixture.PumpTo(DCState.P2PEnabled));

            var phone = fixture.Find("Phone");
            // An empty PIN is rejected with ArgumentException before any connection starts.
            Assert.Throws<ArgumentException>(() => dc.ConnectUsingPin(phone, string.Empty));
            var pinPage = new ConnectEnterPinViewWizard();
            // The phone is passed as the page's entry argument, and the default enter method is
            // used.
            pinPage.OnWizardEnter(fixture.Wizard, default(WizardEnterMethod), phone);
            var requeries = Requeries(pinPage.OkayCommand);
            pinPage.Pin = "12345670";
            Assert.Equal(1, requeries());
            pinPage.OkayCommand.Execute(null);
            // The PIN is already in the connecting context right after Execute, before any
            // pumping.
            Assert.Equal("12345670", dc.GetP2PConnectingContext().Pin);
            Assert.True(fixture.PumpTo(DCState.P2PConnected));
            dc.FireEvent<DCP2PDisconnectEvent>();
            Assert.True(fixture.PumpTo(DCState.P2PEnabled));

            // Box's attempt fails, so the program only passes through P2PConnecting. The failure
            // appears as the third result, and the state returns to P2PEnabled.
            fixture.Connect("Box", DCState.P2PConnecting);
            Assert.True(Fixture.Pump(() => fixture.Results.Count == 3));
            Assert.Equal(DCP2PConnectResultState.Failed, fixture.Results.Last().ResultState);
            Assert.Equal(DCState.P2PEnabled, dc.State);
        }

        [Fact]
        public void WizardConnectFollowsTheSettingAndTheWpsMethods()
        {
            var fixture = new Fixture(Fixture.Phone, Fixture.Pad);
            var dc = fixture.Context;

            // For Phone, WizardConnect sets no PIN, while for Pad it generates an eight-digit PIN.
            // Cancelling between the two connects returns the program to a state where the second
            // connect can start.
            dc.WizardConnect(fixture.Find("Phone"));
            Assert.Null(dc.GetP2PConnectingContext().Pin);
            dc.FireEvent<DCP2PCancelConnectingEvent>();

            dc.WizardConnect(fixture.Find("Pad"));
            Assert.Matches("^[0-9]{8}$", dc.GetP2PConnectingContext().Pin);
        }

        [Fact]
        public void AcceptedRequestFromAPeerConnects()
        {
            var fixture = new Fixture(Fixture.Laptop);
            var dc = fixture.Context;

            dc.FireEvent<DCP2PListenEvent>(0u);
            // Listening alone makes the program raise a connection request popup for Laptop, with
            // no action from the test.
            Assert.True(Fixture.Pump(() => fixture.Wizard.Popups.Count == 1));
            Assert.Equal("ConnectionRequestView", fixture.Wizard.Popups[0].Key);

            var popup = new ConnectionRequestViewModel();
            // The popup arguments recorded by RecordingWizard are handed to the view model, just
            // as the popup would receive them.
            popup.OnPopupEnter(fixture.Wizard.Popups[0].Value);
            Assert.Equal("Laptop", popup.RemoteDevice.Description);
            popup.AcceptCommand.Execute(null);
            // Accepting the request must close the popup through the wizard service, which
            // RecordingWizard records by removing it.
            Assert.Empty(fixture.Wizard.Popups);
            Assert.True(fixture.PumpTo(DCState.P2PHosted));
            Assert.Equal(DCP2PConnectResultState.Success, fixture.Results.Single().ResultState);
        }

        [Fact]
        public void HostedGroupInvitesAndAddsPeers()
        {
            var fixture = new Fixture(Fixture.Pad, Fixture.TV, Fixture.Phone, Fixture.Laptop);
            var dc = fixture.Context;
            // After TV connects, the program is hosting a group. The later peers join that group
            // one at a time, and each join adds one result: 2, 3, then 4.
            fixture.Connect("TV", DCState.P2PHosted);
            var phone = fixture.Find("Phone");
            var pad = fixture.Find("Pad");

            var invite = new ConnectInviteViewWizard();
            // The counter is attached before OnWizardEnter, so the one raise is caused by entering
            // the page with the phone.
            var requeries = Requeries(invite.StartNewConnectionCommand);
            invite.OnWizardEnter(fixture.Wizard, default(WizardEnterMethod), phone);
            Assert.Equal(1, requeries());
            invite.InviteCommand.Execute(null);
            Assert.Equal(DCState.P2PInviting, dc.State);
            Assert.True(Fixture.Pump(() => fixture.Results.Count == 2));
            Assert.Equal(DCState.P2PHosted, dc.State);

            dc.ConnectUsingRandomPin(pad);
            Assert.Equal(DCState.P2PHostedConnecting, dc.State);
            Assert.True(Fixture.Pump(() => fixture.Results.Count == 3));
            Assert.Equal(DCState.P2PHosted, dc.State);

            dc.QuickConnect(fixture.Find("Laptop"));
            Assert.Equal(DCState.P2PHostedConnecting, dc.State);
            Assert.True(Fixture.Pump(() => fixture.Results.Count == 4));
            Assert.All(fixture.Results, r => Assert.Equal(DCP2PConnectResultState.Success, r.ResultState));
            // The connected devices are listed in the order they joined, not the order of the peer
            // lines, where Pad came first.
            Assert.Equal(new[] { "TV", "Phone", "Pad", "Laptop" }, dc.GetP2PConnectedContext().Devices.Select(d => d.name));
        }

        [Fact]
        public void SavedDisplayDeviceReconnects()
        {
            var fixture = new Fixture(Fixture.TV);
            var dc = fixture.Context;
            var tv = fixture.Connect("TV", DCState.P2PHosted);
            // After a hosted connection, TV counts as reconnectable. Because of that, the later
            // WizardConnect goes through P2PReinvoking instead of a fresh connect.
            Assert.True(dc.IsReconnectable(tv));
            dc.FireEvent<DCP2PDisconnectEvent>();
            Assert.True(fixture.PumpTo(DCState.P2PEnabled));

            dc.WizardConnect(tv);
            Assert.Equal(DCState.P2PReinvoking, dc.State);
            Assert.True(fixture.PumpTo(DCState.P2PHosted));
        }

        [Fact]
        public void ManagementDisconnectReturnsToEnabled()
        {
            var fixture = new Fixture(Fixture.Phone);
            fixture.Connect("Phone", DCState.P2PConnected);

            new DCDisconnectCommandHandler().Process(new DCDisconnectCommand(), new ManagementContext(fixture));
            // The command handler switches the state to P2PDisconnecting synchronously. Only the
            // pumping afterwards brings the program back to P2PEnabled.
            Assert.Equal(DCState.P2PDisconnecting, fixture.Context.State);
            Assert.True(fixture.PumpTo(DCState.P2PEnabled));
        }

        [Fact]
        public void HistoryRecordsReconnectsAndRemovesADevice()
        {
            var fixture = new Fixture(Fixture.TV);
            var dc = fixture.Context;
            fixture.Connect("TV", DCState.P2PHosted);
            var tracker = ServiceLocator.GetInstance<IExperienceTracker>();
            Assert.Equal("TV", tracker.HistoryDevices.Single().DeviceName);
            var file = Path.Combine(Settings.LocalAppDataDataFolder, "HistoryDevices.xml");
            // The history file may be written later or be in the middle of a write, so it is read
            // repeatedly through Read, which yields an empty string until the text is there.
            Assert.True(Fixture.Pump(() => Fixture.Read(file).Contains("02-00-00-00-00-01")));
            dc.FireEvent<DCP2PDisconnectEvent>();
            Assert.True(fixture.PumpTo(DCState.P2PEnabled));

            // The view model type is created by name from the program's assembly, with the single
            // history device as its constructor argument.
            var history = Activator.CreateInstance(typeof(IDCContext).Assembly.GetType("DirectConnect.HistoryDeviceViewModel"), tracker.HistoryDevices.Single());
            Command(history, "ConnectHistoryDeviceCommand").Execute(null);
            Assert.Equal("ConnectSearchingView", fixture.Wizard.Pages.Last());
            // The history command only navigates to ConnectSearchingView. RecordingWizard does not
            // create pages, so the test enters the searching page itself to start the connection.
            new ConnectSearchingWizard().OnWizardEnter(fixture.Wizard, default(WizardEnterMethod), tracker.HistoryDevices.Single());
            Assert.True(fixture.PumpTo(DCState.P2PHosted));

            // Removing the entry empties the tracker's history, because it held only TV.
            Command(history, "RemoveHistoryDeviceCommand").Execute(null);
            Assert.Empty(tracker.HistoryDevices);
        }

        [Fact]
        public void DisplayStartsAndStopsOnDisconnect()
        {
            var fixture = new Fixture(Fixture.TV);
            var dc = fixture.Context;
            var tv = fixture.Connect("TV", DCState.P2PHosted);
            Assert.Equal("ConnectStartDisplayView", fixture.Wizard.Pages.Last());
            var proxy = fixture.Display.Devices.Single();
            Assert.Equal(DCDisplayDeviceState.Ready, proxy.State);
            Assert.True(dc.WFDInterface.displayIEs.DCWFDVideoFormatsSub.LevelsH264L4);
            Assert.True(dc.WFDInterface.displayIEs.DCWFDAudioFormatsSub.LPCMModesSupportOtherAudioFormat);

            // Each StartDisplay call moves the proxy one step: the first call starts the session,
            // and the second starts the stream.
            var starting = new StartingDisplayContext(tv, 5);
            starting.StartDisplay();
            Assert.Equal(DCDisplayDeviceState.SessionStarted, proxy.State);
            starting.StartDisplay();
            Assert.Equal(DCDisplayDeviceState.StreamStared, proxy.State);
            starting.Clear();

            dc.FireEvent<DCP2PDisconnectEvent>();
            Assert.True(fixture.PumpTo(DCState.P2PEnabled));
            // Disconnecting removes the proxy from Display.Devices. The proxy the test still holds
            // shows that its target has gone back to idle.
            Assert.Empty(fixture.Display.Devices);
            Assert.Equal(Pritebex.DCWiFiDisplay.DDState.eDDStateIdle, ((DCDisplayDeviceProxy)proxy).Target.CurrentState);
        }

        [Fact]
        public void CoupledSinksPair()
        {
            var fixture = new Fixture(Fixture.TV, Fixture.Sink2);
            var dc = fixture.Context;
            fixture.Connect("TV", DCState.P2PHosted);
            // Sink2 is invited into the group that TV started, and the test waits until both
            // display devices exist.
            dc.FireEvent<DCP2PInvitePeerEvent>(fixture.Find("Sink2"));
            Assert.True(Fixture.Pump(() => fixture.Display.Devices.Count == 2));

            var tv = fixture.Display.Devices.First(d => d.DeviceName == "TV");
            Assert.Equal("Sink2", tv.SecondaryDevice.DeviceName);
        }

        [Fact]
        public void DevicePropertiesShowTheDisplayPeer()
        {
            var fixture = new Fixture(Fixture.TV);
            fixture.Connect("TV", DCState.P2PHosted);
            var device = fixture.Context.GetP2PConnectedContext().Devices.Single();

            var general = new DeviceProperties.Pages.GeneralViewModel(device);
            Assert.Equal("TV", general.DeviceName);
            Assert.True(general.IsDisplayDevice);
            var debug = new DeviceProperties.Pages.DebugViewModel(device);
            // The graph command stays disabled until a session is started on the display device.
            Assert.False(debug.DisplayGraphViewCommand.CanExecute(null));
            fixture.Display.Devices.Single().StartSession();
            Assert.True(debug.DisplayGraphViewCommand.CanExecute(null));
        }

        [Fact]
        public void OptionsKeepChangesPendingUntilSaved()
        {
            var fixture = new Fixture();
            var options = new OptionsWindowModel();
            // This reads the stored value, with -1 used only when no value exists, so it can be
            // written back later.
            var stored = options.GetOption("p2p", "go_intent", -1);
            var requeries = Requeries(options.UpdateOptionsCommand);

            options.SetOption("p2p", "go_intent", 5);
            // Changing the value makes the command requery once and enables it.
            Assert.Equal(1, requeries());
            Assert.True(options.UpdateOptionsCommand.CanExecute(null));
            // Writing back the stored value raises a second requery and disables the command
            // again. This shows that pending changes are compared with the stored values and not
            // just counted.
            options.SetOption("p2p", "go_intent", stored);
            Assert.Equal(2, requeries());
            Assert.False(options.UpdateOptionsCommand.CanExecute(null));

            options.SetOption("p2p", "go_intent", 5);
            options.SetOption("dhcp", "enabled", false);
            // Saving applies both pending changes to the host profile at once.
            options.UpdateOptionsCommand.Execute(null);
            Assert.Equal(5, fixture.Context.GetHostProfile().p2pSettings.go_intent);
            Assert.False(fixture.Context.GetHostProfile().dhcpSettings.enabled);
        }

        [Fact]
        public void AboutReportsComponentVersions()
        {
            var about = new AboutBoxModel();

            // Only the first five characters are compared with Major.Minor.Build. This fits only
            // when all three are single digits, as in "1.2.3".
            Assert.Equal(typeof(Pritebex.DCWlan.DCAdapter).Assembly.GetName().Version.ToString(3), about.AppSdkVersion.Substring(0, 5));
            Assert.Null(about.SupplicantVersion);
        }

        [Fact]
        public void LoggingKeepsThePreviousLog()
        {
            // The Fixture is built only for its environment, so the settings paths below resolve
            // for this test.
            new Fixture();
            Directory.CreateDirectory(Path.GetDirectoryName(Settings.FileLoggerPath));
            File.WriteAllText(Settings.FileLoggerPath, "previous");

            var create = typeof(Bootstrapper).GetMethod("CreateFileLogger", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // The private CreateFileLogger is called by reflection and disposed at once. Creating
            // it must move the existing log to FileLoggerOldPath.
            using ((IDisposable)create.Invoke(null, null))
            {
            }

            Assert.Equal("previous", File.ReadAllText(Settings.FileLoggerOldPath));
        }

        [Fact]
        public void ManagementCommandsAnswerAndDriveTheProgram()
        {
            var fixture = new Fixture(Fixture.TV);
            var dc = fixture.Context;
            var management = new ManagementContext(fixture);

            new DCGetStatusCommandHandler().Process(new DCGetStatusCommand { Uin = "7" }, management);
            var status = (DCUpdateStatusEvent)management.Events.Single();
            // The status event echoes the command's Uin "7" as its Referrer.
            Assert.Equal("7", status.Referrer);
            Assert.Equal(ManagedDCState.P2PEnabled, status.Parameter.State);

            new DCScanDevicesUICommandHandler().Process(new DCScanDevicesUICommand(), management);
            Assert.Equal("ScanningView", fixture.Wizard.WizardName);
            new DCStopDiscoveryCommandHandler().Process(new DCStopDiscoveryCommand(), management);
            new DCStartListenCommandHandler().Process(new DCStartListenCommand(), management);
            Assert.Equal(DCState.P2PListening, dc.State);
            new DCStopDiscoveryCommandHandler().Process(new DCStopDiscoveryCommand(), management);
            // Stopping discovery does not end listening. Only the stop-listen command brings the
            // program out of P2PListening.
            Assert.Equal(DCState.P2PListening, dc.State);
            new DCStopListenCommandHandler().Process(new DCStopListenCommand(), management);
            new DCStartDiscoveryCommandHandler().Process(new DCStartDiscoveryCommand(), management);
            Assert.Equal(DCState.P2PScanning, dc.State);
            new DCStopDiscoveryCommandHandler().Process(new DCStopDiscoveryCommand(), management);
            Assert.Equal(DCState.P2PEnabled, dc.State);

            var profile = dc.GetHostProfile().ToManagedDCHostProfile();
            profile.p2pSettings.go_intent = 2;
            new DCUpdateHostProfileCommandHandler().Process(new DCUpdateHostProfileCommand { Parameter = profile }, management);
            new DCGetHostProfileCommandHandler().Process(new DCGetHostProfileCommand { Uin = "8" }, management);
            // After the update, a fresh get with Uin "8" reports the new go_intent of 2 in the
            // last event sent.
            Assert.Equal(2, ((DCUpdateHostProfileEvent)management.Events.Last()).Parameter.p2pSettings.go_intent);

            fixture.Connect("TV", DCState.P2PHosted);
            var proxy = fixture.Display.Devices.Single();
            // The display device is chosen only by the MAC address from TV's peer line.
            var tv = new ManagedDCDevice { MacAddress = "02-00-00-00-00-01" };
            new DCStartDisplayDeviceCommandHandler().Process(new DCStartDisplayDeviceCommand { Parameter = tv }, management);
            new DCPlayDisplayDeviceCommandHandler().Process(new DCPlayDisplayDeviceCommand { Parameter = tv }, management);
            // Start followed by play takes the proxy to StreamStared. Pause then steps back to
            // SessionStarted, and stop goes to Ready.
            Assert.Equal(DCDisplayDeviceState.StreamStared, proxy.State);
            new DCPauseDisplayDeviceCommandHandler().Process(new DCPauseDisplayDeviceCommand { Parameter = tv }, management);
            Assert.Equal(DCDisplayDeviceState.SessionStarted, proxy.State);
            new DCStopDisplayDeviceCommandHandler().Process(new DCStopDisplayDeviceCommand { Parameter = tv }, management);
            Assert.Equal(DCDisplayDeviceState.Ready, proxy.State);

            var closed = 0;
            // Registering an instance replaces any earlier IMainClosable, so the exit handler
            // finds this counter.
            ServiceKit.Register<IMainClosable>(new Closable(() => closed++));
            // Exit is honoured only when Authorization equals the current Windows identity's name.
            // Any other value leaves closed at 0.
            new DCExitApplicationCommandHandler().Process(new DCExitApplicationCommand { Authorization = "someone else" }, management);
            Assert.Equal(0, closed);
            new DCExitApplicationCommandHandler().Process(new DCExitApplicationCommand { Authorization = System.Security.Principal.WindowsIdentity.GetCurrent().Name }, management);
            Assert.Equal(1, closed);
        }

        /// <summary>
        /// Forwards TryCloseApplication to the given action, so the test can count exit requests.
        /// </summary>
        private sealed class Closable : IMainClosable
        {
            private readonly Action _close;

            public Closable(Action close)
            {
                _close = close;
            }

            public void TryCloseApplication()
            {
                _close();
            }
        }

        internal static DelegateCommand<object> Command(object model, string name)
        {
            // The property must be public and hold a DelegateCommand<object>. Any other type makes
            // the cast throw.
            return (DelegateCommand<object>)model.GetType().GetProperty(name).GetValue(model, null);
        }

        /// <summary>
        /// Counts the command's CanExecuteChanged. The handler goes in through the command's field,
        /// since subscribing also joins WPF's CommandManager, which Mono lacks.
        /// </summary>
        internal static Func<int> Requeries(DelegateCommand<object> command)
        {
            var count = 0;
            typeof(DelegateCommand<object>).GetField("_canExecuteChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(command, (EventHandler)((s, e) => count++));
            return () => count;
        }
    }
}
