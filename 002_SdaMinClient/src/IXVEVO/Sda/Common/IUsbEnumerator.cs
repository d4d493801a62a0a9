using System;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Interface defining operations for USB printer enumeration.
    /// </summary>
    public interface IUsbEnumerator
    {
        /// <summary>
        /// Event handler for handling printer connected/disconnected events.
        /// </summary>
        event EventHandler<UsbPrinterEventArgs> PrinterChange;

        /// <summary>
        /// Property of type System.Threading.Tasks.Task.
        /// Gets or sets the asynchronous task to be executed when usb polling task is started. 
        /// Logical name is "Task"
        /// <see href="https://docs.microsoft.com/en-us/dotnet/standard/parallel-programming/task-based-asynchronous-programming"/>
        /// <see href="https://docs.microsoft.com/en-us/dotnet/api/system.threading.tasks.task"/>
        /// </summary>
        System.Threading.Tasks.Task Task { get; set; }

        /// <summary>
        /// Start a new Task that will enumerate existing printers, and watch for connect/disconnect events.
        /// </summary>
        void StartNow(System.Threading.CancellationTokenSource cancellationTokenSource);

        /// <summary>
        /// Stops watching for connect/disconnect events.
        /// </summary>
        void StopNow();
    }
}
