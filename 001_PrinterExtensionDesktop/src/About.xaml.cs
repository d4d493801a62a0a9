using System;
using System.Windows;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Markup;


namespace PrinterExtensionDesktop
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Taken from Owner when the window loads. The cast throws if the owner is a different
        /// window type, and it is null if there is no owner.
        /// </summary>
        private DesktopPrintPreference owner;

        #region Dialog functions
        public About()
        {
            InitializeComponent();
            String ieTag = CultureInfo.CurrentCulture.IetfLanguageTag;
            this.Language = XmlLanguage.GetLanguage(ieTag);
            // The tag is compared in lower case, so for example "he-IL" or "AR-SA" both give a
            // right-to-left layout. Every other tag gives left-to-right.
            if (ieTag.ToLower().StartsWith("ar") || ieTag.ToLower().StartsWith("he"))
                this.FlowDirection = FlowDirection.RightToLeft;
            else
                this.FlowDirection = FlowDirection.LeftToRight;
        }

        private void btnAboutOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works when the window was opened with ShowDialog.
            // Otherwise WPF throws InvalidOperationException.
            DialogResult = true;
            this.Close();
        }


        private void Window_About_Loaded(object sender, RoutedEventArgs e)
        {
            // Capture About information, about page control

            owner = (DesktopPrintPreference)this.Owner;
            this.Title = GPDStrings.LoadString(false, "IDS_ABOUTTAB_NAME");
            btnAboutOK.Click += new RoutedEventHandler(btnAboutOK_Click);
            btnAboutOK.Content = GPDStrings.LoadString(true, "IDS_OK");

            // These are 256-character buffers for the native call to write into. With
            // CharSet.Unicode each StringBuilder is marshalled as a wide-character buffer.
            var copyYears = new StringBuilder(256);
            var coreDriverVersion = new StringBuilder(256);

            GetAVersion(copyYears, coreDriverVersion);

            String sAboutInfo;
            try { sAboutInfo = owner.DriverPropertyBag.GetString("AboutStatement.1"); }
            catch { sAboutInfo = ""; };
            String sAboutCopy;
            try { sAboutCopy = owner.DriverPropertyBag.GetString("AboutStatement.2"); }
            catch { sAboutCopy = ""; };
            String hp_copyright;
            try { hp_copyright = owner.DriverPropertyBag.GetString("AboutStatement.3"); }
            catch { hp_copyright = ""; };
            String DriverVersion;
            try { DriverVersion = owner.DriverPropertyBag.GetString("FileVersion"); }
            catch { DriverVersion = "1.0.0.0"; };
            String sModelName;
            try { sModelName = owner.DriverPropertyBag.GetString("ocmdata.modelName"); }
            catch { sModelName = ""; };
            String ProductName;
            try { ProductName = owner.DriverPropertyBag.GetString("ocmdata.ProductName"); }
            catch { ProductName = ""; } ;

            lblDriverVersion.Text = GPDStrings.LoadString(false, "IDS_ABT_VERSION") + " " + DriverVersion;
            txtDriverName.Text = sAboutInfo;
            txtDriverName.FlowDirection = FlowDirection.LeftToRight;
            // A stored value that contains "IDS_" is treated as a string resource key and replaced
            // with its localized text. Any other value is shown as stored.
            if (sAboutCopy.Contains("IDS_"))
            {
                sAboutCopy = GPDStrings.LoadString(false, sAboutCopy);
            }
            if (hp_copyright.Contains("IDS_"))
            {
                hp_copyright = GPDStrings.LoadString(false, hp_copyright);
            }
            txtCopyright1.Text = sAboutCopy;
            // The years come from the native buffer filled above and are spliced into a fixed
            // notice.
            txtCopyright2.Text = "(MT46.DLL © Copyright " + copyYears + " Monotype Imaging Inc.)";
            txtCopyright3.Text = hp_copyright;
        }

        #endregion
        #region PInvokes

        [DllImport("userfors.dll", CharSet = CharSet.Unicode)]
        public static extern void GetAVersion(StringBuilder CopyYears, StringBuilder CoreDriverVersion);

        #endregion

    }
}
