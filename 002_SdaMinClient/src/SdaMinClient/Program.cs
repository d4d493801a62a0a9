/*
 * Entry point. With a first argument of "debug" it builds the controller directly and blocks on
 * the USB enumerator's task in the console; otherwise it hands the service class to
 * ServiceBase.Run.
 */
using System.ServiceProcess;
using IXVEVO.Sda.Common;

namespace SdaMinClient
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            if (args != null && args.Length > 0 && args[0] == "debug")
            {
                TlsCertificateVerifier tlsCertificateVerifier = new TlsCertificateVerifier { Certificates = MinClientController.LoadCertificates() };
                var minimalClient = new MinClientController(new SdaSoftwareLoader(new MsiVerifier()), tlsCertificateVerifier );
                minimalClient.OnStart();

                // Blocks until the enumerator's task ends. ServiceBase is never set on this path,
                // so the controller's Stop calls do nothing.
                minimalClient.UsbEnumerator.Task.Wait();
                return; // Never return, AKA forever
            }

            ServiceBase[] ServicesToRun;
            // Start the service.
            ServicesToRun = new ServiceBase[]
            {
                new SdaMinClient()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
