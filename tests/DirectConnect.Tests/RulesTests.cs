/*
 * xUnit tests that pin down rule behaviour in the DCWlan library: event priority and repeat
 * counts, queued events, coalescing of adapter resets, per-state event registration, IP range
 * parsing, history de-duplication and the write order of host profile updates. Each test builds
 * its own objects, so no state is shared between tests.
 */
namespace DirectConnect.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Pritebex.DCWlan;
    using Xunit;

    public class RulesTests
    {
        [Fact]
        public void WizardEventRunsByPriorityRepeatsAndStopsPropagation()
        {
            var wizardEvent = new DCWizardConnectStartedEvent();
            var calls = new List<string>();
            wizardEvent.Subscribe((s, a) => { calls.Add("low"); return true; }, 0, uint.MaxValue, true);
            // The high subscriber (priority 5, one run) runs first and returns false, so the first
            // Fire stops before the low one. On the second Fire its single run is used up, so only
            // the low subscriber runs, giving "high", "low".
            wizardEvent.Subscribe((s, a) => { calls.Add("high"); return false; }, 5, 1, true);

            wizardEvent.Fire(null, null);
            wizardEvent.Fire(null, null);

            Assert.Equal(new[] { "high", "low" }, calls);
        }

        [Fact]
        public void QueuedEventRunsAtTheNextStateChangeOnce()
        {
            var dc = new Fixture().Context;

            dc.QueueEvent<DCP2PStopScanListenEvent>();
            Assert.Equal(DCState.P2PEnabled, dc.State);
            // The expectation is that the scan moves to P2PScanning and the queued stop event then
            // brings the state back to P2PEnabled.
            dc.FireEvent<DCP2PScanEvent>(0u);
            Assert.Equal(DCState.P2PEnabled, dc.State);
            // The queued event was consumed by the previous change, so this time the state stays
            // at P2PScanning.
            dc.FireEvent<DCP2PScanEvent>(0u);
            Assert.Equal(DCState.P2PScanning, dc.State);
        }

        [Fact]
        public void AdapterResetAppliesOnlyTheLatestRequest()
        {
            var fixture = new Fixture(Fixture.TV);
            var dc = fixture.Context;
            fixture.Connect("TV", DCState.P2PHosted);
            // A running display must be stopped, so the first reset is still going on when the
            // other requests come.
            fixture.Display.Devices.Single().StartSession();
            var states = new List<DCState>();
            DCStatusChangedEventHandler record = (s, e) => states.Add(e.State);
            dc.StatusChanged += record;
            var latest = new DCAdaptersManager().wlanAdapters.Single();

            // The two earlier requests arrive while the first reset is still running. Only the
            // last adapter should end up applied, with a single pass through P2PDisabled.
            dc.FireEvent<DCResetAdapterEvent>(new DCAdapter { name = "first" });
            dc.FireEvent<DCResetAdapterEvent>(new DCAdapter { name = "skipped" });
            dc.FireEvent<DCResetAdapterEvent>(latest);

            Assert.True(Fixture.Pump(() => dc.Adapter == latest));
            Assert.Equal(DCState.P2PEnabled, dc.State);
            Assert.Single(states, DCState.P2PDisabled);
            // Keeps the handler referenced until the assertions on states are done.
            GC.KeepAlive(record);
        }

        [Fact]
        public void EventRegisteredForAllStatesIsInEveryState()
        {
            var dc = new Fixture().Context;
            var aggregator = new DCStateAggregator();
            aggregator.Build(dc, typeof(IDCContext).Assembly);

            foreach (DCState state in Enum.GetValues(typeof(DCState)))
            {
                // Every DCState value, including ones without their own rules, must accept the
                // reset event.
                Assert.True(aggregator.GetStatePresentation(state).FireEvent<DCResetAdapterEvent>(dc.Adapter));
            }
        }

        [Fact]
        public void IPRangeParsesOnlyTheBracketedPair()
        {
            var range = ManagedDCIPRange.Parse("(10, 200)");

            Assert.Equal(10, range.from);
            Assert.Equal(200, range.to);
            Assert.Throws<ArgumentException>(() => ManagedDCIPRange.Parse("10-200"));
            // The bracket format parses, but a bound outside the allowed range overflows instead
            // of being clamped.
            Assert.Throws<OverflowException>(() => ManagedDCIPRange.Parse("(10, 300)"));
        }

        [Fact]
        public void HistoryKeepsOneEntryPerP2PAddress()
        {
            // The instance is discarded and is created only for its constructor's side effects.
            new Fixture();
            var tracker = new ExperienceTracker();

            Assert.True(tracker.AddHistoryDevice(new HistoryDevice { DeviceName = "old", MacAddress = "02-00-00-00-00-01", P2PMacAddress = "02-00-00-00-00-11" }));
            // The same P2P address replaces the "old" entry. The entry with no P2P address is then
            // rejected.
            Assert.True(tracker.AddHistoryDevice(new HistoryDevice { DeviceName = "new", MacAddress = "02-00-00-00-00-02", P2PMacAddress = "02-00-00-00-00-11" }));
            Assert.False(tracker.AddHistoryDevice(new HistoryDevice { DeviceName = "none", MacAddress = "02-00-00-00-00-03" }));

            Assert.Equal("new", tracker.HistoryDevices.Single().DeviceName);
        }

        [Fact]
        public void HostProfileUpdateWritesP2PSettingsBeforeDhcp()
        {
            var profile = new Fixture().Context.GetHostProfile();
            var managed = profile.ToManagedDCHostProfile();
            managed.p2pSettings.go_intent = 1;
            managed.dhcpSettings.gateway = "not an address";

            // The gateway fails to parse, yet go_intent is already stored, which shows that P2P
            // settings are written before DHCP.
            Assert.Throws<FormatException>(() => profile.Update(managed));
            Assert.Equal(1, profile.p2pSettings.go_intent);
        }
    }
}
