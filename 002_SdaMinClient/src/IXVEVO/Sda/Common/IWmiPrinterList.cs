using System.Threading;

namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Interface to define required operations for WMI. 
    /// </summary>
    public interface IWmiPrinterList
    {
        /// <summary>
        /// Event handler for detecting printer intialized/disconnected event.
        /// </summary>
        event System.EventHandler<UsbPrinterEventArgs> PrinterChange;

        /// <summary>
        /// Used to represent cancellation operation
        /// </summary>
        CancellationTokenSource  CancellationTokenSource { get; set; }

        /// <summary>
        /// Used to enumerate USB printers connected to the PC.
        /// </summary>
        void EnumeratePrinters();
    }
}
