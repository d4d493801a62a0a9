/*
 * Sets up a window whose language and text direction follow the current culture, and takes its
 * title from a string resource when loading.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using XpsDocument = System.Windows.Xps.Packaging.XpsDocument;
using System.Globalization;
using System.Windows.Markup;



namespace PrinterExtensionDesktop {
	/// <summary>
	/// Interaction logic for PrintingShortcut.xaml
	/// </summary>
	public partial class PrintingShortcut : Window {
		#region Constructors
        public PrintingShortcut() {
			InitializeComponent();
            string helpLanguage = CultureInfo.CurrentCulture.IetfLanguageTag;
            // The whole window uses the culture's IETF tag as its language.
            this.Language = XmlLanguage.GetLanguage(helpLanguage);

            // The check ignores case, so "he-IL" becomes "he-il" and gets right-to-left layout,
            // while "en-US" stays left-to-right.
            if (helpLanguage.ToLower().StartsWith("ar") || helpLanguage.ToLower().StartsWith("he")) {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            } else {
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }
        }
		#endregion

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            this.Title = GPDStrings.LoadString(false, "IDS_PS_SAVE_NOTIFY");
        }
	}
}
