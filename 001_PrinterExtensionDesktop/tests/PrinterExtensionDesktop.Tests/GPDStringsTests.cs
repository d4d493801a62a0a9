/*
 * Checks how GPDStrings turns a key into text: a built-in table wins over the capabilities, the
 * capabilities' display names come next, and the key itself is the last fallback. Along the way,
 * '&' access-key markers are turned into '_' or dropped. The last test scans the sources for every
 * IDS_ key literal and checks that each one resolves to something other than itself.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace PrinterExtensionDesktop.Tests
{
    public class GPDStringsTests
    {
        /// <summary>
        /// The entity &amp;amp; parses to '&amp;', so the feature's display name is "Paper
        /// &amp;Size". The IDS_OK option shows that a table entry takes precedence over the
        /// capabilities.
        /// </summary>
        private static readonly XElement Caps = XElement.Parse(
            "<psf:PrintCapabilities xmlns:psf='http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework'" +
            " xmlns:psk='http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords'>" +
            "<psf:Feature name='psk:PageMediaSize'><psf:Property name='psk:DisplayName'><psf:Value>Paper &amp;Size</psf:Value></psf:Property>" +
            "<psf:Option name='psk:ISOA4'><psf:Property name='psk:DisplayName'><psf:Value>A4</psf:Value></psf:Property></psf:Option>" +
            "<psf:Option name='psk:IDS_OK'><psf:Property name='psk:DisplayName'><psf:Value>Not the table's</psf:Value></psf:Property></psf:Option>" +
            "</psf:Feature></psf:PrintCapabilities>");

        /// <summary>
        /// xUnit builds a new instance for each test, so Init runs with these capabilities before
        /// every one.
        /// </summary>
        public GPDStringsTests()
        {
            GPDStrings.Init(Caps);
        }

        [Fact]
        public void TableTextKeepsOrDropsTheAccessKey()
        {
            Assert.Equal("_Copies:", GPDStrings.LoadString(true, "IDS_COPIES_HK"));
            Assert.Equal("Copies:", GPDStrings.LoadString(false, "IDS_COPIES_HK"));
        }

        [Fact]
        public void TableComesBeforeTheCapabilities()
        {
            Assert.Equal("OK", GPDStrings.LoadString(false, "IDS_OK"));
        }

        [Fact]
        public void UnknownKeyFallsBackToTheCapabilitiesThenToItself()
        {
            Assert.Equal("A4", GPDStrings.LoadString(false, "ISOA4"));
            Assert.Equal("Paper _Size", GPDStrings.LoadString(true, "PageMediaSize"));
            Assert.Equal("IDS_NOT_IN_THE_TABLE", GPDStrings.LoadString(false, "IDS_NOT_IN_THE_TABLE"));
        }

        /// <summary>
        /// With hotkey true, '&amp;&amp;' becomes a literal '&amp;', '&amp;' before a letter or at
        /// the end becomes '_', and a literal '_' is doubled. With false, the markers are dropped
        /// and '_' stays.
        /// </summary>
        [Theory]
        [InlineData(true, "Black && &White", "Black & _White")]
        [InlineData(false, "Black && &White", "Black & White")]
        [InlineData(true, "2_up", "2__up")]
        [InlineData(false, "2_up", "2_up")]
        [InlineData(true, "Trailing &", "Trailing _")]
        [InlineData(false, "", "")]
        public void AccessKeyMarkers(bool hotkey, string text, string expected)
        {
            Assert.Equal(expected, GPDStrings.AccessKey(hotkey, text));
        }

        [Fact]
        public void TableHoldsEveryKeyTheWindowsName()
        {
            // Five levels above the folder of the test assembly, then src. Only that folder's own
            // .cs files are read, not its subfolders.
            var source = Path.Combine(Path.GetDirectoryName(typeof(GPDStringsTests).Assembly.Location), "..", "..", "..", "..", "..", "src");
            var keys = Directory.GetFiles(source, "*.cs")
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), "\"(IDS_[A-Z0-9_]+)\"").Cast<Match>())
                .Select(match => match.Groups[1].Value)
                .Distinct();

            // Comparing with an empty array makes a failure list the keys that fall back to
            // themselves.
            Assert.Equal(new string[0], keys.Where(key => GPDStrings.LoadString(false, key) == key).ToArray());
        }
    }
}
