/*
 * Checks the order in which ServerDiscovery looks for servers: addresses configured in
 * ServerAddresses, then the well-known name, then the multicast probe. Each async fact writes the
 * two settings with TestEnvironment.Configure and runs discovery against a fake probe that counts
 * its calls. It then checks the found flag, the resulting addresses and the ServerAddresses value
 * saved back to the configuration file.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Sda.Common;
using Xunit;

namespace SdaMinClient.Tests
{
    public class ServerDiscoveryTests
    {
        /// <summary>
        /// Answers the probe with the servers it is given; sends nothing.
        /// </summary>
        private class AnsweredProbe : IUdpMulticast
        {
            private readonly string[] _servers;

            public AnsweredProbe(params string[] servers)
            {
                _servers = servers;
            }

            /// <summary>
            /// Counts calls, so a test can assert that discovery never sent the probe.
            /// </summary>
            public int Probes { get; private set; }

            public IPAddress IpAddress { get; set; }

            public Collection<int> Ports { get; } = new Collection<int>();

            /// <summary>
            /// Ignores the duration and the token and answers at once with a new Servers holding
            /// the given addresses in order.
            /// </summary>
            public Task<Servers> ProbeForServersAsync(int duration, CancellationToken cancellationToken)
            {
                Probes++;
                var servers = new Servers();
                foreach (var server in _servers)
                {
                    servers.Items.Add(server);
                }
                return Task.FromResult(servers);
            }
        }

        /// <summary>
        /// Uses fresh settings each time and no cancellation. The tuple returns both the found flag
        /// and the discovery whose ServerAddresses the test inspects.
        /// </summary>
        private static async Task<(bool found, ServerDiscovery discovery)> Discover(IUdpMulticast probe)
        {
            var discovery = new ServerDiscovery(probe, new SdaAppConfigurationSettings());
            var found = await discovery.DiscoverServers(System.Configuration.ConfigurationManager.AppSettings, CancellationToken.None);
            return (found, discovery);
        }

        [Fact]
        public async Task ConfiguredServersComeFirst()
        {
            // Both a list and a well-known name are set. The list is used exactly as written, a
            // bare address and a URL alike, and the probe is never sent.
            TestEnvironment.Configure("10.1.1.1,http://10.1.1.2:8080", "localhost");
            var probe = new AnsweredProbe("https://10.9.9.9:49001");

            var (found, discovery) = await Discover(probe);

            Assert.True(found);
            Assert.Equal(new[] { "10.1.1.1", "http://10.1.1.2:8080" }, discovery.ServerAddresses.Items);
            Assert.Equal(0, probe.Probes);
        }

        [Fact]
        public async Task WellKnownNameIsResolvedAndSaved()
        {
            TestEnvironment.Configure("", "localhost");
            var probe = new AnsweredProbe("https://10.9.9.9:49001");

            var (found, discovery) = await Discover(probe);

            Assert.True(found);
            // localhost may resolve to the IPv4 or the IPv6 loopback, so either is accepted.
            Assert.Contains(discovery.ServerAddresses.Items, a => a == "127.0.0.1" || a == "::1");
            // The saved value is the found list joined by commas.
            Assert.Equal(string.Join(",", discovery.ServerAddresses.Items), TestEnvironment.Saved("ServerAddresses"));
            Assert.Equal(0, probe.Probes);
        }

        [Fact]
        public async Task ProbeAnswerIsUsedAndSavedWhenNothingIsConfigured()
        {
            TestEnvironment.Configure("", "");
            var probe = new AnsweredProbe("https://10.9.9.9:49001", "https://10.9.9.8:49002");

            var (found, discovery) = await Discover(probe);

            Assert.True(found);
            Assert.Equal(new[] { "https://10.9.9.9:49001", "https://10.9.9.8:49002" }, discovery.ServerAddresses.Items);
            Assert.Equal("https://10.9.9.9:49001,https://10.9.9.8:49002", TestEnvironment.Saved("ServerAddresses"));
        }

        [Fact]
        public async Task NoServerAnywhereFindsNothing()
        {
            TestEnvironment.Configure("", "");

            var (found, discovery) = await Discover(new AnsweredProbe());

            Assert.False(found);
            Assert.Empty(discovery.ServerAddresses.Items);
            // With nothing found, the saved setting reads back as an empty string.
            Assert.Equal("", TestEnvironment.Saved("ServerAddresses"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData(",,")]
        public void EmptyConfiguredListGivesNoServer(string configured)
        {
            var discovery = new ServerDiscovery(new AnsweredProbe(), new SdaAppConfigurationSettings());

            Assert.False(discovery.GetLocallyDefinedServerAddresses(configured));
            Assert.Empty(discovery.ServerAddresses.Items);
        }

        [Fact]
        public async Task NoWellKnownNameResolvesNothing()
        {
            var discovery = new ServerDiscovery(new AnsweredProbe(), new SdaAppConfigurationSettings());

            Assert.False(await discovery.GetWellKnownServersAsync(""));
            Assert.Empty(discovery.ServerAddresses.Items);
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAgain()
        {
            var settings = new SdaAppConfigurationSettings();
            settings.SetSetting("DeviceMonitorDelay", "1500");
            settings.SetSetting("ServerAddresses", "https://10.2.2.2:49003");
            settings.Save();

            var loaded = new SdaAppConfigurationSettings();
            loaded.Load();

            Assert.Equal("1500", loaded.GetSetting("DeviceMonitorDelay"));
            Assert.Equal("https://10.2.2.2:49003", loaded.GetSetting("ServerAddresses"));
            // A name never set reads back as string.Empty, not null.
            Assert.Equal(string.Empty, loaded.GetSetting("NotASetting"));
        }
    }
}
