/*
 * Lists the machine's printers with a WMI query on win32_printer and raises PrinterChange, with
 * port and queue name, for each printer whose port name begins with USB0 or DOT4. A caller can
 * stop a pass by cancelling the CancellationTokenSource it assigns, which is checked before each
 * printer. Each call reports every matching printer again, not only newly added ones.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Threading;
using IXVEVO.Sda.Common;

namespace SdaMinClient
{
    /// <summary>
    /// Uses WMI to enumerate the usb printers.
    /// </summary>
    /// <seealso cref="IXVEVO.Sda.Common.IWmiPrinterList" />
    public class WmiPrinterList : IWmiPrinterList
    {
        private static readonly Tracer Logger = new Tracer("WmiPrinterList");

        /// <summary>
        /// Gets or sets the cancellation token source.
        /// </summary>
        /// <value>
        /// The cancellation token source.
        /// </value>
        public CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// Occurs when printer change.
        /// </summary>
        public event EventHandler<UsbPrinterEventArgs> PrinterChange = delegate { };

        /// <summary>
        /// Enumerates the printers looking for usb printers.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void EnumeratePrinters()
        {
            var scope = new ManagementScope("root\\default");
            scope.Connect();
            using (var searcher = new ManagementObjectSearcher("Select * from win32_printer"))
            using (var printers = searcher.Get())
            {
                foreach (var printerInfo in printers)
                {
                    // With no source assigned, the pass cannot be cancelled and covers every
                    // printer; a cancel stops before the next printer, and events already raised
                    // stay raised.
                    if (CancellationTokenSource != null)
                    {
                        if (CancellationTokenSource.Token.IsCancellationRequested)
                        {
                            return;
                        }
                    }
                    Logger.Debug($"WmiPrinterList.EnumeratePrinters: Examining {printerInfo}");
                    // A missing property leaves the empty string, which fails the prefix test; a
                    // present but null or non-string value becomes null through "as string" and is
                    // skipped below.
                    var portName = string.Empty;
                    var name = string.Empty;
                    foreach (var property in printerInfo.Properties)
                    {
                        if (property.Name.Equals("PortName"))
                        {
                            portName = property.Value as string;
                        }
                        else if (property.Name.Equals("Name"))
                        {
                            name = property.Value as string;
                        }
                    }

                    if (portName != null)
                    {
                        // The comparison ignores case, so a port of "usb001" matches while "LPT1:"
                        // or "USB1" does not.
                        if (portName.StartsWith("USB0", StringComparison.OrdinalIgnoreCase) ||
                            portName.StartsWith("DOT4", StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Debug($"WmiPrinterList.EnumeratePrinters: Sending PrinterChange for {name} : {portName}");
                            // Handlers run synchronously on the enumerating thread; the empty
                            // delegate the event starts with makes a null check unnecessary.
                            PrinterChange(this, new UsbPrinterEventArgs{PortName = portName, QueueName = name});
                        }
                    }
                }
            }
        }
    }
}
