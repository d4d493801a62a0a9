// Stand-in for the SDA server, which can't be had here. It serves GET /software, the bytes of the
// file it is given, over HTTP, and answers the client's UDP multicast probe
// (ClientHost=...&Request=SDAProbe) with ServerHost=...&ServerPort=...&ServerType=... .
//
//   mono SdaServer.exe <installer file> [http prefix] [probe port] [interface index]
//
// The http prefix defaults to http://127.0.0.1:8080/; the probe is answered only when a probe port
// is given: the server joins FF05::1:1234 on that port, on the interface of that index (ip link shows it; 0: the system's choice), and answers with
// the prefix's host and port.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SdaServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SdaServer.exe <installer file> [http prefix] [probe port] [interface index]");
                Environment.Exit(2);
            }

            var installer = File.ReadAllBytes(args[0]);
            var prefix = new Uri(args.Length > 1 ? args[1] : "http://127.0.0.1:8080/");
            if (args.Length > 2)
            {
                Task.Run(() => AnswerProbes(int.Parse(args[2]), args.Length > 3 ? int.Parse(args[3]) : 0, prefix))
                    .ContinueWith(t => Console.Error.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix.ToString());
            listener.Start();
            Console.WriteLine($"serving {args[0]} ({installer.Length} bytes) at {prefix}software");
            while (true)
            {
                var context = listener.GetContext();
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath}");
                if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/software")
                {
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.ContentLength64 = installer.Length;
                    context.Response.OutputStream.Write(installer, 0, installer.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        private static void AnswerProbes(int port, int interfaceIndex, Uri prefix)
        {
            var group = IPAddress.Parse("FF05::1:1234");
            using (var udp = new UdpClient(port, AddressFamily.InterNetworkV6))
            {
                udp.JoinMulticastGroup(interfaceIndex, group);
                Console.WriteLine($"answering probes on [{group}]:{port}");
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.IPv6Any, 0);
                    var request = Encoding.UTF8.GetString(udp.Receive(ref remote));
                    Console.WriteLine($"probe from {remote}: {request}");
                    if (!request.Split('&').Contains("Request=SDAProbe"))
                    {
                        continue;
                    }
                    var answer = Encoding.UTF8.GetBytes($"ServerHost={prefix.Host}&ServerPort={prefix.Port}&ServerType=SDA");
                    udp.Send(answer, answer.Length, remote);
                }
            }
        }
    }
}
