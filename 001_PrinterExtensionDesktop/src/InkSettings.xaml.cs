/*
 * Shows a WPF dialog for three ink features of the owning DesktopPrintPreference window: black ink
 * spread, dry time and ink saturation. On load it binds each hidden combo box to a print-schema
 * feature's options and sets a slider from the selected index. Moving a slider writes back into
 * its combo's SelectedIndex. OK copies the combo selections into the feature helpers, and Reset
 * reselects defaults read from the owner's driver property bag. F1 or a right click opens a popup
 * help topic through an unmanaged call, positioned at the control's screen location.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Markup;
using System.Text;
using System.Windows.Interop;
using System.Windows.Input.Manipulations;
using Monotype.PrinterExtension;
using Monotype.PrinterExtension.Helpers;
using Monotype.PrinterExtension.Types;
using System.Globalization;
using System.Linq;

namespace PrinterExtensionDesktop
{
    /// <summary>
    /// Interaction logic for InkSettings.xaml
    /// </summary>
    public partial class InkSettings : Window
    {
        /// <summary>
        /// Unmanaged popup help entry point; it receives the help file name, a help id and screen
        /// coordinates in pixels.
        /// </summary>
        [DllImport("userfors.dll", CharSet = CharSet.Unicode)]
        public static extern void popupHelp([MarshalAs(UnmanagedType.LPTStr)] String helpFile, int helpId, int posx, int posy);

        /// <summary>
        /// Reassigned on every help request in ShowPopupHtmlHelp before it is read.
        /// </summary>
        private int _htmlHelpId;

        public InkSettings()
        {
            InitializeComponent();

            // Set flow direction to right-to-left if the OS language direction is RTL
            string osLanguageCode = System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag;
            // Setting Language to the current culture's IETF tag makes WPF format text and numbers
            // for that culture.
            this.Language = XmlLanguage.GetLanguage(osLanguageCode);
            // Only the prefix is tested, so "ar-SA" or "he-IL" gives right-to-left, while "en-US"
            // falls through to left-to-right.
            if (osLanguageCode.ToLower().StartsWith("ar")
                || osLanguageCode.ToLower().StartsWith("he"))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// Set only in WindowInkSettings_Loaded, and every other handler reads it, so they depend
        /// on Loaded having run.
        /// </summary>
        private DesktopPrintPreference owner;

        private void btnInkSettingsOK_Click(object sender, RoutedEventArgs e)
        {
            // apply Black Ink Spread, Dry Time and Ink Saturation
            PrintSchemaFeatureHelper BlackInkSpreadNode = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentBlackInkSpread");
            // The hidden combo boxes hold the chosen options, and the sliders only drive their
            // SelectedIndex. A combo left unfilled, so without a selection, changes nothing.
            if (BlackInkSpreadNode != null && cboBlackInkSpread.SelectedItem != null) BlackInkSpreadNode.SelectedOption = (IPrintSchemaOption)cboBlackInkSpread.SelectedItem;

            PrintSchemaFeatureHelper DryTimeNode = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentInkDryTime");
            if (DryTimeNode != null && cboDryTime.SelectedItem != null) DryTimeNode.SelectedOption = (IPrintSchemaOption)cboDryTime.SelectedItem;

            PrintSchemaFeatureHelper InkSaturationNode = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentInkSaturation");
            if (InkSaturationNode != null && cboInkSaturation.SelectedItem != null) InkSaturationNode.SelectedOption = (IPrintSchemaOption)cboInkSaturation.SelectedItem;

            // WPF allows DialogResult to be set only on a window opened with ShowDialog, which
            // then returns this value.
            this.DialogResult = true;
            this.Close();
        }

        private void btnInkSettingsCancel_Click(object sender, RoutedEventArgs e)
        {
            // cancelling without changing the ink settings
            this.DialogResult = false;
            this.Close();
        }

        private void WindowInkSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // An Owner that is not a DesktopPrintPreference makes this cast throw, while a null
            // Owner leaves owner null and skips all population below.
            owner = (DesktopPrintPreference)this.Owner;
            Title = GPDStrings.LoadString(false, "IDS_INK_SETTINGS");

            // The button handlers are attached here, so the buttons do nothing until the window
            // has loaded.
            btnInkSettingsCancel.Click += new System.Windows.RoutedEventHandler(this.btnInkSettingsCancel_Click);
            btnInkSettingsOK.Click += new System.Windows.RoutedEventHandler(this.btnInkSettingsOK_Click);
            btnInkSettingsReset.Click += new System.Windows.RoutedEventHandler(this.btnInkSettingsReset_Click);

            btnInkSettingsOK.Content = GPDStrings.LoadString(true, "IDS_OK");
            btnInkSettingsCancel.Content = GPDStrings.LoadString(true, "IDS_CANCEL");
            btnInkSettingsReset.Content = GPDStrings.LoadString(true, "IDS_RESET_HK");

            groupDryTime.Header = GPDStrings.LoadString(false, "IDS_DRY_TIME_NO_HK");
            groupSaturation.Header = GPDStrings.LoadString(false, "IDS_SATURATION");
            groupBlackInkSpread.Header = GPDStrings.LoadString(false, "IDS_BLACK_INK_SPREAD");

            if (owner != null)
            {
                // Populate the Black Ink Spread filed with the list of options.
                PrintSchemaFeatureHelper BlackInkSpreadNode = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentBlackInkSpread");
                // Each missing feature returns at once, so the later groups stay unpopulated. For
                // example, no DocumentInkDryTime leaves both dry time and saturation empty, and OK
                // then skips them because they have no selection.
                if (BlackInkSpreadNode == null) return;
                cboBlackInkSpread.ItemsSource = BlackInkSpreadNode.Options;
                cboBlackInkSpread.SelectedItem = BlackInkSpreadNode.SelectedOption;
                // The three labels take the first three options' display names, so the feature
                // needs at least three options or the indexer throws.
                txtInkSpreadLeast.Text = ((IPrintSchemaOption)cboBlackInkSpread.Items[0]).DisplayName;
                txtInkSpreadLess.Text = ((IPrintSchemaOption)cboBlackInkSpread.Items[1]).DisplayName;
                txtInKSpreadDefault.Text = ((IPrintSchemaOption)cboBlackInkSpread.Items[2]).DisplayName;
                // The slider position equals the combo index; for example, a selected third option
                // gives 2. Setting Value raises ValueChanged, which writes the same index back.
                sliderBlackInkSpread.Value = cboBlackInkSpread.SelectedIndex;

                // Populate the Dry Time field with the list of options.
                PrintSchemaFeatureHelper DryTimeNode = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentInkDryTime");
                if (DryTimeNode == null) return;
                cboDryTime.ItemsSource = DryTimeNode.Options;
                cboDryTime.SelectedItem = DryTimeNode.SelectedOption;
                txtDryTime1.Text = ((IPrintSchemaOption)cboDryTime.Items[0]).DisplayName;
                txtDryTime2.Text = ((IPrintSchemaOption)cboDryTime.Items[1]).DisplayName;
                txtDryTime3.Text = ((IPrintSchemaOption)cboDryTime.Items[2]).DisplayName;
                sliderDryTime.Value = cboDryTime.SelectedIndex;

                // Populate the Ink Saturation filed with the list of options.
                PrintSchemaFeatureHelper InkSaturationNode = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentInkSaturation");
                if (InkSaturationNode == null) return;
                cboInkSaturation.ItemsSource = InkSaturationNode.Options;
                cboInkSaturation.SelectedItem = InkSaturationNode.SelectedOption;
                // The saturation slider is offset by two, so index 0 maps to -2 and index 4 maps
                // to 2. sliderSaturation_ValueChanged adds the two back.
                sliderSaturation.Value = cboInkSaturation.SelectedIndex - 2;
            }
        }

        /// <summary>
        /// Reselects the property-bag default for one feature in the given combo box, which must be
        /// a ComboBox. When no default exists or no option matches, the selection is left
        /// unchanged.
        /// </summary>
        private void resetInkSettings(string inkFeatureName, object inkFeatureBox)
        {
            PrintSchemaFeatureHelper inkFeatureNode = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == inkFeatureName);
            if (inkFeatureNode == null) return;

            string Feature = inkFeatureNode.FeatureName;
            // IndexOf returns -1 when there is no colon, so Substring(0) keeps the whole name.
            // "DocumentInkDryTime" becomes the key "default.DocumentInkDryTime", while a name like
            // "ns:Foo" would give "default.Foo".
            string strippedFeature = Feature.Substring(Feature.IndexOf(':') + 1);
            string defaultptFeatureName = "default." + strippedFeature;
            string defaultFeatureValue = null;

            try
            {
                // A key that cannot be read may throw; the catch turns that into "no default".
                defaultFeatureValue = owner.DriverPropertyBag.GetString(defaultptFeatureName);
            }
            catch
            {
                // No default in the property bag; the current selection is kept.
            }

            if (defaultFeatureValue != null)
            {
                // set to default value
                for (int i = 0; i < inkFeatureNode.Options.Count; i++)
                {
                    // This is a substring match and the first option in list order wins, so a
                    // short default value can select an earlier option whose name merely contains
                    // it.
                    if (inkFeatureNode.Options[i].Name.Contains(defaultFeatureValue))
                    {
                        ((ComboBox)inkFeatureBox).SelectedIndex = i;
                        break;
                    }
                }
            }
        }


        private void btnInkSettingsReset_Click(object sender, RoutedEventArgs e)
        {
            // lock button
            btnInkSettingsReset.IsEnabled = false;

            // Changing a combo's SelectedIndex does not move its slider, so each reset is followed
            // by an explicit slider update. Saturation keeps its -2 offset.
            resetInkSettings("DocumentInkSaturation", cboInkSaturation);
            sliderSaturation.Value = cboInkSaturation.SelectedIndex - 2;
            resetInkSettings("DocumentInkDryTime", cboDryTime);
            sliderDryTime.Value = cboDryTime.SelectedIndex;
            resetInkSettings("DocumentBlackInkSpread", cboBlackInkSpread);
            sliderBlackInkSpread.Value = cboBlackInkSpread.SelectedIndex;

            // Unlocked last, after all three features have been reset; nothing closes the window.
            btnInkSettingsReset.IsEnabled = true;
        }

        private void sliderDryTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The double is truncated toward zero to form the index.
            cboDryTime.SelectedIndex = (int)sliderDryTime.Value;
        }

        private void sliderSaturation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Inverse of the -2 offset used when loading and resetting; for example, a slider at
            // -1 selects index 1.
            cboInkSaturation.SelectedIndex = (int)sliderSaturation.Value + 2;
        }

        private void sliderBlackInkSpread_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            cboBlackInkSpread.SelectedIndex = (int)sliderBlackInkSpread.Value;
        }

        // Key events for help key F1. 
        private void HtmlHelp_F1KeyDown(object sender, KeyEventArgs e)
        {
            DependencyObject obj = sender as DependencyObject;
            FrameworkElement element = sender as FrameworkElement;

            // Only F1 on a FrameworkElement triggers help; other keys pass through untouched.
            if (obj != null && element != null && e.Key == System.Windows.Input.Key.F1)
            {
                string activeElementName = obj.GetValue(Control.NameProperty) as string;
                // Translating the origin into the element's own space leaves it at (0,0), so the
                // screen point is the element's top-left corner.
                Point relativePoint = element.TranslatePoint(new Point(0, 0), element);
                Point locationFromScreen = element.PointToScreen(relativePoint);

                ShowPopupHtmlHelp(activeElementName, (int)locationFromScreen.X, (int)locationFromScreen.Y);
                // Marking the event handled stops the F1 key from routing further up the tree.
                e.Handled = true;
            }
        }

        // Mouse events for right mouse button
        private void HtmlHelp_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject obj = sender as DependencyObject;
            FrameworkElement element = sender as FrameworkElement;

            // Right-click shows the same popup, but unlike F1 it does not mark the event handled.
            if (obj != null && null != element)
            {
                string activeElementName = obj.GetValue(Control.NameProperty) as string;
                Point relativePoint = element.TranslatePoint(new Point(0, 0), element);
                Point locationFromScreen = element.PointToScreen(relativePoint);

                ShowPopupHtmlHelp(activeElementName, (int)locationFromScreen.X, (int)locationFromScreen.Y);
            }
        }

        private void ShowPopupHtmlHelp(string objectName, int x, int y)
        {
            _htmlHelpId = 15830;  // same help for all controls
            // No popup appears when the owner has no help file name.
            if (!String.IsNullOrEmpty(owner.HtmlHelpFileName) && _htmlHelpId != 0)
                popupHelp(owner.HtmlHelpFileName, _htmlHelpId, x, y);
        }
    }
}
