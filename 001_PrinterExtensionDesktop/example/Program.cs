using System;
using System.IO;
using System.Windows;
using Monotype.PrinterExtension;
using PrinterExtensionDesktop;

namespace PrintPreferencesExample
{
    /// <summary>
    /// Does the print system's part for the printing-preferences window: hands it the sample
    /// printer's ticket, capabilities and property bags, shows it, and on OK writes out the ticket.
    ///   PrintPreferencesExample.exe [printer folder] [ticket file to write]
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SamplePrinter");
            string output = args.Length > 1 ? args[1] : "ticket.out.xml";

            PrinterExtensionEventArgs eventArgs = SamplePrinterHost.Open(folder);
            var application = new Application();
            var window = new DesktopPrintPreference();
            window.Initialize(eventArgs);
            if (window.ShowDialog() != true)
            {
                return 1;
            }

            using (Stream ticket = eventArgs.Ticket.GetReadStream())
            using (FileStream file = File.Create(output))
            {
                ticket.CopyTo(file);
            }
            Console.WriteLine("The print ticket is written to " + Path.GetFullPath(output));
            return 0;
        }
    }
}
