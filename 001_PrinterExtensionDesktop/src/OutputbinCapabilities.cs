namespace PrinterExtensionDesktop
{
    /// <summary>
    /// An optional output bin the device reports, and whether a booklet maker is installed on it.
    /// </summary>
    public class OutputbinCapabilities
    {
        public string Name;
        public bool Booklet;
    }
}
