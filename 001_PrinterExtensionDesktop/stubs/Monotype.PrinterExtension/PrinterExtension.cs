// Stand-in for the printer-extension library (outside code that binds the Windows printer-extension
// host and can't be had here): the types the windows use, with only the members they call.
using System;
using System.IO;

namespace Monotype.PrinterExtension
{
    /// <summary>
    /// What the print system hands the preferences window: its queue, the driver's and the user's
    /// property bags, and the print ticket.
    /// </summary>
    public class PrinterExtensionEventArgs : EventArgs
    {
        public IPrinterQueue Queue { get; set; }

        public IPrinterPropertyBag DriverProperties { get; set; }

        public IPrinterPropertyBag UserProperties { get; set; }

        public IPrintSchemaTicket Ticket { get; set; }
    }

    public interface IPrinterQueue
    {
        string Name { get; }

        IPrinterPropertyBag GetProperties();
    }

    /// <summary>
    /// Named values of a driver, a queue or a user. Reading a name the bag does not hold throws.
    /// </summary>
    public interface IPrinterPropertyBag
    {
        bool GetBool(string name);

        int GetInt(string name);

        string GetString(string name);

        void SetString(string name, string value);
    }

    public interface IPrintSchemaCapabilities
    {
        Stream GetReadStream();
    }

    public interface IPrintSchemaTicket
    {
        /// <summary>The ticket's XML as it stands now.</summary>
        Stream GetReadStream();

        /// <summary>Replaces the ticket's XML with the document read from the stream.</summary>
        void CommitStream(Stream ticket);

        IPrintSchemaCapabilities GetCapabilities();

        /// <summary>The ticket's psk:JobCopiesAllDocuments parameter.</summary>
        int JobCopiesAllDocuments { get; set; }
    }
}

namespace Monotype.PrinterExtension.Types
{
    public enum PrintSchemaConstrainedSetting
    {
        None,
        PrintTicket,
        Admin,
        Device,
    }

    public interface IPrintSchemaOption
    {
        string DisplayName { get; }

        string Name { get; }

        string XmlNamespace { get; }

        bool Selected { get; }

        PrintSchemaConstrainedSetting Constrained { get; }
    }
}
