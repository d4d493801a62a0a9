/*
 * Runs the printing-preferences window over a print ticket and its capabilities. Feature helpers
 * from PrintSchemaHelperSource fill the combos, and the raw XML in xlTicket and xlCaps supplies
 * the custom size limits, paper ratios, special page options and page lists. Handlers keep each
 * main-tab combo in step with its shortcut-tab twin, redraw the preview and filter copies, PIN and
 * password input; printing shortcuts are kept per queue in an XML file under the common
 * application data folder. Colour correction changes the ticket before OK is pressed, so
 * LoadJobVars keeps a copy in hostTicket, and OnClosed commits that copy back unless DialogResult
 * is true. OK writes each control into its feature, rewrites the ticket XML for the special pages,
 * PIN and password, commits it, and stores custom sizes and the watermark in the user property
 * bag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using Monotype.PrinterExtension;
using Monotype.PrinterExtension.Helpers;
using Monotype.PrinterExtension.Types;

namespace PrinterExtensionDesktop {
    /// <summary>
    ///   The printing-preferences window: its state, its handlers and OK, which writes every choice
    ///   into the ticket the host passed in. Initialize fills it.
    /// </summary>
    public partial class DesktopPrintPreference : Window {

        #region Fields
        /// <summary>
        /// Raised only by SetPreviewVisibility, with the name "PreviewVisibility", so anything
        /// bound to that property refreshes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public PrinterExtensionEventArgs printerExtensionEventArgs;
        public IPrinterQueue PrinterQueue;
        public IPrinterPropertyBag DriverPropertyBag;
        public IPrinterPropertyBag userPropertyBag;
        /// <summary>
        /// OK changes this ticket through the feature helpers, then reloads its XML, edits it and
        /// commits it back; CommitTicket also restores it on a close without OK.
        /// </summary>
        public IPrintSchemaTicket displayedPrintTicket;
        /// <summary>
        /// Feature searches this object's Features list by FeatureName, so every read and write of
        /// a feature's option goes through it.
        /// </summary>
        public PrintSchemaHelper PrintSchemaHelperSource;
        private PrintSchemaFeatureHelper PageMediaSizeFeature;

        // The ticket as the host passed it in, with the page lists the special pages' dialogs gave,
        // and the capabilities; hostTicket is the ticket as the host passed it in, for Cancel.
        public XElement xlTicket;
        /// <summary>
        /// Null until LoadJobVars copies xlTicket; OnClosed restores the ticket only when this is
        /// set.
        /// </summary>
        private XElement hostTicket;
        public XElement xlCaps;
        public XNamespace psf;
        public XNamespace psk;
        /// <summary>
        /// The driver's own namespace; TicketFeature, TicketParameter and SetParameter compare
        /// names qualified with it.
        /// </summary>
        public XNamespace mti;
        /// <summary>
        /// Option elements of the capabilities; customSizeSupport and PageAspect match them by
        /// their qualified name attribute.
        /// </summary>
        private List<XElement> xlPageMediaSizeOptions;
        private List<XElement> xlJobInputBinOptions;
        private List<XElement> xlPageMediaTypeOptions;
        /// <summary>
        /// Holds Watermark children with a name attribute and an optional text attribute that the
        /// preview draws.
        /// </summary>
        private XElement xlWatermarks;
        public XElement xlCustomSizes;
        /// <summary>
        /// Root "PrintingShortcuts", holding Shortcut elements that each have a name and Setting
        /// children with feature and option attributes.
        /// </summary>
        private XElement xlShortcuts;

        // The queue name made file-safe, and the suffix of the printing shortcuts file.
        private string queueFileName;
        private string settingsSuffix;
        /// <summary>
        /// Holds the password only while the confirmation matches it, and is empty otherwise; OK
        /// writes its content as JobStoragePassword, and it must exist before the confirm box first
        /// changes.
        /// </summary>
        private StringBuilder passwordVault;
        private string defaultLocaleName;
        private bool bWmZoom;
        private bool bWmZoomClip;
        /// <summary>
        /// The upper bound that the copies handlers clamp to.
        /// </summary>
        private int MaxCopies = 9999;
        private bool ispcenabled;
        private bool IsColorMode;
        private bool IsUserAdministrator;
        /// <summary>
        /// checkDuplexUnit overwrites this from the queue's Config:DuplexUnit; InitDuplex hides the
        /// manual duplex link only on "Installed".
        /// </summary>
        private string duplexInstalled = "NotInstalled";
        private string PCVersion = "";
        private const string PCVERSION05 = "PC05";
        // The C-fold and V-fold type keys come first: Initialize reads MaxSheetPerSet[0] and [1] as theirs.
        private Dictionary<string, string> PcFoldingOptionsType = new Dictionary<string, string> {
            {"Config:PC_CFoldType", ""},
            {"Config:PC_VFoldType", ""}
        };
        private string[] MaxSheetPerSet = { "", "" };
        private const string CFOLD = "CFold";
        private const string VFOLD = "VFold";
        private const int OutputSheetPersetMax = 3;
        private const int MAX_OUTPUTBINS = 5;
        private string IDS_SELECT_THE_PRINTING_SHORTCUT_String;
        /// <summary>
        /// The help file is looked for beside the assembly, and HelpButton_Click opens it only if
        /// it exists.
        /// </summary>
        public string HtmlHelpFileName =
            Path.Combine(Path.GetDirectoryName(typeof(DesktopPrintPreference).Assembly.Location), "PrinterExtensionDesktop.chm");

        // Custom paper size limits in microns, from the capabilities.
        public int CustMinW;
        /// <summary>
        /// All four stay 0 until customSizeSupport reads them, and they keep that value without a
        /// CustomMediaSize option; CustomsizesEdit rejects any width or height outside its Min–Max
        /// pair.
        /// </summary>
        public int CustMaxW;
        public int CustMinH;
        public int CustMaxH;

        // The special pages, as qualified option names and page lists; OK writes them into the ticket.
        public string InsertsEmptyMediaSize = "";
        public string InsertsEmptyMediaType = "";
        public string InsertsEmptyInputBin = "";
        public string InsertsEmptyExceptionUsage = "";
        /// <summary>
        /// This list and InsertPrintPagesList are stored as the ticket parameters
        /// DocumentExceptionPages1 and DocumentExceptionPages2.
        /// </summary>
        public string InsertEmptyPagesList = "";
        public string InsertsPrintMediaSize = "";
        public string InsertsPrintMediaType = "";
        public string InsertsPrintInputBin = "";
        public string InsertsPrintExceptionUsage = "";
        public string InsertPrintPagesList = "";
        public string BackCoverInputBin = "";
        public string BackCoverMediaType = "";
        public string BackCoverMediaSize = "";
        public string FrontCoverMediaSize = "";

        private Visibility previewVisibility = Visibility.Visible;

        /// <summary>The preview is hidden on the job storage and advanced tabs.</summary>
        public Visibility PreviewVisibility {
            get { return previewVisibility; }
        }

        /// <summary>An entry of a combo or list: its name, showing its display text.</summary>
        public class customComboItem {
            /// <summary>
            /// The key that lookups compare, which is a watermark name or a special page feature
            /// name; display is only what the user sees.
            /// </summary>
            public string name;
            public string display;

            public customComboItem(string name, string display) {
                this.name = name;
                this.display = display;
            }

            /// <summary>
            /// Combos and lists show an item without a template through ToString, so the display
            /// text appears.
            /// </summary>
            public override string ToString() {
                return display;
            }
        }
        #endregion

        public DesktopPrintPreference() {
            InitializeComponent();
            string ietfTag = CultureInfo.CurrentCulture.IetfLanguageTag;
            this.Language = XmlLanguage.GetLanguage(ietfTag);
            // Arabic and Hebrew locales lay the window out right to left.
            if (ietfTag.ToLower().StartsWith("ar") || ietfTag.ToLower().StartsWith("he"))
                this.FlowDirection = FlowDirection.RightToLeft;
            else
                this.FlowDirection = FlowDirection.LeftToRight;
        }

        #region Namespaces and strings
        private void InitNamespacePrefix() {
            psf = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
            psk = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";
            // The namespace bound to the prefix "ns0000" in xlTicket's scope, or no namespace when
            // that prefix is not declared, in which case driver names compare unqualified.
            // xlTicket must already be set.
            mti = xlTicket.GetNamespaceOfPrefix("ns0000") ?? XNamespace.None;
        }

        /// <summary>"prefix:name" as the ticket writes a name of that namespace.</summary>
        public string getQName(string name, XNamespace ns) {
            // The prefix is looked up in xlTicket's scope even when capabilities are searched, so
            // capability names match only if they use the ticket's prefixes. For example, with psk
            // bound to "psk", "CustomMediaSize" becomes "psk:CustomMediaSize".
            string prefix = xlTicket.GetPrefixOfNamespace(ns);
            return prefix == null ? name : prefix + ":" + name;
        }

        private string removeAmpersand(bool hotkey, string text) {
            return GPDStrings.AccessKey(hotkey, text);
        }

        private void CreateLongStrings() {
            IDS_SELECT_THE_PRINTING_SHORTCUT_String = GPDStrings.LoadString(false, "IDS_SELECT_THE_PRINTING_SHORTCUT");
        }

        private int numofEnabledItems(ComboBox combo) {
            // Items that are not ComboBoxItem, such as option objects, always count; for example,
            // three items of which one is a disabled ComboBoxItem give 2.
            return combo.Items.Cast<object>().Count(item => !(item is ComboBoxItem) || ((ComboBoxItem)item).IsEnabled);
        }
        #endregion

        #region Queue, locale and capabilities
        /// <summary>Whether the user may administer the queue, so that Save As may write its shortcuts.</summary>
        private bool HasAuthority(string queueName) {
            try {
                // Opening the queue with administrator access succeeds only for a user who may
                // administer it, and the queue is disposed at once because only the attempt
                // matters.
                using (var server = new LocalPrintServer())
                using (new PrintQueue(server, queueName, PrintSystemDesiredAccess.AdministratePrinter)) {
                    return true;
                }
            }
            catch {
                // Any failure, whether a missing queue or denied access, counts as no authority.
                return false;
            }
        }

        private string QueueOption(string name, string missing) {
            try {
                // If reading the property throws for any reason, the caller's fallback value is
                // returned.
                return PrinterQueue.GetProperties().GetString(name);
            }
            catch {
                return missing;
            }
        }

        private void checkDuplexUnit() {
            duplexInstalled = QueueOption("Config:DuplexUnit", "NotInstalled");
        }

        private void getPCVersion() {
            PCVersion = QueueOption("Config:PC_Version", "");
        }

        private string GetDeviceCollationDetails() {
            return QueueOption("Config:PrinterHardDisk", "NotInstalled");
        }

        private bool IsMetrics() {
            try {
                // For example, "en-US" gives false; a name that RegionInfo rejects throws, and the
                // code then treats the locale as metric.
                return new RegionInfo(defaultLocaleName).IsMetric;
            }
            catch {
                return true;
            }
        }

        /// <summary>
        /// Reads the custom size limits of the capabilities and the user's custom sizes; without a
        /// CustomMediaSize option there is no custom size.
        /// </summary>
        private void customSizeSupport() {
            try {
                // The user's sizes are kept as one XML string; if reading or parsing fails, the
                // list starts empty. The list is loaded before the check below, so OK still writes
                // it back when custom sizes are not offered.
                xlCustomSizes = XElement.Parse(userPropertyBag.GetString("CustomSizes"));
            }
            catch {
                xlCustomSizes = new XElement("CustomSizes");
            }
            // Without that option the Custom Sizes button is hidden and the four limits keep their
            // current values.
            if (!xlPageMediaSizeOptions.Any(node => node.Attribute("name").Value == getQName("CustomMediaSize", psk))) {
                btnCustomSizes.Visibility = Visibility.Collapsed;
                return;
            }
            CustMinW = ParameterLimit("PageMediaSizeMediaSizeWidth", "MinValue");
            CustMaxW = ParameterLimit("PageMediaSizeMediaSizeWidth", "MaxValue");
            CustMinH = ParameterLimit("PageMediaSizeMediaSizeHeight", "MinValue");
            CustMaxH = ParameterLimit("PageMediaSizeMediaSizeHeight", "MaxValue");
        }

        private int ParameterLimit(string parameter, string limit) {
            // For example, the ParameterDef named "psk:PageMediaSizeMediaSizeWidth" with a
            // Property "psf:MinValue" of " 76200 " gives 76200. A missing definition or property
            // gives 0, and the number is parsed in the invariant culture.
            XElement def = xlCaps.Elements(psf + "ParameterDef").FirstOrDefault(node => node.Attribute("name").Value == getQName(parameter, psk));
            XElement property = def?.Elements(psf + "Property").FirstOrDefault(node => node.Attribute("name").Value == getQName(limit, psf));
            return property == null ? 0 : int.Parse(property.Value.Trim(), CultureInfo.InvariantCulture);
        }
        #endregion

        #region Printing shortcuts
        // The shortcut tab's combos, each with the feature it keeps.
        private IEnumerable<KeyValuePair<string, ComboBox>> ShortcutCombos() {
            // The keys are the feature names saved in Setting elements and read as "default." plus
            // the key from the driver's property bag.
            yield return new KeyValuePair<string, ComboBox>("PageMediaSize", cboSCPageMediaSize);
            yield return new KeyValuePair<string, ComboBox>("PageMediaType", cboSCPageMediaType);
            yield return new KeyValuePair<string, ComboBox>("JobInputBin", cboSCDocumentInputBin);
            yield return new KeyValuePair<string, ComboBox>("PageOutputColor", cboSCPrintInGrayscale);
            yield return new KeyValuePair<string, ComboBox>("DocumentRGBColor", cboSCRGBColor);
        }

        private string SettingsFile {
            get {
                // Each queue gets its own file, named from queueFileName and settingsSuffix, which
                // must both be set before this is read.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    "PrinterExtensionDesktop", queueFileName + settingsSuffix);
            }
        }

        /// <summary>Loads this queue's printing shortcuts.</summary>
        private void InitSettings() {
            try {
                // A missing or unreadable file gives an empty root, so the first run starts with
                // no shortcuts.
                xlShortcuts = XElement.Load(SettingsFile);
            }
            catch {
                xlShortcuts = new XElement("PrintingShortcuts");
            }
            FillShortcutList();
        }

        private void FillShortcutList() {
            lstPrintingShortcuts.Items.Clear();
            // The list holds the plain name strings, and the handlers find shortcuts by those
            // names; Save As removes a shortcut of the same name before adding, so names stay
            // unique.
            foreach (XElement shortcut in xlShortcuts.Elements("Shortcut"))
                lstPrintingShortcuts.Items.Add(shortcut.Attribute("name").Value);
        }

        private bool SaveShortcuts() {
            try {
                // On failure the message is shown and false is returned; the change already made
                // to xlShortcuts in memory remains, but the list is not refilled.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                xlShortcuts.Save(SettingsFile);
                return true;
            }
            catch (Exception e) {
                MessageBox.Show(this, e.Message, Title);
                return false;
            }
        }

        private static string OptionName(ComboBox combo) {
            // A ComboBoxItem carries its option name in Tag, as InitDuplex builds it, and an
            // option object gives its Name; anything else, or no selection, gives null.
            var item = combo.SelectedItem as ComboBoxItem;
            if (item != null) return item.Tag as string;
            var option = combo.SelectedItem as IPrintSchemaOption;
            return option != null ? option.Name : null;
        }

        /// <summary>
        /// The first match wins. Disabled items are skipped, and with no match the selection stays
        /// as it was.
        /// </summary>
        private static void SelectOption(ComboBox combo, string name) {
            for (int i = 0; i < combo.Items.Count; i++) {
                var item = combo.Items[i] as ComboBoxItem;
                var option = combo.Items[i] as IPrintSchemaOption;
                if ((item != null && item.IsEnabled && item.Tag as string == name) || (option != null && option.Name == name)) {
                    combo.SelectedIndex = i;
                    return;
                }
            }
        }

        private void btnSettingsSaveAs_Click(object sender, RoutedEventArgs e) {
            string name = edShortcutName.Text.Trim();
            if (name == "") {
                edShortcutName.Focus();
                return;
            }
            // The progress window is modeless, so it stays visible while the file is written and
            // is closed afterwards.
            var progress = new PrintingShortcut { Owner = this };
            progress.Show();
            var shortcut = new XElement("Shortcut", new XAttribute("name", name));
            foreach (var pair in ShortcutCombos()) {
                // A combo with no option name is left out of the shortcut, so applying the
                // shortcut later leaves that combo as it is.
                string option = OptionName(pair.Value);
                if (option != null)
                    shortcut.Add(new XElement("Setting", new XAttribute("feature", pair.Key), new XAttribute("option", option)));
            }
            // Replaces any shortcut of the same name; the new one goes to the end of the list.
            xlShortcuts.Elements("Shortcut").Where(node => node.Attribute("name").Value == name).Remove();
            xlShortcuts.Add(shortcut);
            bool saved = SaveShortcuts();
            progress.Close();
            if (saved) {
                FillShortcutList();
                // Selecting the name raises lstPrintingShortcuts_SelectionChanged, which reapplies
                // the settings just saved.
                lstPrintingShortcuts.SelectedItem = name;
            }
        }

        private void btnSettingsDelete_Click(object sender, RoutedEventArgs e) {
            var name = lstPrintingShortcuts.SelectedItem as string;
            if (name == null) return;
            xlShortcuts.Elements("Shortcut").Where(node => node.Attribute("name").Value == name).Remove();
            if (SaveShortcuts())
                FillShortcutList();
        }

        /// <summary>Puts the shortcut tab back to the driver's defaults (default.&lt;feature&gt;).</summary>
        private void btnSettingsReset_Click(object sender, RoutedEventArgs e) {
            // Clearing the selection first stops the list showing a shortcut that no longer
            // matches.
            lstPrintingShortcuts.SelectedIndex = -1;
            foreach (var pair in ShortcutCombos()) {
                try {
                    // Reads keys such as "default.PageMediaSize"; a value that matches no enabled
                    // item leaves that combo unchanged.
                    SelectOption(pair.Value, DriverPropertyBag.GetString("default." + pair.Key));
                }
                catch {
                    // No default for this feature: its choice stays.
                }
            }
        }

        private void lstPrintingShortcuts_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var name = lstPrintingShortcuts.SelectedItem as string;
            // A cleared selection gives a null name, which matches no shortcut, so the handler
            // returns without changing anything.
            XElement shortcut = xlShortcuts.Elements("Shortcut").FirstOrDefault(node => node.Attribute("name").Value == name);
            if (shortcut == null) return;
            edShortcutName.Text = name;
            foreach (var pair in ShortcutCombos()) {
                XElement setting = shortcut.Elements("Setting").FirstOrDefault(node => node.Attribute("feature").Value == pair.Key);
                // Setting a shortcut-tab combo raises its paired handler, which copies the choice
                // to the main-tab combo.
                if (setting != null) SelectOption(pair.Value, setting.Attribute("option").Value);
            }
        }

        /// <summary>A changed setting no longer matches the printing shortcut chosen.</summary>
        private void SettingChanged() {
            lstPrintingShortcuts.SelectedIndex = -1;
        }
        #endregion

        #region Paired combos
        private void cboPageMediaSize_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The paired combos are linked by index, so both must hold the same items in the same
            // order. Setting the twin raises its handler, which sets this combo to the index it
            // already has; WPF raises no further change then, so the pair does not loop.
            cboSCPageMediaSize.SelectedIndex = cboPageMediaSize.SelectedIndex;
            UpdatePreview();
        }

        private void cboSCPageMediaSize_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            cboPageMediaSize.SelectedIndex = cboSCPageMediaSize.SelectedIndex;
        }

        private void cboPageMediaType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            cboSCPageMediaType.SelectedIndex = cboPageMediaType.SelectedIndex;
        }

        private void cboSCPageMediaType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            cboPageMediaType.SelectedIndex = cboSCPageMediaType.SelectedIndex;
        }

        private void cboDocumentInputBin_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            cboSCDocumentInputBin.SelectedIndex = cboDocumentInputBin.SelectedIndex;
        }

        private void cboSCDocumentInputBin_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            cboDocumentInputBin.SelectedIndex = cboSCDocumentInputBin.SelectedIndex;
        }

        private void cboPrintInGrayscale_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            cboSCPrintInGrayscale.SelectedIndex = cboPrintInGrayscale.SelectedIndex;
            // The colour themes apply only when printing in colour.
            groupColorThemes.IsEnabled = IsColorOutput();
            enable_disable_TintTesting();
        }

        private void cboSCPrintInGrayscale_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            cboPrintInGrayscale.SelectedIndex = cboSCPrintInGrayscale.SelectedIndex;
        }

        private void cboRGBColor_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // This pair is linked by item rather than index, so both combos must hold the same
            // option objects.
            cboSCRGBColor.SelectedItem = cboRGBColor.SelectedItem;
        }

        private void cboSCRGBColor_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            cboRGBColor.SelectedItem = cboSCRGBColor.SelectedItem;
        }

        private bool IsColorOutput() {
            var item = cboPrintInGrayscale.SelectedItem as ComboBoxItem;
            // Only a ComboBoxItem with a Tag other than "Color" means grayscale; no selection, or
            // an item of another type, counts as colour.
            return item == null || item.Tag as string == "Color";
        }

        /// <summary>
        /// The colour settings dialog works on the ticket's colour correction, so the choice goes
        /// into the ticket at once; Cancel puts the ticket back.
        /// </summary>
        private void cboColorCorrection_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The option goes into the ticket through its helper at once, before OK; OnClosed
            // commits hostTicket back unless OK closed the window.
            PrintSchemaFeatureHelper featureHelper = Feature("DocumentColorCorrection");
            if (featureHelper != null && cboColorSettings.SelectedItem != null)
                featureHelper.SelectedOption = (IPrintSchemaOption)cboColorSettings.SelectedItem;
            enable_disable_TintTesting();
        }

        /// <summary>Tint testing needs easy colour and colour output.</summary>
        private void enable_disable_TintTesting() {
            // IsChecked != false counts the indeterminate state as on.
            cboTintTesting.IsEnabled = lblTintTesting.IsEnabled = chkEasyColor.IsChecked != false && IsColorOutput();
        }
        #endregion

        #region Check boxes
        private void chkRotate180_Checked(object sender, RoutedEventArgs e) {
            // Sets the origin to the centre first, so the preview turns in place instead of around
            // its corner.
            bookletGrid.RenderTransformOrigin = new Point(0.5, 0.5);
            bookletGrid.RenderTransform = new RotateTransform(180);
            SettingChanged();
        }

        private void chkRotate180_Unchecked(object sender, RoutedEventArgs e) {
            bookletGrid.RenderTransform = Transform.Identity;
            SettingChanged();
        }

        private void chkJobEconoMode_CheckedUnckecked(object sender, RoutedEventArgs e) {
            // EconoMode prints lighter, and so does the preview.
            bookletGrid.Opacity = chkEconoMode.IsChecked == true ? 0.5 : 1.0;
            SettingChanged();
        }

        private void chkEasyColor_CheckedUnchecked(object sender, RoutedEventArgs e) {
            // Raster compression is available while easy colour is on or indeterminate.
            cboRasterCompression.IsEnabled = chkEasyColor.IsChecked != false;
            enable_disable_TintTesting();
            SettingChanged();
        }

        private void chkAltLetterheadMode_CheckedUnckecked(object sender, RoutedEventArgs e) {
            SettingChanged();
        }

        /// <summary>
        /// Pages in columns 0 and 1 swap places, and a second reversal swaps them back.
        /// </summary>
        private void chkReverse_CheckedUnchecked(object sender, RoutedEventArgs e) {
            // The preview's pages change places.
            foreach (var page in bookletGrid.Children.OfType<Grid>())
                Grid.SetColumn(page, 1 - Grid.GetColumn(page));
            SettingChanged();
        }

        private void chkCollate_Checked(object sender, RoutedEventArgs e) {
            SettingChanged();
        }

        private void chkCollate_Unchecked(object sender, RoutedEventArgs e) {
            SettingChanged();
        }
        #endregion

        #region Copies, sheets per set and job storage input
        private static bool IsDigits(string text) {
            // Empty text counts as no digits, so an empty composition is blocked as well.
            return text.Length > 0 && text.All(char.IsDigit);
        }

        private void edCopies_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Handled set to true drops the typed text, so only digits reach the box.
            e.Handled = !IsDigits(e.Text);
        }

        private void edCopies_KeyDown(object sender, KeyEventArgs e) {
            // Enter runs the same clamping as leaving the box does.
            if (e.Key == Key.Enter) edCopies_LostFocus(sender, e);
        }

        /// <summary>The copies are a number from 1 to MaxCopies.</summary>
        private void edCopies_LostFocus(object sender, RoutedEventArgs e) {
            int copies;
            // For example, "0" or "abc" becomes 1, and "12000" becomes 9999 while MaxCopies is
            // 9999.
            if (!int.TryParse(edCopies.Text, out copies) || copies < 1) copies = 1;
            if (copies > MaxCopies) copies = MaxCopies;
            edCopies.Text = copies.ToString();
        }

        /// <summary>One copy needs no collation: the box is locked, as Initialize locks it.</summary>
        private void edCopies_TextChanged(object sender, TextChangedEventArgs e) {
            int copies;
            // Setting Text raises this handler again with the clamped value, which then runs the
            // collate logic, so this pass returns early.
            if (int.TryParse(edCopies.Text, out copies) && copies > MaxCopies) {
                edCopies.Text = MaxCopies.ToString();
                return;
            }
            if (edCopies.Text == "1") {
                // With one copy the box is ticked only when Config:PrinterHardDisk reads
                // "Installed"; otherwise it keeps its state, but it is locked either way.
                if (GetDeviceCollationDetails() == "Installed") chkCollate.IsChecked = true;
                chkCollate.IsEnabled = false;
            } else {
                chkCollate.IsEnabled = true;
            }
            SettingChanged();
        }

        private void edMaxSheetPerSet_MaxSheetPerSetKeyDown(object sender, KeyEventArgs e) {
            // Space is stopped here at the key level; the text-input filter handles every other
            // non-digit.
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void edMaxSheetPerSet_MaxSheetPerSetInput(object sender, TextCompositionEventArgs e) {
            e.Handled = !IsDigits(e.Text);
        }

        private void MoveFocusOnEnter(KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                ((UIElement)e.Source).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        private void edPIN_KeyDown(object sender, KeyEventArgs e) {
            MoveFocusOnEnter(e);
        }

        private void edPIN_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void edPIN_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = !IsDigits(e.Text);
        }

        /// <summary>A job is held with a PIN or with a password, not both.</summary>
        private void edPIN_PasswordChanged(object sender, RoutedEventArgs e) {
            // A non-empty PIN disables both password boxes but leaves their content, and OK still
            // writes whatever passwordVault holds.
            edPassword.IsEnabled = edConfirm.IsEnabled = edPIN.Password.Length == 0;
        }

        private void edPassword_KeyDown(object sender, KeyEventArgs e) {
            MoveFocusOnEnter(e);
        }

        private void edPassword_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void edPassword_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Only printable ASCII without space, codes 33 to 126, is accepted; for example, "é"
            // (233) is dropped.
            e.Handled = !e.Text.All(c => c > ' ' && c < 127);
        }

        private void edConfirm_KeyDown(object sender, KeyEventArgs e) {
            MoveFocusOnEnter(e);
        }

        private void edConfirm_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void edConfirm_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // The confirmation takes the same characters as the password.
            edPassword_PreviewTextInput(sender, e);
        }

        /// <summary>
        /// The password is accepted when its confirmation matches; until then imgPswdNG shows.
        /// </summary>
        private void edConfirm_PasswordChanged(object sender, RoutedEventArgs e) {
            // For example, a password of "abc" with confirmation "ab" shows the mark and empties
            // the vault. OK then writes "", and SetParameter removes JobStoragePassword from the
            // ticket.
            bool same = edPassword.Password == edConfirm.Password;
            imgPswdNG.Visibility = same ? Visibility.Collapsed : Visibility.Visible;
            passwordVault.Clear();
            if (same) passwordVault.Append(edPassword.Password);
        }
        #endregion

        #region Features shown as combos
        /// <summary>
        /// Shows a feature's options in its combo with the ticket's choice selected, or hides both
        /// label and combo when the capabilities do not offer it.
        /// </summary>
        private PrintSchemaFeatureHelper InitFeatureCombo(string featureName, Label label, ComboBox combo) {
            // Returns null when the capabilities lack the feature, so callers such as
            // InitJobStorageMode can hide more than the combo.
            PrintSchemaFeatureHelper featureHelper = Feature(featureName);
            if (featureHelper != null) {
                label.Content = removeAmpersand(true, featureHelper.DisplayName);
                // The combo holds the helper's option objects, which is why OK casts SelectedItem
                // to IPrintSchemaOption.
                combo.ItemsSource = featureHelper.Options;
                combo.SelectedItem = featureHelper.SelectedOption;
                combo.SelectionChanged += (sender, e) => UpdatePreview();
            } else {
                // The combo stays hidden; OK then finds no feature helper and writes nothing for
                // it.
                label.Visibility = combo.Visibility = Visibility.Collapsed;
            }
            return featureHelper;
        }

        private void InitNUp() {
            InitFeatureCombo("JobNUpAllDocumentsContiguously", lblNUp, cboNUp);
        }

        private void InitBinding(bool initPreviewPage) {
            InitFeatureCombo("JobBindAllDocuments", lblBinding, cboBinding);
            if (initPreviewPage) UpdatePreview();
        }

        private void InitPageScaling(bool initPreviewPage) {
            InitFeatureCombo("PageScaling", lblPageScaling, cboPageScaling);
            if (initPreviewPage) UpdatePreview();
        }

        private void InitPoster() {
            InitFeatureCombo("PagePoster", lblPoster, cboPoster);
        }

        private void InitJobStorageMode() {
            lblPIN.Content = GPDStrings.LoadString(true, "IDS_PIN_TO_PRINT");
            lblPassword.Content = GPDStrings.LoadString(true, "IDS_PASSWORD");
            lblConfirm.Content = GPDStrings.LoadString(true, "IDS_CONFIRM_PASSWORD");
            // Without the feature the whole tab is hidden, and WriteTicketParameters then skips
            // the PIN and the password.
            if (InitFeatureCombo("JobStorage", lblJobStorageMode, cboJobStorageMode) == null)
                JobStorageTab.Visibility = Visibility.Collapsed;
        }

        /// <summary>Two-sided printing, from the ticket; the manual duplex link shows without a duplex unit.</summary>
        private void InitDuplex() {
            PrintSchemaFeatureHelper featureHelper = Feature("JobDuplexAllDocumentsContiguously");
            if (featureHelper == null) {
                lblPrintOnBothSides.Visibility = cboPrintOnBothSides.Visibility = txtManualDuplex.Visibility = Visibility.Collapsed;
                return;
            }
            lblPrintOnBothSides.Content = GPDStrings.LoadString(true, "IDS_PRINT_ON_BOTH_SIDES");
            cboPrintOnBothSides.Items.Clear();
            foreach (IPrintSchemaOption option in featureHelper.Options) {
                var c = new ComboBoxItem();
                c.Tag = option.Name;
                c.Content = option.DisplayName;
                // Options the device rules out are shown disabled and grey; SelectOption and
                // numofEnabledItems skip them.
                c.IsEnabled = option.Constrained != PrintSchemaConstrainedSetting.Device;
                c.Foreground = c.IsEnabled ? Brushes.Black : Brushes.Gray;
                cboPrintOnBothSides.Items.Add(c);
                // An item is selected only if its option is the same object as the helper's
                // SelectedOption.
                if (option == featureHelper.SelectedOption) cboPrintOnBothSides.SelectedItem = c;
            }
            // Depends on checkDuplexUnit having run first; otherwise the field still holds
            // "NotInstalled" and the link shows.
            if (duplexInstalled == "Installed") txtManualDuplex.Visibility = Visibility.Collapsed;
        }

        /// <summary>The queue's watermarks, and the one this user chose last.</summary>
        private void InitWatermarks(bool initPreviewPage) {
            lblWatermarks.Content = GPDStrings.LoadString(true, "IDS_WATERMARKS");
            cboWatermarks.Items.Clear();
            // The "None" entry has an empty name and always comes first, so it is the fallback
            // selection.
            cboWatermarks.Items.Add(new customComboItem("", GPDStrings.LoadString(false, "IDS_NONE")));
            foreach (XElement watermark in xlWatermarks.Elements("Watermark"))
                cboWatermarks.Items.Add(new customComboItem((string)watermark.Attribute("name"), (string)watermark.Attribute("name")));
            string chosen = "";
            try {
                chosen = userPropertyBag.GetString("Watermark");
            }
            catch {
                chosen = "";
            }
            // A missing property, an empty name or a watermark that no longer exists all select
            // "None".
            cboWatermarks.SelectedItem = cboWatermarks.Items.Cast<customComboItem>().FirstOrDefault(item => item.name == chosen) ?? cboWatermarks.Items[0];
            if (initPreviewPage) UpdatePreview();
        }

        private void cboWatermarks_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var item = cboWatermarks.SelectedItem as customComboItem;
            // "None", with its empty name, matches no named watermark, and the preview then clears
            // its watermark.
            XElement watermark = xlWatermarks.Elements("Watermark").FirstOrDefault(node => item != null && (string)node.Attribute("name") == item.name);
            if (watermark == null) {
                wmRect.Fill = null;
                return;
            }
            // The text attribute falls back to the watermark's name and is drawn light grey and
            // bold, stretched evenly to fill wmRect.
            wmRect.Fill = new VisualBrush(new TextBlock {
                Text = (string)watermark.Attribute("text") ?? item.name,
                Foreground = Brushes.LightGray,
                FontWeight = FontWeights.Bold
            }) { Stretch = Stretch.Uniform };
        }
        #endregion

        #region Preview
        private void SetPreviewVisible(object sender, RoutedEventArgs e) {
            SetPreviewVisibility(Visibility.Visible);
        }

        private void SetPreviewInvisible(object sender, RoutedEventArgs e) {
            SetPreviewVisibility(Visibility.Collapsed);
        }

        private void SetPreviewVisibility(Visibility visibility) {
            // No event is raised when the value does not change.
            if (previewVisibility == visibility) return;
            previewVisibility = visibility;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewVisibility"));
        }

        /// <summary>Height over width of the chosen paper, turned with the orientation.</summary>
        private double PageAspect() {
            // Letter proportions, 11 / 8.5 ≈ 1.294, are used when no size can be read.
            double aspect = 11.0 / 8.5;
            // A selected item that is not a ComboBoxItem, or a Tag that matches no option, keeps
            // the default ratio.
            var item = cboPageMediaSize.SelectedItem as ComboBoxItem;
            XElement size = item == null ? null :
                xlPageMediaSizeOptions.FirstOrDefault(node => node.Attribute("name").Value == getQName(item.Tag as string, psk));
            if (size != null) {
                XElement width = size.Elements(psf + "ScoredProperty").FirstOrDefault(node => node.Attribute("name").Value == getQName("MediaSizeWidth", psk));
                XElement height = size.Elements(psf + "ScoredProperty").FirstOrDefault(node => node.Attribute("name").Value == getQName("MediaSizeHeight", psk));
                double w, h;
                // For example, a width of 210000 and a height of 297000 give 1.414, and landscape
                // makes that 0.707. A zero width keeps the default, so there is no division by
                // zero.
                if (width != null && height != null && double.TryParse(width.Value, out w) && double.TryParse(height.Value, out h) && w > 0)
                    aspect = h / w;
            }
            return rdoLandscape.IsChecked == true ? 1.0 / aspect : aspect;
        }

        /// <summary>A booklet binding shows two pages of the sheet, anything else one.</summary>
        private void UpdatePreview() {
            var binding = cboBinding.SelectedItem as IPrintSchemaOption;
            // Any binding option whose name contains "Booklet", in any case, counts as a booklet.
            bool booklet = binding != null && binding.Name.IndexOf("Booklet", StringComparison.OrdinalIgnoreCase) >= 0;
            foreach (var page in bookletGrid.Children.OfType<Grid>()) {
                if (Grid.GetColumn(page) == 1) page.Visibility = booklet ? Visibility.Visible : Visibility.Collapsed;
                // Heights are set only once layout has given a page a width; until then the
                // SizeChanged handler sizes the grid.
                if (page.ActualWidth > 0) page.Height = page.ActualWidth * PageAspect();
            }
        }

        private void bookletGrid_SizeChanged(object sender, SizeChangedEventArgs e) {
            // For example, a new width of 300 with a ratio of 1.414 gives a height of about 424.
            if (e.WidthChanged) ((Grid)sender).Height = e.NewSize.Width * PageAspect();
        }

        /// <summary>
        /// With WmZoom the watermark grows with the page; with WmZoomClip it is cut at its box.
        /// </summary>
        private void wmRect_SizeChanged(object sender, SizeChangedEventArgs e) {
            // wmRect's RenderTransform must be a TransformGroup, or this cast throws.
            ScaleTransform scale = ((TransformGroup)wmRect.RenderTransform).Children.OfType<ScaleTransform>().FirstOrDefault();
            if (scale != null) {
                // For example, a grid 400 wide and a watermark 200 wide give a scale of 2; without
                // WmZoom, or before layout, the scale stays at 1.
                double factor = bWmZoom && wmRect.ActualWidth > 0 ? bookletGrid.ActualWidth / wmRect.ActualWidth : 1.0;
                scale.ScaleX = scale.ScaleY = factor;
            }
            // The clip follows each new size, so the clipped area always matches the current box.
            wmRect.Clip = bWmZoomClip ? new RectangleGeometry(new Rect(e.NewSize)) : null;
        }
        #endregion

        #region Special pages
        // Each special page feature, with its dialog's title.
        private static readonly string[,] SpecialPages = {
            {"DocumentCoverBack", "IDS_BACK_COVER"},
            {"DocumentBlankSheetException1", "IDS_INSERT_BLANK_OR_PRINTED_SHEETS"},
            {"DocumentMediaException1", "IDS_PRINT_PAGES_ON_DIFFERENT_PAPER"}
        };

        /// <summary>
        /// Only the special page features that the helpers offer are listed; with none, the label,
        /// list and button are hidden.
        /// </summary>
        private void InitlistSpecialPages() {
            lstSpecialPages.Items.Clear();
            for (int i = 0; i < SpecialPages.GetLength(0); i++) {
                string featureName = SpecialPages[i, 0];
                if (Feature(featureName) != null)
                    lstSpecialPages.Items.Add(new customComboItem(featureName, GPDStrings.LoadString(false, SpecialPages[i, 1])));
            }
            if (lstSpecialPages.Items.Count == 0)
                lblSpecialPages.Visibility = lstSpecialPages.Visibility = btnSetSpecialPages.Visibility = Visibility.Collapsed;
            else
                lstSpecialPages.SelectedIndex = 0;
        }

        /// <summary>The qualified option a special page feature's sub-feature selects in the ticket, or "".</summary>
        private string SubFeatureOption(string featureName, string subFeatureName) {
            // Goes from the ticket Feature "ns0000:DocumentCoverBack" to its nested Feature, such
            // as "ns0000:MediaSize", and returns that Feature's first Option name as written, with
            // its prefix.
            XElement feature = TicketFeature(xlTicket, featureName);
            XElement subFeature = feature == null ? null : TicketFeature(feature, subFeatureName);
            XElement option = subFeature?.Element(psf + "Option");
            return option == null ? "" : option.Attribute("name").Value;
        }

        /// <summary>A driver (ns0000) feature of a ticket, or a sub-feature of such a feature; null if none.</summary>
        private XElement TicketFeature(XElement ticket, string featureName) {
            // Matches only direct Feature children, which is why sub-features are found by calling
            // it again on the outer feature.
            return ticket.Elements(psf + "Feature").FirstOrDefault(node => node.Attribute("name").Value == getQName(featureName, mti));
        }

        private void InitSpecialPageVariables() {
            InsertsEmptyMediaSize = SubFeatureOption("DocumentBlankSheetException1", "MediaSize");
            InsertsEmptyMediaType = SubFeatureOption("DocumentBlankSheetException1", "MediaType");
            InsertsEmptyInputBin = SubFeatureOption("DocumentBlankSheetException1", "InputBin");
            InsertsEmptyExceptionUsage = SubFeatureOption("DocumentBlankSheetException1", "ExceptionUsage");
            InsertsPrintMediaSize = SubFeatureOption("DocumentMediaException1", "MediaSize");
            InsertsPrintMediaType = SubFeatureOption("DocumentMediaException1", "MediaType");
            InsertsPrintInputBin = SubFeatureOption("DocumentMediaException1", "InputBin");
            InsertsPrintExceptionUsage = SubFeatureOption("DocumentMediaException1", "ExceptionUsage");
            BackCoverMediaSize = SubFeatureOption("DocumentCoverBack", "MediaSize");
            BackCoverMediaType = SubFeatureOption("DocumentCoverBack", "MediaType");
            BackCoverInputBin = SubFeatureOption("DocumentCoverBack", "InputBin");
            // DocumentCoverFront is not one of the listed special pages, but its size is still
            // read here and written back by OK.
            FrontCoverMediaSize = SubFeatureOption("DocumentCoverFront", "MediaSize");
        }

        /// <summary>The page lists of the special pages, from the ticket's parameters; the host's ticket is kept for Cancel.</summary>
        private void LoadJobVars() {
            // The copy constructor makes a deep copy of xlTicket, so it must run before any dialog
            // or colour change alters the ticket.
            hostTicket = new XElement(xlTicket);
            InsertEmptyPagesList = TicketParameter("DocumentExceptionPages1");
            // A page list is the trimmed text of its ParameterInit, or "" when the ticket has
            // none.
            InsertPrintPagesList = TicketParameter("DocumentExceptionPages2");
        }

        private string TicketParameter(string name) {
            XElement parameter = xlTicket.Elements(psf + "ParameterInit").FirstOrDefault(node => node.Attribute("name").Value == getQName(name, mti));
            return parameter == null ? "" : parameter.Value.Trim();
        }

        private void btnSetSpecialPages_Click(object sender, RoutedEventArgs e) {
            var item = lstSpecialPages.SelectedItem as customComboItem;
            if (item == null) return;
            Window dialog;
            // Any item other than these two names opens InsertPrint, which is the
            // DocumentMediaException1 page.
            if (item.name == "DocumentCoverBack")
                dialog = new BackCover();
            else if (item.name == "DocumentBlankSheetException1")
                dialog = new InsertEmpty();
            else
                dialog = new InsertPrint();
            dialog.Owner = this;
            // If the dialog is cancelled, xlTicket's page lists stay as they were.
            if (dialog.ShowDialog() != true) return;
            // The dialogs read their page lists back from xlTicket.
            SetParameter(xlTicket, "DocumentExceptionPages1", InsertEmptyPagesList);
            SetParameter(xlTicket, "DocumentExceptionPages2", InsertPrintPagesList);
            SettingChanged();
        }
        #endregion

        #region Dialogs
        private void AboutButton_Click(object sender, RoutedEventArgs e) {
            new About { Owner = this }.ShowDialog();
        }

        private void btnColorSmartSettings_Click(object sender, RoutedEventArgs e) {
            new ColorSettings { Owner = this }.ShowDialog();
        }

        private void btnInkSettings_Click(object sender, RoutedEventArgs e) {
            new InkSettings { Owner = this }.ShowDialog();
        }

        private void btnCustomSizes_Click(object sender, RoutedEventArgs e) {
            new CustomSizes { Owner = this }.ShowDialog();
        }

        private void txtManualDuplex_MouseDown(object sender, MouseButtonEventArgs e) {
            new ManualDuplexInstruction { Owner = this }.ShowDialog();
        }

        private void txtManualDuplex_TouchDown(object sender, TouchEventArgs e) {
            new ManualDuplexInstruction { Owner = this }.ShowDialog();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e) {
            if (File.Exists(HtmlHelpFileName)) Process.Start(HtmlHelpFileName);
        }
        #endregion

        #region OK and Cancel
        private PrintSchemaFeatureHelper Feature(string featureName) {
            // Returns the first helper with that name, or null.
            return PrintSchemaHelperSource.Features.Find(node => node.FeatureName == featureName);
        }

        private void WriteOption(string featureName, IPrintSchemaOption option) {
            PrintSchemaFeatureHelper featureHelper = Feature(featureName);
            // With no feature or no option nothing is written, so an empty or hidden combo keeps
            // the ticket's choice.
            if (featureHelper != null && option != null) featureHelper.SelectedOption = option;
        }

        private void WriteOption(string featureName, Func<IPrintSchemaOption, bool> choose) {
            PrintSchemaFeatureHelper featureHelper = Feature(featureName);
            // With no matching option FirstOrDefault gives null, so nothing is written.
            if (featureHelper != null) WriteOption(featureName, featureHelper.Options.FirstOrDefault(choose));
        }

        /// <summary>The combo's item carries the option's name in its Tag.</summary>
        private void WriteComboItem(string featureName, ComboBox combo) {
            string name = OptionName(combo);
            // Hidden combos are skipped, so a feature the user cannot see keeps its ticket value.
            if (combo.Visibility == Visibility.Visible && name != null) WriteOption(featureName, option => option.Name == name);
        }

        /// <summary>A check box is on as the feature's second option and off as its first.</summary>
        private void WriteCheck(string featureName, CheckBox check) {
            PrintSchemaFeatureHelper featureHelper = Feature(featureName);
            // For example, with options [Off, On] a ticked box selects On. A feature needs at
            // least two options and a visible box, and an indeterminate box counts as off.
            if (featureHelper != null && featureHelper.Options.Count > 1 && check.Visibility == Visibility.Visible)
                featureHelper.SelectedOption = featureHelper.Options[check.IsChecked == true ? 1 : 0];
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            // Copies are clamped first, so that int.Parse later sees digits from 1 to MaxCopies.
            edCopies_LostFocus(edCopies, e);
            foreach (var pair in ComboBoxConversion.Values) {
                // Combo names are looked up in the window's name scope; a name that finds no
                // ComboBox is skipped.
                var combo = FindName(pair.Value) as ComboBox;
                if (combo != null) WriteComboItem(pair.Key, combo);
            }
            // The colour choice is written through its item tag, because its items are
            // ComboBoxItems rather than option objects.
            WriteComboItem("PageOutputColor", cboPrintInGrayscale);
            WriteOption("JobUserResolution", cboResolution.SelectedItem as IPrintSchemaOption);
            WriteOption("DocumentColorCorrection", cboColorSettings.SelectedItem as IPrintSchemaOption);
            WriteOption("DocumentRGBColor", cboRGBColor.SelectedItem as IPrintSchemaOption);
            WriteOption("JobStorageJobNameExist", cboJobNameExists.SelectedItem as IPrintSchemaOption);
            WriteOption("DocumentGlossLevel", cboGlossLevel.SelectedItem as IPrintSchemaOption);
            WriteOption("DocumentHybridRaster", cboPrintDataOptimization.SelectedItem as IPrintSchemaOption);
            WriteOption("DocumentTintTesting", cboTintTesting.SelectedItem as IPrintSchemaOption);
            WriteOption("DocumentRasterCompression", cboRasterCompression.SelectedItem as IPrintSchemaOption);
            WriteOption("JobNUpAllDocumentsContiguously", cboNUp.SelectedItem as IPrintSchemaOption);
            WriteOption("JobBindAllDocuments", cboBinding.SelectedItem as IPrintSchemaOption);
            WriteOption("PageScaling", cboPageScaling.SelectedItem as IPrintSchemaOption);
            WriteOption("PagePoster", cboPoster.SelectedItem as IPrintSchemaOption);
            WriteOption("JobStorage", cboJobStorageMode.SelectedItem as IPrintSchemaOption);

            WriteCheck("DocumentCollate", chkCollate);
            WriteCheck("PageBlackText", chkBlackText);
            WriteCheck("DocumentEconoMode", chkEconoMode);
            WriteCheck("DocumentMargins", chkEdgetoEdge);
            WriteCheck("DocumentHPEasyColor", chkEasyColor);
            WriteCheck("DocumentAltLetterheadMode", chkAltLetterheadMode);
            WriteOption("JobPageOrder", option => option.Name == (chkReverse.IsChecked == true ? "Reverse" : "Standard"));
            // Ticked selects the option named "Rotate180"; unticked selects the first option with
            // any other name.
            WriteOption("PageRotate180", option => (option.Name == "Rotate180") == (chkRotate180.IsChecked == true));
            // The first option whose lower-cased name contains the word wins, so the order of the
            // options decides between names that both contain it.
            WriteOption("PageOrientation", option => option.Name.ToLower().Contains(rdoPortrait.IsChecked == true ? "portrait" : "landscape"));
            // Underscores are removed from option names before they are compared with the typed
            // digits.
            if (edMaxSheetPerSet.Visibility == Visibility.Visible)
                WriteOption("DocumentPCMaxSheetsPerSet", option => option.Name.Replace("_", "") == edMaxSheetPerSet.Text);
            displayedPrintTicket.JobCopiesAllDocuments = int.Parse(edCopies.Text);
            // Must come after the feature writes, because it reloads the ticket they changed and
            // commits the result over it.
            WriteTicketParameters();

            // Saved without formatting as one string, the form that customSizeSupport parses back.
            userPropertyBag.SetString("CustomSizes", xlCustomSizes.ToString(SaveOptions.DisableFormatting));
            var watermark = cboWatermarks.SelectedItem as customComboItem;
            if (watermark != null) userPropertyBag.SetString("Watermark", watermark.name);

            // Setting DialogResult to true closes the window, and OnClosed then keeps the
            // committed ticket.
            DialogResult = true;
        }

        /// <summary>The special pages' sub-features and page lists, and the job storage PIN or password.</summary>
        private void WriteTicketParameters() {
            XElement ticket;
            using (var stream = displayedPrintTicket.GetReadStream()) {
                // Loads the ticket after the helpers have written into it, so the XML changes
                // below build on those choices.
                ticket = XElement.Load(stream);
            }
            SetSubFeatureOption(ticket, "DocumentBlankSheetException1", "MediaSize", InsertsEmptyMediaSize);
            SetSubFeatureOption(ticket, "DocumentBlankSheetException1", "MediaType", InsertsEmptyMediaType);
            SetSubFeatureOption(ticket, "DocumentBlankSheetException1", "InputBin", InsertsEmptyInputBin);
            SetSubFeatureOption(ticket, "DocumentBlankSheetException1", "ExceptionUsage", InsertsEmptyExceptionUsage);
            SetParameter(ticket, "DocumentExceptionPages1", InsertEmptyPagesList);
            SetSubFeatureOption(ticket, "DocumentMediaException1", "MediaSize", InsertsPrintMediaSize);
            SetSubFeatureOption(ticket, "DocumentMediaException1", "MediaType", InsertsPrintMediaType);
            SetSubFeatureOption(ticket, "DocumentMediaException1", "InputBin", InsertsPrintInputBin);
            SetSubFeatureOption(ticket, "DocumentMediaException1", "ExceptionUsage", InsertsPrintExceptionUsage);
            SetParameter(ticket, "DocumentExceptionPages2", InsertPrintPagesList);
            SetSubFeatureOption(ticket, "DocumentCoverBack", "MediaSize", BackCoverMediaSize);
            SetSubFeatureOption(ticket, "DocumentCoverBack", "MediaType", BackCoverMediaType);
            SetSubFeatureOption(ticket, "DocumentCoverBack", "InputBin", BackCoverInputBin);
            SetSubFeatureOption(ticket, "DocumentCoverFront", "MediaSize", FrontCoverMediaSize);
            // The PIN and password are written only while the job storage tab is shown.
            if (JobStorageTab.Visibility == Visibility.Visible) {
                SetParameter(ticket, "JobStoragePIN", edPIN.Password);
                SetParameter(ticket, "JobStoragePassword", passwordVault.ToString());
            }
            CommitTicket(ticket);
        }

        private void CommitTicket(XElement ticket) {
            using (var stream = new MemoryStream()) {
                ticket.Save(stream);
                // The stream is rewound after saving, because otherwise the commit would read from
                // its end and get nothing.
                stream.Position = 0;
                displayedPrintTicket.CommitStream(stream);
            }
        }

        private void SetSubFeatureOption(XElement ticket, string featureName, string subFeatureName, string option) {
            XElement feature = TicketFeature(ticket, featureName);
            // An empty option leaves the sub-feature alone, and an outer feature the ticket lacks
            // is never created.
            if (feature == null || option == "") return;
            XElement subFeature = TicketFeature(feature, subFeatureName);
            if (subFeature == null) {
                // A missing sub-feature is created, named with the driver's prefix, as the last
                // child of its feature.
                subFeature = new XElement(psf + "Feature", new XAttribute("name", getQName(subFeatureName, mti)));
                feature.Add(subFeature);
            }
            subFeature.Elements(psf + "Option").Remove();
            // Every earlier Option is removed, so the sub-feature holds exactly one, placed first.
            subFeature.AddFirst(new XElement(psf + "Option", new XAttribute("name", option)));
        }

        /// <summary>Sets a string parameter of the ticket; an empty value removes it.</summary>
        private void SetParameter(XElement ticket, string name, string value) {
            // All parameters of that name are removed first, so setting a value never leaves
            // duplicates.
            ticket.Elements(psf + "ParameterInit").Where(node => node.Attribute("name").Value == getQName(name, mti)).Remove();
            if (value == "") return;
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            ticket.Add(new XElement(psf + "ParameterInit", new XAttribute("name", getQName(name, mti)),
                new XElement(psf + "Value", new XAttribute(xsi + "type", getQName("string", "http://www.w3.org/2001/XMLSchema")), value)));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the window; OnClosed then restores the ticket.
            DialogResult = false;
        }

        /// <summary>
        /// The dialogs write their choices into the ticket at once; unless OK closed the window, the
        /// ticket goes back to what the host passed in.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            // Cancel, the title bar's close and any other close leave DialogResult false or null,
            // so the host's ticket is committed back.
            if (DialogResult != true && hostTicket != null) CommitTicket(hostTicket);
            base.OnClosed(e);
        }
        #endregion
    }
}
