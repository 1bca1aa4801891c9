/*
 * Walks through the version check, the NAT driver wrappers and the plugin list in the order a host
 * program would use them, printing each result to the console. Every NAT call sits between NatInit
 * and NatClose, and the upstream, dispatch and table reads all come from the driver opened there.
 * The plugin part fills an AvailablePlugins list by hand and looks entries up by name and by GUID
 * string.
 */
using System;
using System.Net;
using System.Reflection;
using Ixledor.NAT;
using Ixledor.Plugin;
using log4net;
using log4net.Config;

namespace Ixledor.Example
{
    /// <summary>
    /// Uses the three parts as the program that holds them would.
    /// </summary>
    public static class Program
    {
        private class ExamplePlugin : IPlugin
        {
            public Guid GUID { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Converts a network-order address to dotted form: IPAddress takes the lowest byte as the
        /// first octet, so 0x0A0200C0 prints as 192.0.2.10.
        /// </summary>
        private static string Ip(ulong networkOrder)
        {
            return new IPAddress((long)networkOrder).ToString();
        }

        public static void Main()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));

            Console.WriteLine("Ixledor " + BuildProps.Props.FullVersionStr);
            VersionCheck.VersionInfo info = VersionCheck.GetCurrentVersion();
            // GetCurrentVersion gives null when no version file can be read, so that case is
            // printed instead of dereferenced.
            Console.WriteLine(info == null ? "No version came back."
                : string.Format("Online version {0}: {1} ({2})", info.version, info.message, info.url));

            General.NatInit();
            General.InterfaceConfigData up = new General.InterfaceConfigData();
            General.GetCurrentInterfaceUpstreamExt(up);
            Console.WriteLine("Upstream {0}/{1}, MAC {2}, gateway {3}", Ip(up.InterfaceIp), Ip(up.InterfaceMask),
                BitConverter.ToString(up.InterfaceMac), Ip(up.GatewayIp));
            DispatchControl.EnableLocalAggregation();
            Console.WriteLine("Local aggregation: " + DispatchControl.IsDispatchingLocal());
            DispatchControl.InterfaceConfigData[] configured = DispatchControl.GetConfiguredInterfaces();
            // Takes the last configured interface, so at least one must be configured; an empty
            // array would make the index -1.
            DispatchControl.SetDispatchInterfaceState(configured[configured.Length - 1].InterfaceGuid, DispatchControl.DispatchConfigState.NEVER);
            Console.WriteLine("Active interfaces: " + string.Join(", ", DispatchControl.GetActiveInterfaces()));
            foreach (DispatchControl.InterfaceStats stats in DispatchControl.GetInterfacesStats())
            {
                Console.WriteLine("  {0} {1} active={2} bandwidth {3}/{4} latency {5} ms reliability {6}", stats.InterfaceGuid,
                    stats.InterfaceMask, stats.Active, stats.BandwidthCurrent, stats.BandwidthMax, stats.Latency, stats.Reliability);
            }
            Tables.NatTableEntry[] table = new Tables.NatTableEntry[256];
            // The call fills the array from the start and returns how many entries it wrote, so
            // only the first count slots are printed.
            int count = Tables.GetNATTableTcpExt(table);
            Console.WriteLine("TCP NAT table, {0} entries:", count);
            for (int i = 0; i < count; i++)
            {
                Console.WriteLine("  {0}:{1} -> {2}:{3} as {4}:{5}", Ip(table[i].m_IpSrc), table[i].m_portSrc,
                    Ip(table[i].m_IpDst), table[i].m_portDst, Ip(table[i].m_IpNAT), table[i].m_portNAT);
            }
            General.NatClose();

            AvailablePlugins plugins = new AvailablePlugins();
            ExamplePlugin firewall = new ExamplePlugin { GUID = Guid.NewGuid(), Name = "Firewall" };
            plugins.Add(new AvailablePlugin { Instance = firewall, AssemblyPath = "plugins/Firewall.dll" });
            plugins.Add(new AvailablePlugin { Instance = new ExamplePlugin { GUID = Guid.NewGuid(), Name = "Boost" }, AssemblyPath = "plugins/Boost.dll" });
            Console.WriteLine("Find(\"Boost\"): " + plugins.Find("Boost").AssemblyPath);
            // Guid.ToString gives the hyphenated form without braces, which Find matches against
            // each plugin's GUID.
            Console.WriteLine("Find(\"{0}\"): {1}", firewall.GUID, plugins.Find(firewall.GUID.ToString()).Instance.Name);
        }
    }
}
