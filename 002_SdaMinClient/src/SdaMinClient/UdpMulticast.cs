using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SdaMinClient
{
    /// <summary>
    /// Sends multicast datagrams to find servers and waits for datagram responses.
    /// </summary>
    public class UdpMulticast : IUdpMulticast
    {
        private static readonly Tracer Logger = new Tracer("UdpMulticast");

        /// <summary>
        /// Gets or sets the IP address used in multicast packets.
        /// </summary>
        /// <value>The IP address.</value>
        public IPAddress IpAddress { get; set; }

        /// <summary>
        /// Gets the list of ports the probe is sent to.
        /// </summary>
        /// <value>The ports.</value>
        public Collection<int> Ports { get; } = new Collection<int>(
            new List<int>
            {
                49001,
                49002,
                49003,
                49004,
                49005,
                49006,
                49007,
                49008
            });

        /// <summary>
        /// The default multicast address.
        /// </summary>
        private readonly string _address = "FF05::1:1234";

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpMulticast"/> class.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="ports">The ports.</param>
        public UdpMulticast(string address, Collection<int> ports)
        {
            // A custom address is used only when it parses as IPv6 multicast. Otherwise the
            // default address is kept, and the given ports are still applied.
            if (IPAddress.TryParse(address, out var ipAddress) && ipAddress.IsIPv6Multicast)
            {
                IpAddress = ipAddress;
                _address = address;
            }
            else
            {
                // The field initializer for _address runs before this body, so the default is
                // already set.
                Initialize(_address);
            }

            Ports = ports;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpMulticast"/> class.
        /// </summary>
        /// <param name="ports">The ports.</param>
        public UdpMulticast(Collection<int> ports)
        {
            // Replaces the default list of 49001 to 49008.
            Ports = ports;
            Initialize(_address);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpMulticast"/> class.
        /// </summary>
        public UdpMulticast()
        {
            Initialize(_address);
        }

        /// <summary>
        /// Initializes the specified address. The address has already been validated.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <exception cref="ArgumentOutOfRangeException">address - address is not a valid IPv6 Multicast address.</exception>
        private void Initialize(string address)
        {
            // Only parsing is checked here. Callers pass either the default or an address already
            // known to be multicast.
            if (IPAddress.TryParse(address, out var ipAddress))
            {
                IpAddress = ipAddress;
                return;
            }

            throw new ArgumentOutOfRangeException(nameof(address), $"default address {ipAddress} is not an IPv6 Multicast Address");
        }

        /// <summary>
        /// Asynchronously send a multicast message to find servers.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <param name="cancellationToken">The cancellation token used to cancel the request.</param>
        /// <returns>Task.&lt;Servers&gt;.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public async Task<Servers> ProbeForServersAsync(int duration, CancellationToken cancellationToken)
        {
            var servers = new Servers();
            // Ports are tried in order, and the loop stops at the first port that yields a server.
            // Later ports are probed only when earlier ones gave nothing.
            foreach (var port in Ports)
            {
                Logger.Debug($"UdpMulticast.ProbeForServersAsync: Attempting UdpMulticast on port {port}");
                try
                {
                    // Listens on the port after the target, so a probe to 49001 receives on 49002.
                    // The client is disposed before the next port, so that port is free again when
                    // it is probed.
                    using (var client = new UdpClient(port + 1, AddressFamily.InterNetworkV6))
                    {
                        var endpoint = new IPEndPoint(IpAddress, port);

                        var probe = new SmartDeviceServiceProbe
                        {
                            ClientHost = Environment.MachineName,
                            Request = "SDAProbe"
                        };
                        var data = Encoding.UTF8.GetBytes(probe.ToFormEncoded());

                        // Joining the group lets this socket also receive datagrams sent to the
                        // multicast address.
                        client.JoinMulticastGroup(IpAddress);

                        await client.SendAsync(data, data.Length, endpoint).ConfigureAwait(true);

                        // We have to be persistent - the windows networking can be slow in some cases
                        var endTime = DateTime.Now.AddMilliseconds(duration);
                        var responses = new List<UdpReceiveResult>();
                        // A receive still pending when the delay wins is awaited again, so no answer is lost.
                        Task<UdpReceiveResult> receiveTask = null;
                        // Replies are collected until the duration ends or cancellation is
                        // requested. Each wait lasts at most 2000 ms, so the loop may run up to
                        // about 2 s past the end time. A canceled delay completes WhenAny without
                        // throwing, and the loop condition then exits.
                        while (!cancellationToken.IsCancellationRequested && endTime > System.DateTime.Now)
                        {
                            receiveTask = receiveTask ?? client.ReceiveAsync();
                            if (await Task.WhenAny(receiveTask, Task.Delay(2000, cancellationToken)).ConfigureAwait(true) == receiveTask)
                            {
                                // The task has already completed, so GetResult rethrows a receive
                                // error unwrapped, and the catch blocks below end this port.
                                var udpResult = receiveTask.GetAwaiter().GetResult();
                                responses.Add(udpResult);
                                receiveTask = null;
                            }
                        }

                        foreach (var udpResult in responses)
                        {
                            var response = udpResult.Buffer;
                            var serverResponse = new SmartDeviceServiceProbeResponse(Encoding.UTF8.GetString(response));
                            if (serverResponse.IsValid && IsServerAddress(serverResponse.ServerHost, serverResponse.ServerPort))
                            {
                                Logger.Debug($"UdpMulticast.ProbeForServersAsync: Valid Server found {serverResponse.ServerHost}.{serverResponse.ServerPort}/{serverResponse.ServerType}");
                                servers.Items.Add(new UriBuilder(Uri.UriSchemeHttps, serverResponse.ServerHost, int.Parse(serverResponse.ServerPort, CultureInfo.InvariantCulture)).Uri.GetLeftPart(UriPartial.Authority));
                            }
                        }

                        // If we found a server we are done
                        if (servers.Items.Count > 0)
                        {
                            break;
                        }
                    }
                }
                catch (ArgumentOutOfRangeException e)
                {
                    // Any failure while probing one port is logged, and the next port is tried.
                    Logger.Error("UdpMulticast.ProbeForServersAsync: Exception caught", e);
                }
                catch (ArgumentNullException e)
                {
                    Logger.Error("UdpMulticast.ProbeForServersAsync: Exception caught", e);
                }
                catch (ObjectDisposedException e)
                {
                    Logger.Error("UdpMulticast.ProbeForServersAsync: Exception caught", e);
                }
                catch (InvalidOperationException e)
                {
                    Logger.Error("UdpMulticast.ProbeForServersAsync: Exception caught", e);
                }
                catch (SocketException e)
                {
                    Logger.Error("UdpMulticast.ProbeForServersAsync: Exception caught", e);
                }
                catch (Exception e)
                {
                    Logger.Error("UdpMulticast.ProbeForServersAsync: Exception caught", e);
                }
            }

            // Empty when no port produced a valid reply.
            return servers;
        }

        /// <summary>
        /// Determines whether the host and port form a well-formed server address.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <returns><c>true</c> if the host name and port are well formed, <c>false</c> otherwise.</returns>
        private static bool IsServerAddress(string host, string port)
        {
            // NumberStyles.None rejects signs and spaces, so " 443" and "+443" fail, and the value
            // must be 1 to 65535. CheckHostName accepts DNS names and IPv4 or IPv6 literals.
            return Uri.CheckHostName(host) != UriHostNameType.Unknown
                && int.TryParse(port, NumberStyles.None, CultureInfo.InvariantCulture, out var value)
                && value > 0 && value <= IPEndPoint.MaxPort;
        }
    }
}
