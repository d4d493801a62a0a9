/*
 * Watches for USB printer changes and, on each change, finds update servers, downloads an
 * installer package from each, verifies its signature and installs it. The constructor wires the
 * USB enumerator's PrinterChange event to the handler. OnStart begins enumeration with the shared
 * cancellation source, and OnStop cancels that same source, which also reaches any discovery in
 * progress. For each discovered address the handler downloads /software, writes it to one fixed
 * file in the dynamic installers directory, and passes it to the software loader to check the
 * signature and install. A successful install, or finding no servers at all, stops the hosting
 * service when one is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using IXVEVO.Sda.Common;

namespace SdaMinClient
{
    public class MinClientController
    {
        private readonly Tracer _tracer = new Tracer("MinClientController");

        public UsbEnumerator UsbEnumerator { get; set; }

        /// <summary>
        /// Shared by UsbEnumerator.StartNow and every server discovery, so cancelling it in OnStop
        /// reaches both.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; set; }

        public Dictionary<string, string> Settings { get; set; }

        public ISdaSoftwareLoader SdaSoftwareLoader { get; set; }

        /// <summary>
        /// This is the host service to stop after an install or when no servers are found. It stays
        /// null when started with the "debug" argument, and then those stops are skipped.
        /// </summary>
        public ServiceBase ServiceBase { get; set; }

        public ITlsCertificateVerifier Verifier { get; }

        /// <summary>
        /// Every download is written to this one file name, so each server's package overwrites the
        /// one saved before it.
        /// </summary>
        private const string UpgradeInstallerName = "HPSmartDeviceAgentUpgrade.msi";

        public MinClientController(ISdaSoftwareLoader loader, ITlsCertificateVerifier verifier)
        {
            Verifier = verifier;
            CancellationTokenSource = new CancellationTokenSource();

            SdaSoftwareLoader = loader;
            IWmiPrinterList iWmiPrinterList = new WmiPrinterList();
            UsbEnumerator = new UsbEnumerator(iWmiPrinterList);
            UsbEnumerator.PrinterChange += OnUsbEnumeratorOnPrinterChange;
        }

        /// <summary>
        /// Builds a new collection of the two embedded CA certificates on each call; callers hand
        /// it to TlsCertificateVerifier.
        /// </summary>
        public static Collection<X509Certificate> LoadCertificates()
        {
            return new Collection<X509Certificate>
            {
                new X509Certificate(Properties.Resources.HPDeviceActivationCA1),
                new X509Certificate(Properties.Resources.HPJAManagementRootCA),
            };
        }

        private async void OnUsbEnumeratorOnPrinterChange(object sender, UsbPrinterEventArgs args)
        {
            // The outer catch keeps exceptions from leaving this async void handler, where no
            // caller could observe them.
            try
            {
                _tracer.Info("MinClientController.OnUsbEnumeratorOnPrinterChange: UsbEnumerator printer change detected");


                try
                {
                    // A fresh discovery object, with freshly loaded settings, is created for every
                    // printer change; no found address is kept on this controller between events.
                    IUdpMulticast iUdpMulticast = new UdpMulticast();
                    ISdaAppConfigurationSettings appConfigurationSettings = new SdaAppConfigurationSettings();
                    var serverDiscovery = new ServerDiscovery(iUdpMulticast, appConfigurationSettings);

                    // False means no discovery step reported success, and the else branch stops
                    // the service.
                    if (await serverDiscovery.DiscoverServers(System.Configuration.ConfigurationManager.AppSettings,
                        CancellationTokenSource.Token))
                    {
                        _tracer.Debug($"MinClientController.OnUsbEnumeratorOnPrinterChange: {serverDiscovery.ServerAddresses.Items.Count} servers found");

                        foreach (var serverAddress in serverDiscovery.ServerAddresses.Items)
                        {
                            if (!string.IsNullOrEmpty(serverAddress))
                            {
                                using (var httpClient = new HttpClient())
                                {
                                    _tracer.Debug($"MinClientController.OnUsbEnumeratorOnPrinterChange: Trying to download software from {serverAddress}");
                                    // Retrieve the remote SDA upgrade client.
                                    httpClient.BaseAddress = serverAddress.Contains("://") ? new Uri(serverAddress) : new UriBuilder(Uri.UriSchemeHttps, serverAddress).Uri;
                                    httpClient.DefaultRequestHeaders.CacheControl = System.Net.Http.Headers.CacheControlHeaderValue.Parse("no-cache");
                                    byte[] response;
                                    try
                                    {
                                        response = await httpClient.GetByteArrayAsync("/software");
                                        _tracer.Debug($"MinClientController.OnUsbEnumeratorOnPrinterChange: Upgrade client successfully downloaded");
                                    }
                                    catch (Exception exc)
                                    {
                                        _tracer.Error($"MinClientController.OnUsbEnumeratorOnPrinterChange: Exception caught while downloading upgrade client", exc);
                                        // A failed download or save moves on to the next server
                                        // instead of ending the handler.
                                        continue;
                                    }

                                    var targetFile = Path.Combine(DirectoryFinder.GetDynamicInstallersDirectory(), UpgradeInstallerName);
                                    _tracer.Debug($"MinClientController.OnUsbEnumeratorOnPrinterChange: Full client size: ({response.Length}) Saving to: {targetFile}");

                                    // Save the remote SDA upgrade client.
                                    try
                                    {
                                        File.WriteAllBytes(targetFile, response);
                                    }
                                    catch (Exception exc)
                                    {
                                        _tracer.Error($"MinClientController.OnUsbEnumeratorOnPrinterChange: Exception caught while saving full client", exc);
                                        continue;
                                    }

                                    // Installation happens only after the saved file passes the
                                    // loader's signature check. A failed check or install leaves
                                    // the file on disk, and the loop goes on to the next server.
                                    if (SdaSoftwareLoader.VerifyFileSignature(targetFile))
                                    {
                                        _tracer.Debug($"MinClientController.OnUsbEnumeratorOnPrinterChange: Upgrade client successfully verified");
                                        if (SdaSoftwareLoader.InstallFile(targetFile))
                                        {
                                            _tracer.Info($"MinClientController.OnUsbEnumeratorOnPrinterChange: Upgrade client successfully installed");
                                            File.Delete(targetFile);
                                            _tracer.Debug($"MinClientController.OnUsbEnumeratorOnPrinterChange: Upgrade client {targetFile} successfully deleted");
                                            // After a successful install the package file is
                                            // removed and the host service is asked to stop.
                                            ServiceBase?.Stop();
                                        }
                                        else
                                        {
                                            _tracer.Info($"MinClientController.OnUsbEnumeratorOnPrinterChange: Upgrade client failed to install");
                                        }
                                    }
                                    else
                                    {
                                        _tracer.Info($"MinClientController.OnUsbEnumeratorOnPrinterChange: Upgrade client not successfully verified");
                                    }
                                    response = null;
                                }
                            }
                            else
                            {
                                _tracer.Info($"MinClientController.OnUsbEnumeratorOnPrinterChange: Found server invalid");
                            }
                        }
                    }
                    else
                    {
                        // With no server from any source, the service stops itself.
                        _tracer.Info($"MinClientController.OnUsbEnumeratorOnPrinterChange: No servers found, stopping service.");
                        ServiceBase?.Stop();
                    }
                }
                catch (Exception exc)
                {
                    _tracer.Error($"MinClientController.OnUsbEnumeratorOnPrinterChange: Exception caught while UsbEnumerator", exc);
                }

            }
            catch (Exception exc)
            {
                _tracer.Error($"MinClientController.OnUsbEnumeratorOnPrinterChange: Exception caught while UsbEnumerator", exc);
            }
        }

        /// <summary>
        /// Only an IOException from starting enumeration is logged here. Any other exception
        /// reaches the caller, which is the service's OnStart or Program.Main.
        /// </summary>
        public void OnStart()
        {
            _tracer.Info($"MinClientController.OnStart: Starting UsbEnumerator");
            try
            {
                UsbEnumerator.StartNow(CancellationTokenSource);
            }
            catch (IOException exc)
            {
                _tracer.Error($"MinClientController.OnStart: Exception caught while starting UsbEnumerator", exc);
            }
        }

        public void OnStop()
        {
            _tracer.Info($"MinClientController.OnStop: Stopping UsbEnumerator");
            // The source is not replaced after cancelling, so a later OnStart would pass a token
            // that is already cancelled.
            CancellationTokenSource.Cancel();
        }
    }
}
