// Stand-in for the print system that hosts the preferences window: it hands the window the print
// ticket, the capabilities and the property bags of one sample printer, read from the files of a
// folder (SamplePrinter/ beside this assembly), and keeps the ticket the window writes back.
//   ticket.xml, capabilities.xml       the print ticket and the printer's capabilities
//   driver.properties, queue.properties, user.properties   property bags, one "name=value" a line
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Monotype.PrinterExtension.Helpers;

namespace Monotype.PrinterExtension
{
    /// <summary>
    /// Builds the preferences window's event arguments from one folder. Each call reads the files
    /// again and returns new objects.
    /// </summary>
    public static class SamplePrinterHost
    {
        public static PrinterExtensionEventArgs Open(string folder)
        {
            // The queue bag is read first because the queue's name comes from its QueueName entry.
            // Without that entry GetString throws KeyNotFoundException, and Open fails. A missing
            // .properties file gives an empty bag, while a missing ticket.xml or capabilities.xml
            // makes XDocument.Load throw.
            var queueProperties = new SamplePropertyBag(Path.Combine(folder, "queue.properties"));
            return new PrinterExtensionEventArgs
            {
                Queue = new SampleQueue(queueProperties.GetString("QueueName"), queueProperties),
                DriverProperties = new SamplePropertyBag(Path.Combine(folder, "driver.properties")),
                UserProperties = new SamplePropertyBag(Path.Combine(folder, "user.properties")),
                Ticket = new SamplePrintTicket(XDocument.Load(Path.Combine(folder, "ticket.xml")),
                    XDocument.Load(Path.Combine(folder, "capabilities.xml"))),
            };
        }

        /// <summary>
        /// Its GetProperties returns the same bag object on each call, so values set through it are
        /// written to queue.properties.
        /// </summary>
        private class SampleQueue : IPrinterQueue
        {
            private readonly IPrinterPropertyBag _properties;

            public SampleQueue(string name, IPrinterPropertyBag properties)
            {
                Name = name;
                _properties = properties;
            }

            public string Name { get; }

            public IPrinterPropertyBag GetProperties() => _properties;
        }
    }

    /// <summary>
    /// A property bag kept in a file; a string stored in it is written back to the file.
    /// </summary>
    public class SamplePropertyBag : IPrinterPropertyBag
    {
        private readonly string _file;
        /// <summary>
        /// Names map to raw text. GetBool and GetInt parse on each read, so a value that does not
        /// parse throws FormatException at that read, not when the file is loaded.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public SamplePropertyBag(string file)
        {
            _file = file;
            // A missing file leaves the bag empty, and a Get of any name throws. SetString creates
            // the file.
            if (!File.Exists(file))
            {
                return;
            }
            // Blank lines and lines starting with '#' are skipped. Every other line is split at
            // its first '=', so "Path=a=b" gives the name Path and the value a=b. A repeated name
            // keeps its last value.
            foreach (var line in File.ReadAllLines(file).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var equals = line.IndexOf('=');
                _values[line.Substring(0, equals)] = line.Substring(equals + 1);
            }
        }

        public bool GetBool(string name) => bool.Parse(GetString(name));

        public int GetInt(string name) => int.Parse(GetString(name));

        public string GetString(string name)
        {
            if (!_values.TryGetValue(name, out var value))
            {
                throw new KeyNotFoundException($"The property bag holds no '{name}'.");
            }
            return value;
        }

        public void SetString(string name, string value)
        {
            _values[name] = value;
            // Each set rewrites the whole file from the dictionary, one name=value a line.
            File.WriteAllLines(_file, _values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public class SamplePrintTicket : IPrintSchemaTicket
    {
        /// <summary>
        /// Not readonly: CommitStream swaps in the document the window wrote, and every later read
        /// and copies access works on that one.
        /// </summary>
        private XDocument _ticket;
        private readonly XDocument _capabilities;

        public SamplePrintTicket(XDocument ticket, XDocument capabilities)
        {
            _ticket = ticket;
            _capabilities = capabilities;
        }

        /// <summary>
        /// Each call serializes the current document into a new stream. A reader gets a snapshot,
        /// and reading or closing it leaves the ticket as it is.
        /// </summary>
        public Stream GetReadStream() => ToStream(_ticket);

        public void CommitStream(Stream ticket)
        {
            _ticket = XDocument.Load(ticket);
        }

        public IPrintSchemaCapabilities GetCapabilities() => new SampleCapabilities(_capabilities);

        public int JobCopiesAllDocuments
        {
            // Reads the psf:Value child of the copies parameter. When either the parameter or its
            // Value is absent, the int? conversion yields null and the count defaults to 1.
            get => (int?)CopiesParameter(false)?.Element(PrintSchemaHelper.Psf + "Value") ?? 1;
            // Creates the parameter if needed, then adds or replaces its psf:Value. Setting 3 on a
            // ticket without the parameter appends a ParameterInit holding a Value of 3 to the
            // root.
            set => CopiesParameter(true).SetElementValue(PrintSchemaHelper.Psf + "Value", value);
        }

        private XElement CopiesParameter(bool create)
        {
            var root = _ticket.Root;
            // Only the root's direct ParameterInit children are searched, and the first whose name
            // attribute matches wins.
            var parameter = root.Elements(PrintSchemaHelper.Psf + "ParameterInit")
                .FirstOrDefault(p => PrintSchemaHelper.QualifiedName(p, "name") == PrintSchemaHelper.Psk + "JobCopiesAllDocuments");
            if (parameter == null && create)
            {
                parameter = new XElement(PrintSchemaHelper.Psf + "ParameterInit",
                    new XAttribute("name", PrintSchemaHelper.PrefixedName(root, PrintSchemaHelper.Psk + "JobCopiesAllDocuments")));
                root.Add(parameter);
            }
            return parameter;
        }

        private static Stream ToStream(XDocument document)
        {
            var stream = new MemoryStream();
            document.Save(stream);
            // Rewinds after Save so the reader starts at the document's first byte instead of at
            // its end.
            stream.Position = 0;
            return stream;
        }

        private class SampleCapabilities : IPrintSchemaCapabilities
        {
            private readonly XDocument _capabilities;

            public SampleCapabilities(XDocument capabilities)
            {
                _capabilities = capabilities;
            }

            public Stream GetReadStream() => ToStream(_capabilities);
        }
    }
}
