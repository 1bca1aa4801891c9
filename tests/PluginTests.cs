/*
 * Checks how AvailablePlugins.Find resolves a lookup string against GUID, name and assembly path,
 * and that it returns null when nothing matches. The Plugin helper gives each entry a fresh random
 * GUID, so lookups by GUID cannot collide.
 */
using System;
using Ixledor.Plugin;
using Xunit;

namespace Ixledor.Tests
{
    public class PluginTests
    {
        private class TestPlugin : IPlugin
        {
            public Guid GUID { get; set; }
            public string Name { get; set; }
        }

        private static AvailablePlugin Plugin(string name, string path)
        {
            return new AvailablePlugin { Instance = new TestPlugin { GUID = Guid.NewGuid(), Name = name }, AssemblyPath = path };
        }

        [Fact]
        public void FindMatchesGuidNameOrPathAndNullOtherwise()
        {
            AvailablePlugins plugins = new AvailablePlugins();
            Assert.Null(plugins.Find("Firewall"));

            AvailablePlugin firewall = Plugin("Firewall", "plugins/Firewall.dll");
            AvailablePlugin stats = Plugin("Stats", "plugins/Stats.dll");
            plugins.Add(firewall);
            plugins.Add(stats);

            Assert.Same(stats, plugins.Find(stats.Instance.GUID.ToString()));
            Assert.Same(firewall, plugins.Find("Firewall"));
            Assert.Same(stats, plugins.Find("plugins/Stats.dll"));
            // Name matching is case-sensitive: the lower-case name finds nothing.
            Assert.Null(plugins.Find("firewall"));
            Assert.Null(plugins.Find(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void SameNameFindsTheFirstAddedUntilItIsRemoved()
        {
            AvailablePlugins plugins = new AvailablePlugins();
            AvailablePlugin first = Plugin("Boost", "a/Boost.dll");
            AvailablePlugin second = Plugin("Boost", "b/Boost.dll");
            plugins.Add(first);
            plugins.Add(second);

            // With two entries of the same name, Find returns the one added first.
            Assert.Same(first, plugins.Find("Boost"));

            plugins.Remove(first);
            // Remove takes out only the given entry, leaving the list with one.
            Assert.Single(plugins);
            Assert.Same(second, plugins.Find("Boost"));
            // Removing an entry also drops its path from the lookup.
            Assert.Null(plugins.Find("a/Boost.dll"));
        }
    }
}
