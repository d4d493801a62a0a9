using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace PrinterExtensionDesktop
{
    /// <summary>
    /// The window's text table: each IDS_ or STR_ key with its text, "&amp;" marking the access key.
    /// </summary>
    public static class GPDStrings
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>
        /// Loads the text table (GPDStrings.txt, one "key=text" a line) and the display names of the
        /// capabilities' features and options, which stand for a key the table does not hold.
        /// </summary>
        public static void Init(XElement caps)
        {
            strings.Clear();
            XNamespace psf = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
            foreach (XElement element in caps.Descendants().Where(e => e.Name == psf + "Feature" || e.Name == psf + "Option"))
            {
                string name = (string)element.Attribute("name") ?? "";
                XElement display = element.Elements(psf + "Property").FirstOrDefault(p => ((string)p.Attribute("name") ?? "").EndsWith(":DisplayName"));
                if (display != null)
                    strings[name.Substring(name.IndexOf(':') + 1)] = display.Value.Trim();
            }
            using (var reader = new StreamReader(typeof(GPDStrings).Assembly.GetManifestResourceStream("PrinterExtensionDesktop.GPDStrings.txt"), Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                        strings[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
        }

        /// <summary>
        /// The text of a key; with hotkey its access key is marked as WPF marks it ("_"), without it
        /// the marker is dropped. A key nobody holds is shown as it is.
        /// </summary>
        public static string LoadString(bool hotkey, string id)
        {
            string text;
            if (!strings.TryGetValue(id, out text))
                text = id;
            return AccessKey(hotkey, text);
        }

        /// <summary>
        /// "&amp;" marks the access key and "&amp;&amp;" stands for an ampersand. With hotkey the marker
        /// becomes "_" and a plain underscore is doubled, so WPF shows it; without, the marker is dropped.
        /// </summary>
        public static string AccessKey(bool hotkey, string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '&')
                {
                    if (i + 1 < text.Length && text[i + 1] == '&')
                    {
                        result.Append('&');
                        i++;
                    }
                    else if (hotkey)
                        result.Append('_');
                }
                else if (text[i] == '_' && hotkey)
                    result.Append("__");
                else
                    result.Append(text[i]);
            }
            return result.ToString();
        }
    }
}
