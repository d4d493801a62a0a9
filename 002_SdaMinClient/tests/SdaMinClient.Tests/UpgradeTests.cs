/*
 * Tests for the USB printer enumerator's background loop and for the installer download, lookup,
 * verification and install helpers. The enumerator tests use a fake printer list that raises the
 * printer event directly. The download test serves an installer from a local HttpListener and
 * raises the real printer list's event by reflection. The installer tests work on the shared
 * installers directory, which is cleared first so that earlier tests leave no files behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Sda.Common;
using Xunit;

namespace SdaMinClient.Tests
{
    public class UpgradeTests
    {
        /// <summary>
        /// Reports one USB printer each time it is enumerated.
        /// </summary>
        private class OneUsbPrinter : IWmiPrinterList
        {
            /// <summary>
            /// Starting with an empty delegate lets the event be raised when nothing has
            /// subscribed, without a null check.
            /// </summary>
            public event EventHandler<UsbPrinterEventArgs> PrinterChange = delegate { };

            public CancellationTokenSource CancellationTokenSource { get; set; }

            /// <summary>
            /// Counts every call to EnumeratePrinters, including a call that throws.
            /// </summary>
            public int Enumerations { get; private set; }

            public bool FirstPassFails { get; set; }

            public void EnumeratePrinters()
            {
                Enumerations++;
                // Only the first call throws, so a loop that goes on after a failure sees a
                // printer on the next pass.
                if (FirstPassFails && Enumerations == 1)
                {
                    throw new InvalidOperationException("WMI is not answering");
                }
                PrinterChange(this, new UsbPrinterEventArgs { PortName = "USB001", QueueName = "Office LaserJet" });
            }
        }

        /// <summary>
        /// Binding to port 0 makes the system choose a free port; the listener is stopped so that
        /// the HttpListener can use that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void EnumeratorReportsUsbPrinters_AndStopsWhenCancelled()
        {
            var printers = new OneUsbPrinter();
            var enumerator = new UsbEnumerator(printers) { PrinterEnumDelay = 50 };
            var seen = new ManualResetEventSlim();
            enumerator.PrinterChange += (sender, args) => { if (args.PortName == "USB001") seen.Set(); };

            enumerator.StartNow(new CancellationTokenSource());

            Assert.True(seen.Wait(5000));
            enumerator.StopNow();
            // Stopping has to wait for the enumeration task to finish, so the task is already
            // complete here.
            Assert.True(enumerator.Task.IsCompleted);
            var enumerations = printers.Enumerations;
            // If the count stays the same over 200 ms, no pass ran after StopNow returned.
            Thread.Sleep(200);
            Assert.Equal(enumerations, printers.Enumerations);
        }

        [Fact]
        public void EnumeratorGoesOnAfterAFailedPass()
        {
            var printers = new OneUsbPrinter { FirstPassFails = true };
            var enumerator = new UsbEnumerator(printers) { PrinterEnumDelay = 50 };
            var seen = new ManualResetEventSlim();
            enumerator.PrinterChange += (sender, args) => seen.Set();

            enumerator.StartNow(new CancellationTokenSource());

            Assert.True(seen.Wait(5000));
            // A second pass proves that the exception from the first pass did not end the loop.
            Assert.True(printers.Enumerations >= 2);
            enumerator.StopNow();
        }

        [Fact]
        public async Task UsbPrinterDownloadsTheInstaller_AndKeepsItWhenItIsNotVerified()
        {
            TestEnvironment.ClearInstallers();
            // The cast wraps, so the 3000 bytes repeat 0 to 255 and any truncation or reordering
            // fails the byte comparison.
            var installer = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            var prefix = $"http://127.0.0.1:{FreePort()}/";
            // A bare address is tried over https (nothing answers there), and the next server is still reached.
            TestEnvironment.Configure("127.0.0.1," + prefix, "");
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(prefix);
                server.Start();
                // Answers exactly one request and returns its path, so the test can check which
                // URL the downloader asked for.
                var served = Task.Run(async () =>
                {
                    var context = await server.GetContextAsync();
                    var path = context.Request.Url.AbsolutePath;
                    context.Response.OutputStream.Write(installer, 0, installer.Length);
                    context.Response.Close();
                    return path;
                });
                var controller = new MinClientController(new SdaSoftwareLoader(new MsiVerifier()),
                    new TlsCertificateVerifier { Certificates = MinClientController.LoadCertificates() });

                // The printer list's event, as WmiPrinterList raises it for a USB printer.
                var printerChange = (MulticastDelegate)typeof(WmiPrinterList)
                    .GetField("PrinterChange", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(controller.UsbEnumerator.WmiPrinterList);
                // Raising the event through its private backing delegate acts as if a USB printer
                // had been found, without a real WMI query.
                printerChange.DynamicInvoke(controller.UsbEnumerator.WmiPrinterList, new UsbPrinterEventArgs { PortName = "USB001", QueueName = "Office LaserJet" });

                // Waiting for the final log line ensures that the download and the verification
                // have both finished before the log is inspected.
                var log = TestEnvironment.WaitForLog("Upgrade client not successfully verified");
                Assert.Equal("/software", await served);
                // The failed https attempt on the bare address is logged as an exception.
                Assert.Contains("Exception caught while downloading upgrade client", log);
                Assert.Contains($"Trying to download software from {prefix}", log);
                var saved = Path.Combine(DirectoryFinder.GetDynamicInstallersDirectory(), "HPSmartDeviceAgentUpgrade.msi");
                // The saved file must match the served bytes exactly, even though verification
                // failed.
                Assert.Equal(installer, File.ReadAllBytes(saved));
            }
        }

        [Fact]
        public void InstallerFileIsFoundByPartOfItsName()
        {
            TestEnvironment.ClearInstallers();
            var loader = new SdaSoftwareLoader(new MsiVerifier());
            // With the directory empty, the lookup returns an empty string instead of throwing.
            Assert.Equal(string.Empty, loader.FindInstallFile("installers"));

            var installers = DirectoryFinder.GetDynamicInstallersDirectory();
            File.WriteAllText(Path.Combine(installers, "Other.msi"), "x");
            File.WriteAllText(Path.Combine(installers, "HPSmartDeviceAgentUpgrade.msi"), "x");

            Assert.Equal(Path.Combine(installers, "HPSmartDeviceAgentUpgrade.msi"), loader.FindInstallFile("installers", "Upgrade"));
            Assert.Equal(string.Empty, loader.FindInstallFile("installers", "Missing"));
            // With no name part given, any file in the directory matches.
            Assert.NotEmpty(loader.FindInstallFile("installers"));
        }

        [Fact]
        public void MissingInstallerIsNeitherVerifiedNorInstalled()
        {
            var loader = new SdaSoftwareLoader(new MsiVerifier());
            var missing = Path.Combine(TestEnvironment.AppData, "missing.msi");

            // A missing file and an empty path are both reported as unverified.
            Assert.False(loader.VerifyFileSignature(missing));
            Assert.False(loader.VerifyFileSignature(""));
            Assert.False(loader.InstallFile(missing));
        }
    }
}
