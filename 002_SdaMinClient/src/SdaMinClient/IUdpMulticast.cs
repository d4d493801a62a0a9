using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace SdaMinClient
{
    /// <summary>
    /// This interface specifies how to send multicast messages to the network and process responses
    /// </summary>
    public interface IUdpMulticast
    {
        /// <summary>
        /// Gets or sets the IP Address hosting the HPDA agent.
        /// </summary>
        IPAddress IpAddress { get; set; }

        /// <summary>
        /// Gets some combination of http and https ports
        /// </summary>
        Collection<int> Ports { get; }

        /// <summary>
        /// This method asynchronously waits for messages from the server
        /// </summary>
        /// <returns>List of server addresses that the client is informed about, or host names.</returns>
        Task<Servers> ProbeForServersAsync(int duration, CancellationToken cancellationToken);
    }
}
