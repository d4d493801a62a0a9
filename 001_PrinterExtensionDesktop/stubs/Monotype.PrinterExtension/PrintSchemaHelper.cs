// Stand-in for the printer-extension library's print schema helpers: each feature of the print
// ticket is read from the ticket XML (the selected option) and the capabilities XML (its options,
// in order, with their display names and constraints); a new selection is written into the ticket.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Monotype.PrinterExtension.Types;

namespace Monotype.PrinterExtension.Helpers
{
    /// <summary>
    /// Loads the ticket's capabilities once and wraps each requested top-level feature in a
    /// PrintSchemaFeatureHelper. That helper keeps the ticket, its options and the capability
    /// Option element behind each option. Reading SelectedOption parses the ticket again on every
    /// call. Setting it rebuilds the ticket's Option from the capability element and commits the
    /// whole ticket. QualifiedName and PrefixedName convert between "prefix:name" attribute text
    /// and XName, and options are matched by object reference, so an option only works with the
    /// helper that created it.
    /// </summary>
    public class PrintSchemaHelper
    {
        internal static readonly XNamespace Psf = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
        internal static readonly XNamespace Psk = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";

        public List<PrintSchemaFeatureHelper> Features { get; } = new List<PrintSchemaFeatureHelper>();

        /// <summary>
        /// Builds a helper for each named feature (unprefixed) that the capabilities describe.
        /// </summary>
        public PrintSchemaHelper(IPrintSchemaTicket ticket, string[] featureNames)
        {
            XElement capabilities;
            using (var stream = ticket.GetCapabilities().GetReadStream())
            {
                capabilities = XElement.Load(stream);
            }
            // Null or empty names are skipped and duplicates are handled once, so
            // {"PageMediaSize", "", "PageMediaSize"} yields at most one helper. A name with no
            // matching feature is dropped without error.
            foreach (var featureName in featureNames.Where(name => !string.IsNullOrEmpty(name)).Distinct())
            {
                // Only direct Feature children of the root are searched, and only the local name
                // is compared, so the first feature with that name wins whatever its namespace.
                var feature = capabilities.Elements(Psf + "Feature")
                    .FirstOrDefault(element => QualifiedName(element, "name").LocalName == featureName);
                if (feature != null)
                {
                    Features.Add(new PrintSchemaFeatureHelper(ticket, feature));
                }
            }
        }

        /// <summary>
        /// The name a "prefix:name" attribute stands for, resolved against the element's namespaces.
        /// </summary>
        internal static XName QualifiedName(XElement element, string attribute)
        {
            var value = (string)element.Attribute(attribute) ?? string.Empty;
            var colon = value.IndexOf(':');
            if (colon < 0)
            {
                return XName.Get(value);
            }
            // A prefix with no declaration in scope falls back to no namespace. For example,
            // "psk:A4" under xmlns:psk bound to the keywords namespace gives {keywords}A4.
            var ns = element.GetNamespaceOfPrefix(value.Substring(0, colon)) ?? XNamespace.None;
            return ns + value.Substring(colon + 1);
        }

        /// <summary>
        /// "prefix:name" as the document writes it, declaring the namespace on its root when it is new there.
        /// </summary>
        internal static string PrefixedName(XElement root, XName name)
        {
            var prefix = root.GetPrefixOfNamespace(name.Namespace);
            if (prefix == null)
            {
                // The new prefix counts the root's existing declarations, so a root with three
                // xmlns attributes gets "ns3". Declaring it on the root lets later calls find it
                // through GetPrefixOfNamespace.
                prefix = "ns" + root.Attributes().Count(a => a.IsNamespaceDeclaration);
                root.SetAttributeValue(XNamespace.Xmlns + prefix, name.NamespaceName);
            }
            return prefix + ":" + name.LocalName;
        }

        internal static string DisplayNameOf(XElement element)
        {
            var property = element.Elements(Psf + "Property")
                .FirstOrDefault(p => QualifiedName(p, "name") == Psk + "DisplayName");
            // Without a psk:DisplayName property, the element's unprefixed name is used instead.
            return property?.Value.Trim() ?? QualifiedName(element, "name").LocalName;
        }
    }

    public class PrintSchemaFeatureHelper
    {
        private readonly IPrintSchemaTicket _ticket;
        private readonly XName _name;
        /// <summary>
        /// Keyed by option object, so the setter can find the capability element to copy and
        /// ignores options that belong to another feature.
        /// </summary>
        private readonly Dictionary<IPrintSchemaOption, XElement> _capabilityOptions = new Dictionary<IPrintSchemaOption, XElement>();

        internal PrintSchemaFeatureHelper(IPrintSchemaTicket ticket, XElement capabilityFeature)
        {
            _ticket = ticket;
            _name = PrintSchemaHelper.QualifiedName(capabilityFeature, "name");
            DisplayName = PrintSchemaHelper.DisplayNameOf(capabilityFeature);
            Options = new List<IPrintSchemaOption>();
            foreach (var element in capabilityFeature.Elements(PrintSchemaHelper.Psf + "Option"))
            {
                var option = new PrintSchemaOption(this, element);
                Options.Add(option);
                _capabilityOptions[option] = element;
            }
        }

        /// <summary>The feature's name without its prefix, such as "PageMediaSize".</summary>
        public string FeatureName => _name.LocalName;

        public string DisplayName { get; }

        /// <summary>The feature's options, in the capabilities' order.</summary>
        public List<IPrintSchemaOption> Options { get; }

        /// <summary>
        /// The option the ticket selects, or null; setting one writes it into the ticket.
        /// </summary>
        public IPrintSchemaOption SelectedOption
        {
            get
            {
                // The ticket is read afresh on each get, so the result reflects any commit since
                // the last read. Only the first Option of the first matching Feature counts.
                var option = TicketFeature(Load())?.Element(PrintSchemaHelper.Psf + "Option");
                if (option == null)
                {
                    return null;
                }
                var name = PrintSchemaHelper.QualifiedName(option, "name");
                // Both local name and namespace must match. A ticket option missing from the
                // capabilities gives null.
                return Options.FirstOrDefault(o => o.Name == name.LocalName && o.XmlNamespace == name.NamespaceName);
            }
            set
            {
                // A null option, or one not created by this helper, leaves the ticket unchanged.
                if (value == null || !_capabilityOptions.TryGetValue(value, out var capabilityOption))
                {
                    return;
                }
                var ticket = Load();
                var feature = TicketFeature(ticket);
                if (feature == null)
                {
                    // A feature absent from the ticket is appended at the end of the root. Its
                    // name may declare a new namespace on the root.
                    feature = new XElement(PrintSchemaHelper.Psf + "Feature",
                        new XAttribute("name", PrintSchemaHelper.PrefixedName(ticket, _name)));
                    ticket.Add(feature);
                }
                // The ScoredProperty children are copied from the capability option, so the ticket
                // carries the option's values as well as its name.
                var option = new XElement(PrintSchemaHelper.Psf + "Option",
                    new XAttribute("name", PrintSchemaHelper.PrefixedName(ticket, XNamespace.Get(value.XmlNamespace) + value.Name)),
                    capabilityOption.Elements(PrintSchemaHelper.Psf + "ScoredProperty"));
                var old = feature.Element(PrintSchemaHelper.Psf + "Option");
                if (old != null)
                {
                    old.ReplaceWith(option);
                }
                else
                {
                    // With no previous option, the new one goes before any other children of the
                    // feature.
                    feature.AddFirst(option);
                }
                using (var stream = new MemoryStream())
                {
                    ticket.Save(stream);
                    // Rewinding is needed so that CommitStream reads the saved ticket from its
                    // start.
                    stream.Position = 0;
                    _ticket.CommitStream(stream);
                }
            }
        }

        private XElement Load()
        {
            using (var stream = _ticket.GetReadStream())
            {
                return XElement.Load(stream);
            }
        }

        private XElement TicketFeature(XElement ticket)
        {
            return ticket.Elements(PrintSchemaHelper.Psf + "Feature")
                .FirstOrDefault(f => PrintSchemaHelper.QualifiedName(f, "name") == _name);
        }

        private class PrintSchemaOption : IPrintSchemaOption
        {
            private readonly PrintSchemaFeatureHelper _feature;

            public PrintSchemaOption(PrintSchemaFeatureHelper feature, XElement element)
            {
                _feature = feature;
                var name = PrintSchemaHelper.QualifiedName(element, "name");
                Name = name.LocalName;
                XmlNamespace = name.NamespaceName;
                DisplayName = PrintSchemaHelper.DisplayNameOf(element);
                // Only the local name of the constrained value is checked. A missing or
                // unrecognized value counts as None.
                switch (PrintSchemaHelper.QualifiedName(element, "constrained").LocalName)
                {
                    case "DeviceSettings":
                        Constrained = PrintSchemaConstrainedSetting.Device;
                        break;
                    case "AdminSettings":
                        Constrained = PrintSchemaConstrainedSetting.Admin;
                        break;
                    case "PrintTicketSettings":
                        Constrained = PrintSchemaConstrainedSetting.PrintTicket;
                        break;
                    default:
                        Constrained = PrintSchemaConstrainedSetting.None;
                        break;
                }
            }

            public string Name { get; }

            public string XmlNamespace { get; }

            public string DisplayName { get; }

            public PrintSchemaConstrainedSetting Constrained { get; }

            /// <summary>
            /// This reparses the ticket on every call. Reference comparison works because
            /// SelectedOption returns an object taken from this feature's Options.
            /// </summary>
            public bool Selected => _feature.SelectedOption == this;

            public override string ToString() => DisplayName;
        }
    }
}
