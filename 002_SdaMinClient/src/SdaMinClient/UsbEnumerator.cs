using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Sda.Common;

namespace SdaMinClient
{
    /// <summary>
    /// Looks for SDA printers using USB.
    /// </summary>
    /// <seealso cref="IXVEVO.Sda.Common.IUsbEnumerator" />
    public class UsbEnumerator : IUsbEnumerator
    {
        private static readonly Tracer Logger = new Tracer("UsbEnumerator");

        /// <summary>
        /// The default amount of time in milliseconds to wait before enumerating for printers again. 1hr.
        /// </summary>
        private const int DefaultPrinterEnumDelay = 3600000;

        /// <summary>
        /// Gets or sets the cancellation token source.
        /// </summary>
        /// <value>
        /// The cancellation token source.
        /// </value>
        public CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// Gets or sets the task.
        /// </summary>
        /// <value>
        /// The task.
        /// </value>
        public Task Task { get; set; }

        /// <summary>
        /// Occurs when printer change.
        /// </summary>
        public event EventHandler<UsbPrinterEventArgs> PrinterChange = delegate { };

        /// <summary>
        /// Gets or sets the printer enum delay.
        /// </summary>
        /// <value>
        /// The printer enum delay.
        /// </value>
        public int PrinterEnumDelay { get; set; } = DefaultPrinterEnumDelay;

        /// <summary>
        /// Gets or sets the WMI printer list.
        /// </summary>
        /// <value>
        /// The WMI printer list.
        /// </value>
        public IWmiPrinterList WmiPrinterList { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UsbEnumerator"/> class.
        /// </summary>
        /// <param name="printerList">The printer list.</param>
        public UsbEnumerator(IWmiPrinterList printerList)
        {
            WmiPrinterList = printerList;
            // Events from the printer list are re-raised with this instance as sender.
            WmiPrinterList.PrinterChange += WmiPrinterList_PrinterChange;
        }

        /// <summary>
        /// Handles the PrinterChange event of the WmiPrinterList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="UsbPrinterEventArgs"/> instance containing the event data.</param>
        private void WmiPrinterList_PrinterChange(object sender, UsbPrinterEventArgs e)
        {
            // Never null, since the event starts with an empty handler.
            PrinterChange(this, e);
        }

        /// <summary>
        /// Starts the USB enumerator.
        /// </summary>
        /// <param name="cancellationTokenSource">The cancellation token source.</param>
        public void StartNow(CancellationTokenSource cancellationTokenSource)
        {
            CancellationTokenSource = cancellationTokenSource;
            // Sharing the source lets a stop also end a pass partway through the printer list.
            WmiPrinterList.CancellationTokenSource = cancellationTokenSource;
            Logger.Debug("UsbEnumerator.StartNow: Attempting to Printer List");
            var token = CancellationTokenSource.Token;
            // The first pass runs at once, then one runs every PrinterEnumDelay ms (3,600,000 ms,
            // which is 1 hour, by default). If the token is already canceled, Task.Run never
            // starts the body and the task ends Canceled.
            Task = Task.Run(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        WmiPrinterList.EnumeratePrinters();
                    }
                    catch (Exception e)
                    {
                        // A failed pass is logged; the next one runs after the delay.
                        Logger.Error("UsbEnumerator.StartNow: Exception caught while enumerating printers", e);
                    }

                    // The delay is read on each pass, so a new PrinterEnumDelay applies from the
                    // next wait.
                    var delayTask = Task.Delay(PrinterEnumDelay, token);
                    try
                    {
                        // Cancellation during the wait throws and is swallowed; the loop condition
                        // then ends the task normally.
                        delayTask.Wait(token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (AggregateException)
                    {
                    }
                }
            }, token);
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void StopNow()
        {
            // StartNow must have run first; both properties are null before that.
            CancellationTokenSource.Cancel();
            try
            {
                // Only the canceled-before-start case is swallowed; any other AggregateException
                // reaches the caller.
                Task.Wait();
            }
            catch (AggregateException) when (Task.IsCanceled)
            {
                // Stopped before the task began to run.
            }
        }
    }
}
