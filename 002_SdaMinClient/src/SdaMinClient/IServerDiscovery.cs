using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;


namespace SdaMinClient
{
    /// <summary>
    /// This interface specifies how to discover servers and expose their addresses.
    /// </summary>
    public interface IServerDiscovery
    {
        Servers ServerAddresses { get; }

        /// <summary>
        /// Discovery options come from settings; the token lets a caller abandon a search that is
        /// still running.
        /// </summary>
        Task<Boolean> DiscoverServers(NameValueCollection settings, System.Threading.CancellationToken cancellationToken);
    }
}
