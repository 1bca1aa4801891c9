/*
 * Checks the NAT wrappers against the interface data that NatInit loads: upstream and downstream
 * addressing, aggregation switches, per-interface dispatch states and stats, latency probe
 * settings, traffic counters, the per-protocol NAT tables, and the DHCP and firewall calls, which
 * are checked through the log file the driver writes. xUnit builds a new instance for each test,
 * so the constructor and Dispose open and close the driver around every test. The assertions
 * expect each test to start from the loaded defaults, for instance both interfaces active and
 * aggregation off, whatever earlier tests changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Ixledor.NAT;
using Xunit;
using State = Ixledor.NAT.DispatchControl.DispatchConfigState;

namespace Ixledor.Tests
{
    /// <summary>
    /// Runs the wrappers against the driver stand-in (stubs/IxledorNAT), which NatInit loads with
    /// tests/network.txt through IXLEDORNAT_NETWORK. The driver's state is process-wide, so these
    /// tests share one class and never run in parallel.
    /// </summary>
    public class NatTests : IDisposable
    {
        private const string First = "{11111111-1111-1111-1111-111111111111}";
        private const string Second = "{22222222-2222-2222-2222-222222222222}";
        /// <summary>
        /// Unknown is not among the loaded interfaces; the tests use it to see what the wrappers do
        /// with a GUID the driver has no data for.
        /// </summary>
        private const string Unknown = "{33333333-3333-3333-3333-333333333333}";

        public NatTests()
        {
            General.NatInit();
        }

        public void Dispose()
        {
            General.NatClose();
        }

        private static string Ip(ulong networkOrder)
        {
            // Reads the value as network byte order, lowest byte first, so 0x0A0200C0 gives
            // 192.0.2.10.
            return new IPAddress((long)networkOrder).ToString();
        }

        private static string Mac(byte[] mac)
        {
            // BitConverter writes upper-case bytes joined by hyphens, such as 00-1A-2B; this turns
            // that into the 00:1a:2b form the expected strings use.
            return BitConverter.ToString(mac).Replace('-', ':').ToLowerInvariant();
        }

        [Fact]
        public void NatInitGivesTheUpstreamAndDownstreamInterface()
        {
            General.InterfaceConfigData up = new General.InterfaceConfigData();
            General.InterfaceConfigData down = new General.InterfaceConfigData();
            General.GetCurrentInterfaceUpstreamExt(up);
            General.GetCurrentInterfaceDownstreamExt(down);

            Assert.Equal("192.168.1.20", Ip(up.InterfaceIp));
            Assert.Equal("00:1a:2b:3c:4d:5e", Mac(up.InterfaceMac));
            Assert.Equal("192.168.1.1", Ip(up.GatewayIp));
            Assert.Equal("00:aa:bb:cc:dd:01", Mac(up.GatewayMac));
            Assert.Equal("255.255.255.0", Ip(up.InterfaceMask));
            Assert.Equal("10.0.0.1", Ip(down.InterfaceIp));
            Assert.Equal("02:00:00:00:00:fe", Mac(down.GatewayMac));
            Assert.Equal("255.255.0.0", Ip(down.InterfaceMask));
        }

        [Fact]
        public void AggregationSwitchesAreIndependent()
        {
            Assert.False(DispatchControl.IsDispatchingLocal());
            DispatchControl.EnableLocalAggregation();
            Assert.True(DispatchControl.IsDispatchingLocal());
            Assert.False(DispatchControl.IsDispatchingClient());

            DispatchControl.EnableClientAggregation();
            DispatchControl.DisableLocalAggregation();
            Assert.False(DispatchControl.IsDispatchingLocal());
            Assert.True(DispatchControl.IsDispatchingClient());
            DispatchControl.DisableClientAggregation();
            Assert.False(DispatchControl.IsDispatchingClient());
        }

        [Fact]
        public void InterfacePreferencesAreKeptUntilCleared()
        {
            Assert.True(DispatchControl.SetDispatchInterfaceState(First, State.BACKUP));
            // Setting a state for a GUID the driver did not load still succeeds and adds that GUID
            // to the configured list, as the asserts below show.
            Assert.True(DispatchControl.SetDispatchInterfaceState(Unknown, State.SECONDARY));
            Assert.Equal(State.BACKUP, DispatchControl.GetDispatchInterfaceState(First));
            Assert.Equal(State.SECONDARY, DispatchControl.GetConfigState(Unknown));

            DispatchControl.InterfaceConfigData[] configured = DispatchControl.GetConfiguredInterfaces();
            Assert.Equal(new[] { First, Second, Unknown }, configured.Select(i => i.InterfaceGuid));
            // The state is read from the field named InterfaceMask; the list keeps load order with
            // the added GUID last.
            Assert.Equal(new[] { State.BACKUP, State.PRIMARY, State.SECONDARY }, configured.Select(i => i.InterfaceMask));

            Assert.True(DispatchControl.ClearDispatchInterfaceStates());
            configured = DispatchControl.GetConfiguredInterfaces();
            // Clearing drops the GUID that was added by hand and puts every loaded interface back
            // to PRIMARY.
            Assert.Equal(new[] { First, Second }, configured.Select(i => i.InterfaceGuid));
            Assert.All(configured, i => Assert.Equal(State.PRIMARY, i.InterfaceMask));
        }

        [Fact]
        public void ActiveInterfacesLeaveOutNever()
        {
            Assert.Equal(new[] { First, Second }, DispatchControl.GetActiveInterfaces());
            DispatchControl.SetDispatchInterfaceState(First, State.NEVER);
            // Only the state changes here, yet First drops out of the active list while Second
            // stays.
            Assert.Equal(new[] { Second }, DispatchControl.GetActiveInterfaces());
        }

        [Fact]
        public void InterfaceStatsCarryStateLatencyAndReliability()
        {
            DispatchControl.SetDispatchInterfaceState(Second, State.NEVER);
            DispatchControl.InterfaceStats[] stats = DispatchControl.GetInterfacesStats();

            // The stats list still holds both interfaces after one is set to NEVER; that interface
            // just reports Active as false.
            Assert.Equal(2, stats.Length);
            Assert.Equal(First, stats[0].InterfaceGuid);
            Assert.True(stats[0].Active);
            Assert.Equal(100000000UL, stats[0].BandwidthMax);
            Assert.Equal(40000000UL, stats[0].BandwidthCurrent);
            Assert.Equal(12.5, stats[0].Latency);
            Assert.Equal(0.99, stats[0].Reliability);
            Assert.Equal(State.NEVER, stats[1].InterfaceMask);
            Assert.False(stats[1].Active);

            Assert.Equal(48.25, DispatchControl.GetLatency(Second));
            Assert.Equal(0.9, DispatchControl.GetReliability(Second));
            // A GUID with no loaded data reads as zero latency rather than an error.
            Assert.Equal(0, DispatchControl.GetLatency(Unknown));
        }

        [Fact]
        public void LatencyProbeSettingsReadBack()
        {
            uint first = 0x0A0200C0, second = 0x146433C6; // 192.0.2.10 and 198.51.100.20 in network order
            DispatchControl.SetLatencyInterval(250);
            DispatchControl.SetLatencyHistoryLength(30);
            DispatchControl.SetLatencyDestination(0, first);
            DispatchControl.SetLatencyDestination(1, second);
            DispatchControl.SetMetricLatencyEnabled(true);

            Assert.Equal(250, DispatchControl.GetLatencyInterval());
            Assert.Equal(30, DispatchControl.GetLatencyHistoryLength());
            Assert.Equal(first, DispatchControl.GetLatencyDestination(0));
            Assert.Equal(second, DispatchControl.GetLatencyDestination(1));
            Assert.True(DispatchControl.GetMetricLatencyEnabled());
            // Reliability was never switched on here, so it reads false while latency, just
            // enabled, reads true.
            Assert.False(DispatchControl.GetMetricReliabilityEnabled());
        }

        [Fact]
        public void TrafficStatsComeFromTheInterface()
        {
            Assert.Equal(1500, Stats.GetUtilizationIn(First));
            Assert.Equal(700, Stats.GetUtilizationOut(First));
            Assert.Equal(20000, Stats.GetMaxThroughputIn(Second));
            Assert.Equal(8000, Stats.GetMaxThroughputOut(Second));
            // An unknown GUID gives zero traffic, as it gives zero latency.
            Assert.Equal(0, Stats.GetUtilizationIn(Unknown));
        }

        [Fact]
        public void NatTablesAreFilledByProtocol()
        {
            Tables.NatTableEntry[] table = new Tables.NatTableEntry[256];

            // Each call writes its protocol's entries from index zero and returns the count;
            // table[1] is the second TCP entry.
            Assert.Equal(2, Tables.GetNATTableTcpExt(table));
            Assert.Equal("10.0.0.6", Ip(table[1].m_IpSrc));
            Assert.Equal(51001, table[1].m_portSrc);
            Assert.Equal("203.0.113.35", Ip(table[1].m_IpDst));
            Assert.Equal(80, table[1].m_portDst);
            Assert.Equal("192.168.1.20", Ip(table[1].m_IpNAT));
            Assert.Equal(61001, table[1].m_portNAT);
            Assert.Equal(2U, table[1].m_AdapterIndex);
            Assert.Equal(512UL, table[1].m_utilizationIn);
            Assert.Equal(256UL, table[1].m_utilizationOut);
            Assert.Equal(1700000001UL, table[1].m_ulTimeStamp);

            // The same array is reused, so the UDP call overwrites table[0] while table[1] still
            // holds the TCP entry; only the first count slots belong to the current call.
            Assert.Equal(1, Tables.GetNATTableUdpExt(table));
            Assert.Equal(53, table[0].m_portDst);
            Assert.Equal(1, Tables.GetNATTableIcmpExt(table));
            Assert.Equal("192.0.2.1", Ip(table[0].m_IpDst));
        }

        [Fact]
        public void DhcpAndFirewallCallsReachTheDriver()
        {
            string log = Environment.GetEnvironmentVariable("IXLEDORNAT_LOG");
            // The test runner must set IXLEDORNAT_LOG; File.Delete would throw on a null path, so
            // this check comes first.
            Assert.NotNull(log);
            // Deleting the log first leaves only this test's calls in it; File.Delete does nothing
            // when the file is absent.
            File.Delete(log);

            DhcpControl.SetServerOffset(-5);
            DhcpControl.SetNxdomainIp(16909060);
            FirewallControl.BlockClientInternet("02:00:00:00:00:05", true);
            FirewallControl.BlockClientLocal("02:00:00:00:00:06", false);
            FirewallControl.ClearBlockList();
            FirewallControl.AddFirewallEntry(First, 1);
            FirewallControl.AddFirewallProtocolRuleToEntry(First, 6);
            FirewallControl.AddFirewallPortRuleToEntry(First, 8080);
            FirewallControl.RemoveFirewallEntry(First);
            FirewallControl.FlushFirewall();

            // Each wrapper call appends one line with the call's name and arguments, in call
            // order, and booleans are logged as 1 and 0.
            Assert.Equal(new[] {
                "SetServerOffset -5",
                "SetNxdomainIp 16909060",
                "BlockClientInternet 02:00:00:00:00:05 1",
                "BlockClientLocal 02:00:00:00:00:06 0",
                "ClearBlockList",
                "AddFirewallEntry " + First + " 1",
                "AddFirewallProtocolRuleToEntry " + First + " 6",
                "AddFirewallPortRuleToEntry " + First + " 8080",
                "RemoveFirewallEntry " + First,
                "FlushFirewall",
            }, File.ReadAllLines(log));
        }
    }
}
