[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DirectConnect.Tests
{
    using Xunit;

    public class JobTests
    {
        [Fact]
        public void StartReachesP2PEnabledWithTheAdapterInterfaces()
        {
            var fixture = new Fixture();
            var dc = fixture.Context;

            Assert.Equal(DCState.P2PEnabled, dc.State);
            Assert.NotNull(dc.P2PVInterface);
            Assert.NotNull(dc.WFDInterface);
            Assert.Equal(ManagedDCState.P2PEnabled, dc.GetManagedDCStatusChangedEventArgs().State);
        }
    }
}
