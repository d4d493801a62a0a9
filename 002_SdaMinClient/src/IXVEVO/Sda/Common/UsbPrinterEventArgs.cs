using System;

namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Event arguments that contain the PortName and the QueueName - will be sent when a USB printer appears.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class UsbPrinterEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the name of the queue.
        /// </summary>
        /// <value>
        /// The name of the queue.
        /// </value>
        public string QueueName { get; set; }

        /// <summary>
        /// Gets or sets the name of the port.
        /// </summary>
        /// <value>
        /// The name of the port.
        /// </value>
        public string PortName { get; set; }
    }
}
