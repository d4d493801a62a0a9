/*
 * Finds server addresses from three sources tried in order: a comma-separated list in the
 * application settings, a DNS lookup of a configured well-known name, and a UDP multicast probe.
 * DiscoverServers chains them with short-circuit ||, so a later source runs only when the earlier
 * ones report nothing, and none run if ServerAddresses already has items. Found addresses go into
 * ServerAddresses. DNS and UDP results are also written back under the same settings key the first
 * source reads, so a later discovery that reloads settings tries them first.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Sda.Common;

namespace SdaMinClient
{
    /// <summary>
    /// This class provides a simple way to seeking and saving servers
    /// </summary>
    public class ServerDiscovery : IServerDiscovery
    {
        private static readonly Tracer Logger = new Tracer("ServerDiscovery");

        /// <summary>
        /// Read by the first discovery step and written by SaveServerAddresses after a DNS or UDP
        /// success.
        /// </summary>
        private const string ServerAddressesKey = "ServerAddresses";

        private const string WellKnownServerNameKey = "WellKnownServerName";

        public IUdpMulticast UdpMulticast { get; set; }

        public SdaAppConfigurationSettings SdaAppConfigurationSettings { get; }

        /// <summary>
        /// Filled by whichever discovery step succeeds; callers read Items after DiscoverServers
        /// returns true.
        /// </summary>
        public Servers ServerAddresses { get; } = new Servers();

        /// <summary>
        /// Duration in milli seconds defaults to 5 seconds.
        /// </summary>
        public int Duration { get; set; } = 5*1000; // Milliseconds

        /// <summary>
        /// The settings argument must be the concrete SdaAppConfigurationSettings type, or the cast
        /// throws InvalidCastException. Settings are loaded here, once per instance, before any
        /// lookup.
        /// </summary>
        public ServerDiscovery(IUdpMulticast udpMulticast, ISdaAppConfigurationSettings sdaAppConfigurationSettings)
        {
            UdpMulticast = udpMulticast;
            SdaAppConfigurationSettings = (SdaAppConfigurationSettings)sdaAppConfigurationSettings;
            SdaAppConfigurationSettings.Load();
        }

        /// <summary>
        /// Discover Servers
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> DiscoverServers(NameValueCollection settings, CancellationToken cancellationToken)
        {
            // Both settings values are read before any step runs, even when the first step then
            // succeeds.
            Logger.Debug("ServerDiscovery.DiscoverServers: Attempting to discover Servers");
            // Locally Defined Server Addresses
            var serverAddressesValue = SdaAppConfigurationSettings.GetSetting(ServerAddressesKey);
            // Well Known Server Ip Addresses
            var wellKnownServerName = SdaAppConfigurationSettings.GetSetting(WellKnownServerNameKey);

            // Try to resolve the addresses
            return ServerAddresses.Items.Count > 0 ||
                   GetLocallyDefinedServerAddresses(serverAddressesValue) ||
                   await GetWellKnownServersAsync(wellKnownServerName) ||
                   await UdpDiscoverServer(cancellationToken);
        }

        /// <summary>
        /// Get Locally Defined Server Addresses
        /// </summary>
        /// <param name="localServerNames">String comma separated list of ip addresses i.e. 1.2.3.4,5.6.7.8</param>
        /// <returns>true if found</returns>
        public bool GetLocallyDefinedServerAddresses(string localServerNames)
        {
            // A null or empty setting yields false, so the DNS step is tried next.
            if (string.IsNullOrEmpty(localServerNames))
                return false;

            Logger.Debug(
                $"ServerDiscovery.GetLocallyDefinedServerAddresses: Discovering Locally Defined Servers from '{localServerNames}'");

            // Server addresses configured in the app.config
            var localServerAddresses = localServerNames.Split(new[] {','},
                StringSplitOptions.RemoveEmptyEntries);

            if (localServerAddresses.Length != 0 && !string.IsNullOrEmpty(localServerAddresses[0]))
            {
                Utils.CopyToCollection(ServerAddresses.Items, localServerAddresses);
                Logger.Debug($"ServerDiscovery.GetLocallyDefinedServerAddresses: Locally defined servers retrieved");
                return true;
            }

            Logger.Debug($"ServerDiscovery.GetLocallyDefinedServerAddresses: No locally defined servers retrieved");
            return false;
        }

        /// <summary>
        /// Get Well Known Servers
        /// </summary>
        /// <param name="wellKnownName">DNS resolvable well known name</param>
        /// <returns>true if it resolved servers addresses</returns>
        public async Task<bool> GetWellKnownServersAsync(string wellKnownName)
        {
            // With no name configured, or no network interface available, DNS is skipped and the
            // UDP probe is tried next.
            if (string.IsNullOrEmpty(wellKnownName) || !NetworkInterface.GetIsNetworkAvailable())
                return false;

            Logger.Debug(
                $"ServerDiscovery.GetWellKnownServersAsync: Discovering Well Known Servers by {wellKnownName}");

            try
            {
                var ipAddresses = await Dns.GetHostAddressesAsync(wellKnownName);
                if (ipAddresses == null)
                {
                    return false;
                }
                var servers = ipAddresses
                    .Where(address => address.AddressFamily == AddressFamily.InterNetwork ||
                                      address.AddressFamily == AddressFamily.InterNetworkV6)
                    .Select(address => address.ToString()).ToList();

                Utils.CopyToCollection(ServerAddresses.Items, servers);
                // True is returned once the lookup completes, even if no address passed the
                // filter; in that case an empty list is saved as an empty setting.
                SaveServerAddresses(ServerAddressesKey, servers);
            }
            catch (SocketException exc)
            {
                // A failed resolution, such as an unknown host, surfaces as a SocketException and
                // lets DiscoverServers fall through to the UDP probe.
                Logger.Error($"ServerDiscovery.GetWellKnownServersAsync: Exception caught while retrieving get well known servers", exc);
                return false;
            }
            catch (AggregateException)
            {
                Logger.Debug($"ServerDiscovery.GetWellKnownServersAsync: No Well Known servers found");
                return false;
            }

            Logger.Debug($"ServerDiscovery.GetWellKnownServersAsync: Well known servers retrieved");
            return true;
        }

        /// <summary>
        /// Udp Discover Server
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>true if any servers found</returns>
        public async Task<bool> UdpDiscoverServer(CancellationToken cancellationToken)
        {
            try
            {
                Logger.Debug($"ServerDiscovery.UdpDiscoverServer: Discovering Servers via Udp Multicast");
                // Duration, 5000 ms by default, is passed as the probe duration. The token from
                // the controller lets OnStop cancel the probe.
                var response = await UdpMulticast.ProbeForServersAsync(Duration, cancellationToken);
                if (response != null && response.Items.Count > 0)
                {
                    Logger.Debug($"ServerDiscovery.UdpDiscoverServer: Udp Discovery found servers");
                    // Only a non-null response with at least one item counts as success; those
                    // items are added and also saved.
                    Utils.CopyToCollection(ServerAddresses.Items, response.Items);
                    SaveServerAddresses(ServerAddressesKey, response.Items);
                    return true;
                }
            }
            catch (Exception exc)
            {
                // Any probe failure, including a cancellation exception, is logged and reported as
                // no servers found.
                Logger.Error($"ServerDiscovery.UdpDiscoverServer: Exception caught while probing for servers", exc);
            }

            Logger.Debug($"ServerDiscovery.UdpDiscoverServer: Udp Discovery found no servers");
            return false;
        }

        /// <summary>
        /// Save Server Names
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="serverNames"></param>
        internal void SaveServerAddresses(string keyName, System.Collections.Generic.IEnumerable<string> serverNames)
        {
            Logger.Debug($"ServerDiscovery.SaveServerAddresses: Saving Found Servers");
            var ipAddresses = new StringBuilder();
            var comma = string.Empty;
            foreach (var serverName in serverNames)
            {
                ipAddresses.Append(comma).Append(serverName);
                Logger.Debug($"ServerDiscovery.SaveServerAddresses: Saving Found Server: {serverName}");
                comma = ",";
            }

            SdaAppConfigurationSettings.SetSetting(keyName, ipAddresses.ToString());
            SdaAppConfigurationSettings.Save();
            Logger.Debug($"ServerDiscovery.SaveServerAddresses: Found Servers Saved");
        }
    }
}
