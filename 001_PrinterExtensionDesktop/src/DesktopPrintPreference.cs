/*
 * Fills a printing-preferences window from the print ticket, its capabilities, the driver property
 * bag and the queue's property bag that arrive in the event arguments. The ticket and capabilities
 * are parsed into XML, and a PrintSchemaHelper is built from the ticket's top-level feature names.
 * Each feature is then looked up in that helper; when found, its label gets a localized string
 * from GPDStrings, its combo box or check box is filled, options the device or configuration rules
 * out are greyed and collapsed, and the ticket's current choice is selected. Then a chain of Init
 * helpers runs, the remaining event handlers are attached and feature names are mapped to combo
 * box names. Where a handler is attached before or after a control's first value is set decides
 * whether that handler fires during setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Linq;
using Monotype.PrinterExtension;
using Monotype.PrinterExtension.Helpers;
using Monotype.PrinterExtension.Types;


namespace PrinterExtensionDesktop {
    /// <summary>
    ///   Interaction logic for DesktopPrintPreference.xaml
    /// </summary>
    public partial class DesktopPrintPreference : INotifyPropertyChanged {

        /// <summary>
        /// Writes straight to the window's named controls, so it must run after they exist. The
        /// capabilities must contain PageMediaSize, JobInputBin and PageMediaType, because their
        /// option lists are read without a null check. Most feature blocks also dereference
        /// SelectedOption directly, so a ticket feature with no selected option throws.
        /// </summary>
        public void Initialize(PrinterExtensionEventArgs eventArgs) {
            // A fresh buffer is created on every call. The 100 is only its starting capacity, and
            // the buffer grows past it if needed.
            passwordVault = new StringBuilder(100);
            // Holds "laser" unless the property bag supplies EngineType. The engine check near the
            // end uses this value to choose between hiding the ink and color-lock controls or
            // showing them.
            string engineName = "laser";
            // Records the name of the culture active when the window opens, for example "en-US".
            defaultLocaleName = CultureInfo.CurrentCulture.Name;
            CultureInfo cur_culture = CultureInfo.CurrentCulture;

            // The chained assignment sets all five grids to Visible in one statement.
            ShortCutsGrid.Visibility = PaperGrid.Visibility = EffectGrid.Visibility = FinishingGrid.Visibility =
             JobStorageGrid.Visibility = Visibility.Visible;

            // Makes this instance the binding source, so XAML bindings resolve against its
            // properties and its PropertyChanged notifications.
            DataContext = this;
            printerExtensionEventArgs = eventArgs;

            PrinterQueue = eventArgs.Queue;
            DriverPropertyBag = eventArgs.DriverProperties;
            // Each read has its own try/catch, so a failure on one key, such as a missing key,
            // only resets that flag to false and the other reads still run.
            if (DriverPropertyBag != null) {
                try {
                    bWmZoom = DriverPropertyBag.GetBool("XpsFilterConfig.WmZoom");
                }
                catch {
                    bWmZoom = false;
                }
                try {
                    bWmZoomClip = DriverPropertyBag.GetBool("XpsFilterConfig.WmZoomClip");
                }
                catch {
                    bWmZoomClip = false;
                }
            }
            // EngineType falls back to "laser" when the read throws. When there is no property
            // bag, the default set at the top stays.
            if (DriverPropertyBag != null) {
                try {
                    engineName = DriverPropertyBag.GetString("EngineType");
                }
                catch {
                    engineName = "laser";
                }
            }
                        // The fallback of 9999 applies only when the read throws. When
                        // DriverPropertyBag is null, MaxCopies keeps whatever value it already
                        // had.
                        if (DriverPropertyBag != null) {
            try {
                MaxCopies = DriverPropertyBag.GetInt("MaxCopies");
            }
            catch {
                MaxCopies = 9999;
            }
            }

            // XElement.Load reads the whole stream, so the stream can be disposed as soon as the
            // using block ends.
            displayedPrintTicket = eventArgs.Ticket;
            using (var mem = displayedPrintTicket.GetReadStream()) {
                xlTicket = XElement.Load(mem);
            }

            // Runs before the first query that builds names from psf and psk.
            InitNamespacePrefix();
            // Only the capabilities document supplies the full option lists. The ticket carries
            // only the current choice for each feature.
            using (var mem = displayedPrintTicket.GetCapabilities().GetReadStream()) {
                xlCaps = XElement.Load(mem);
                // Matches the Feature whose name attribute equals the qualified name, for example
                // the "PageMediaSize" name qualified with the psk prefix. The option order kept in
                // the list matters, because later loops pair each node with featureHelper.Options
                // by position.
                XElement pageMediaSize = xlCaps.Elements(psf + "Feature").
                    FirstOrDefault(
                        node => node.Attribute("name").Value == getQName("PageMediaSize", psk));
                xlPageMediaSizeOptions = pageMediaSize.Elements(psf + "Option").ToList();

                XElement jobInputBin = xlCaps.Elements(psf + "Feature").
                    FirstOrDefault(
                        node => node.Attribute("name").Value == getQName("JobInputBin", psk));
                xlJobInputBinOptions = jobInputBin.Elements(psf + "Option").ToList();

                XElement pageMediaType = xlCaps.Elements(psf + "Feature").
                    FirstOrDefault(
                        node => node.Attribute("name").Value == getQName("PageMediaType", psk));
                xlPageMediaTypeOptions = pageMediaType.Elements(psf + "Option").ToList();
            }

            // Gets the capabilities before any LoadString call below, all of which depend on it.
            GPDStrings.Init(xlCaps);
            // Takes only the Feature elements directly under the ticket root, so sub-features
            // nested inside other features are not included.
            var featureList = from c in xlTicket.Elements(psf + "Feature")
                              where c.Parent == xlTicket
                              select c;

            // Turns the query into an array once, so the count and the loop below do not run the
            // query twice.
            var featureArray = featureList as XElement[] ?? featureList.ToArray();
            // Sized to all top-level features. Named features fill the slots from the front in
            // document order.
            var featureNames = new string[featureArray.Count()];
            var index = 0;
            foreach (var el in featureArray) {
                if (el.Attribute("name") != null) {
                    var qualifiedName = el.Attribute("name").Value;
                    // This keeps the text after the first colon. "psk:PageMediaSize" becomes
                    // "PageMediaSize". A name with no colon is kept whole, because IndexOf returns
                    // -1 and the substring starts at 0. Unnamed features leave null slots at the
                    // end of featureNames.
                    var featureName = qualifiedName.Substring(qualifiedName.IndexOf(":", StringComparison.Ordinal) + 1);
                    featureNames[index] = featureName;
                    index++;
                }
            }

            // load UserProperty Bag 
            userPropertyBag = eventArgs.UserProperties;

            // Every feature block below searches this helper's Features list by FeatureName, and
            // Find returns null when the name is absent.
            PrintSchemaHelperSource =
                        new PrintSchemaHelper(displayedPrintTicket,
                                              featureNames);

            // ppb is the queue's property bag. It is separate from the driver bag and is used for
            // the driver version, watermarks and finishing configuration.
            IPrinterPropertyBag ppb = PrinterQueue.GetProperties();
            queueFileName = PrinterQueue.Name;
            // Replaces backslash, slash, comma and colon with underscores so the queue name can be
            // used as a file name. For example, "\\srv\Q:1" becomes "__srv_Q_1".
            queueFileName = queueFileName.Replace(@"\", "_");
            queueFileName = queueFileName.Replace(@"/", "_");
            queueFileName = queueFileName.Replace(@",", "_");
            queueFileName = queueFileName.Replace(@":", "_");
            // For a DriverVersion of "2.1" the suffix is ".2.1.xml". If the version cannot be
            // read, it is just ".xml".
            try {
                settingsSuffix = "." + ppb.GetString("DriverVersion") + ".xml";
            }
            catch {
                settingsSuffix = ".xml";
            }

            // Check for Administrative Rights
            IsUserAdministrator = false;
            // The result decides whether Save As is enabled for shortcuts further down.
            IsUserAdministrator = HasAuthority(PrinterQueue.Name);
            // If the Watermarks property cannot be read or does not parse as XML, the catch
            // installs an empty Watermarks root, so later watermark code always has an element to
            // work with.
            try {
                var s = ppb.GetString("Watermarks");
                // Order matters: "&quot;" becomes a double quote before "&dquot;" becomes
                // "&quot;". Reversed, the "&quot;" made by the second step would then turn into a
                // quote. For example, stored &dquot; must end as &quot;, not as a quote.
                s = s.Replace("&quot;", @"""");
                s = s.Replace("&dquot;", "&quot;");
                // These two replacements run after the quote handling, turning "`$" into "$" and
                // "&bquot;" into a backtick.
                s = s.Replace("`$", "$");
                s = s.Replace("&bquot;", "`");
                xlWatermarks = XElement.Parse(s);
            }
            catch {
                xlWatermarks = XElement.Parse("<Watermarks/>");
            }
            // These calls run before the feature blocks that compare PCVersion and read
            // duplexInstalled.
            InitSettings();
            checkDuplexUnit();
            getPCVersion();

            // Compares the runtime type name as a string. Any other transform on wmRect is
            // replaced by a group holding a single ScaleTransform, so code that later treats the
            // transform as a group finds one.
            if (wmRect.RenderTransform.GetType().Name != "TransformGroup") {
                var tg = new TransformGroup();
                var st = new ScaleTransform();
                tg.Children.Add(st);
                wmRect.RenderTransform = tg;
            }

            // The name test matches only the exact Grid type, not subclasses. Each direct Grid
            // child of bookletGrid gets the same size handler.
            foreach (var thisChild in bookletGrid.Children) {
                if (thisChild.GetType().Name == "Grid") {
                    var g = thisChild as Grid;
                    g.SizeChanged += bookletGrid_SizeChanged;
                }
            }
            wmRect.SizeChanged += wmRect_SizeChanged;
            // The TextChanged handler is attached only near the end, so setting the initial copy
            // count here does not trigger it.
            edCopies.Text = displayedPrintTicket.JobCopiesAllDocuments.ToString();

            edCopies.PreviewTextInput += edCopies_PreviewTextInput;
            edCopies.KeyDown += edCopies_KeyDown;
            edCopies.LostFocus += edCopies_LostFocus;

            // A single variable is reused for every feature lookup. Each block tests it for null
            // first, because Find returns null when the ticket lacks that feature.
            PrintSchemaFeatureHelper featureHelper;
            featureHelper =
                    PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "JobPageOrder");
            if (featureHelper != null) {
                chkReverse.Content = GPDStrings.LoadString(false, "IDS_REVERSE_PAGE_ORDER");
                // The box is checked only when the selected option's name is exactly "Reverse".
                chkReverse.IsChecked = ((featureHelper.SelectedOption.Name == "Reverse") ? true : false);
            }
            featureHelper =
                PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageMediaSize");
            // Custom sizes are skipped. count advances only for non-custom nodes, so
            // Options[count] pairs the nth non-custom capability option with the nth helper
            // option, and the helper must list those sizes in the same order.
            if (featureHelper != null) {
                PageMediaSizeFeature = featureHelper;
                lblMediaSize.Content = GPDStrings.LoadString(true, "IDS_PAGE_SIZE_COL_HK");

                int count = 0;
                int intFind = 0;
                string strSelected;
                // With no selected option, the default is Letter when IsMetrics is false and ISOA4
                // otherwise, both qualified with psk.
                if (featureHelper.SelectedOption != null) {
                    strSelected =
                            getQName(featureHelper.SelectedOption.Name,
                                     featureHelper.SelectedOption.XmlNamespace);
                } else {
                    if (!IsMetrics()) strSelected = getQName("NorthAmericaLetter", psk);
                    else strSelected = getQName("ISOA4", psk);
                }
                cboPageMediaSize.Tag = GPDStrings.LoadString(false, "IDS_PAGE_SIZE_COL_HK");
                cboPageMediaSize.Items.Clear();
                foreach (XElement node in xlPageMediaSizeOptions) {
                    var c = new ComboBoxItem();
                    if (node.Attribute("name").Value != getQName("CustomMediaSize", psk)) {
                        c.Tag = featureHelper.Options[count].Name;
                        var opt = "";
                        try {
                            // The driver bag may hold a label under "psk:" plus the option name,
                            // for example "psk:ISOA4". A read failure or an empty value falls
                            // through to the capabilities' DisplayName.
                            opt = DriverPropertyBag.GetString("psk:" + c.Tag);
                        }
                        catch {
                            opt = "";
                        }
                        if (opt != "") {
                            if (opt.Contains("string:")) // for string prefix  ex)string:Letter(11 x 17 in ) in validateConflict.xml 
                            {
                                // Keeps the text after the first colon, so "string:Letter" becomes
                                // "Letter". Any other non-empty value is treated as a string id
                                // for GPDStrings.
                                int intPos = opt.IndexOf(':');
                                c.Content = opt.Substring(intPos + 1);
                            } else
                                c.Content = GPDStrings.LoadString(false, opt);
                        } else {
                            // Every option node needs a DisplayName property, because .Value is
                            // read from the FirstOrDefault result with no null check.
                            c.Content =
                                    node.Elements(psf + "Property").
                                        FirstOrDefault(
                                            node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                        Value;
                        }
                        c.Foreground = Brushes.Black;
                        c.IsEnabled = true;
                        cboPageMediaSize.Items.Add(c);
                        // Records the combo position, not the node position. If no node matches,
                        // intFind stays 0 and the first item is selected.
                        if (node.Attribute("name").Value == strSelected) intFind = cboPageMediaSize.Items.Count - 1;
                        count++;
                    }
                }
                // The handler is attached before SelectedIndex is set, so the initial selection
                // raises it once during setup.
                cboPageMediaSize.SelectionChanged += cboPageMediaSize_SelectionChanged;
                cboPageMediaSize.SelectedIndex = intFind;
            }
            // The same list is built again for cboSCPageMediaSize, because a ComboBoxItem can have
            // only one parent and cannot be shared between two combo boxes.
            if (featureHelper != null) {
                PageMediaSizeFeature = featureHelper;
                lblSCMediaSize.Content = GPDStrings.LoadString(true, "IDS_PAGE_SIZE_COL_HK");
                int count = 0;
                int intFind = 0;
                string strSelected;
                if (featureHelper.SelectedOption != null) {
                    strSelected =
                            getQName(featureHelper.SelectedOption.Name,
                                     featureHelper.SelectedOption.XmlNamespace);
                } else {
                    if (!IsMetrics()) strSelected = getQName("NorthAmericaLetter", psk);
                    else strSelected = getQName("ISOA4", psk);
                }

                // Unlike the first list, cboSCPageMediaSize is not cleared before items are added.
                foreach (XElement node in xlPageMediaSizeOptions) {
                    if (node.Attribute("name").Value != getQName("CustomMediaSize", psk)) {
                        var c = new ComboBoxItem();
                        c.Tag = featureHelper.Options[count].Name;
                        var opt = "";
                        try {
                            opt = DriverPropertyBag.GetString("psk:" + c.Tag);
                        }
                        catch {
                            opt = "";
                        }
                        if (opt != "") {
                            if (opt.Contains("string:")) // for string prefix  ex)string:Letter(11 x 17 in ) in validateConflict.xml 
                            {
                                int intPos = opt.IndexOf(':');
                                c.Content = opt.Substring(intPos + 1);
                            } else
                                c.Content = GPDStrings.LoadString(false, opt);
                        } else {
                            c.Content =
                                    node.Elements(psf + "Property").
                                        FirstOrDefault(
                                            node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                        Value;
                        }
                        c.Foreground = Brushes.Black;
                        c.IsEnabled = true;
                        cboSCPageMediaSize.Items.Add(c);
                        if (node.Attribute("name").Value == strSelected) intFind = cboSCPageMediaSize.Items.Count - 1;
                        count++;
                    }
                }
                // Here too the handler goes on before the selection is set, so it fires once
                // during setup.
                cboSCPageMediaSize.SelectionChanged += cboSCPageMediaSize_SelectionChanged;
                cboSCPageMediaSize.SelectedIndex = intFind;
            }
            featureHelper =
                PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageMediaType");
            if (featureHelper != null) {
                lblPaperType.Content = GPDStrings.LoadString(true, "IDS_PAPER_TYPE_COL_HK");

                int count = 0;
                int intFind = 0;
                string strSelected;

                // Unlike the size block, there is no fallback here: a null SelectedOption throws.
                strSelected =
                        getQName(featureHelper.SelectedOption.Name,
                                 featureHelper.SelectedOption.XmlNamespace);
                cboPageMediaType.Tag = GPDStrings.LoadString(false, "IDS_PAPER_TYPE_COL_HK");
                cboPageMediaType.Items.Clear();
                // Paper types keep every capability option, custom or not, so count and the node
                // index stay equal throughout.
                foreach (XElement node in xlPageMediaTypeOptions) {
                    var c = new ComboBoxItem();
                    c.Tag = featureHelper.Options[count].Name;
                    c.Content =
                            node.Elements(psf + "Property").
                                FirstOrDefault(
                                    node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                Value;
                    c.Foreground = Brushes.Black;
                    c.IsEnabled = true;
                    cboPageMediaType.Items.Add(c);
                    if (node.Attribute("name").Value == strSelected) intFind = cboPageMediaType.Items.Count - 1;
                    count++;
                }
                // The selection is set before the handler is attached, so setting up the paper
                // type raises no event.
                cboPageMediaType.SelectedIndex = intFind;
                cboPageMediaType.SelectionChanged += cboPageMediaType_SelectionChanged;
            } else {
                lblPaperType.Visibility = Visibility.Collapsed;
                cboPageMediaType.Visibility = Visibility.Collapsed;
            }
            // featureHelper still holds the PageMediaType result, so this second block runs in
            // exactly the same cases as the first.
            if (featureHelper != null) {
                lblSCPaperType.Content = GPDStrings.LoadString(true, "IDS_PAPER_TYPE_COL_HK");

                int count = 0;
                int intFind = 0;
                string strSelected;

                strSelected =
                        getQName(featureHelper.SelectedOption.Name,
                                 featureHelper.SelectedOption.XmlNamespace);
                cboSCPageMediaType.Items.Clear();
                foreach (XElement node in xlPageMediaTypeOptions) {
                    var c = new ComboBoxItem();
                    c.Tag = featureHelper.Options[count].Name;
                    c.Content =
                            node.Elements(psf + "Property").
                                FirstOrDefault(
                                    node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                Value;
                    c.Foreground = Brushes.Black;
                    c.IsEnabled = true;
                    cboSCPageMediaType.Items.Add(c);
                    if (node.Attribute("name").Value == strSelected) intFind = cboSCPageMediaType.Items.Count - 1;
                    count++;
                }
                cboSCPageMediaType.SelectedIndex = intFind;
                cboSCPageMediaType.SelectionChanged += cboSCPageMediaType_SelectionChanged;
            } else {
                lblSCPaperType.Visibility = Visibility.Collapsed;
                cboSCPageMediaType.Visibility = Visibility.Collapsed;
            }
            // For input trays, options are enabled only when they are not device-constrained and
            // are not AutoSelect. Disabled items are still added, collapsed, so item positions
            // keep matching Options positions.
            featureHelper =
                    PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "JobInputBin");
            if (featureHelper != null) {
                lblInputBin.Content = GPDStrings.LoadString(true, "IDS_PAPER_SOURCE_COL_HK");
                int count = 0;
                int intFind = 0;
                string strSelected;
                PrintSchemaConstrainedSetting opt;

                strSelected =
                        getQName(featureHelper.SelectedOption.Name,
                                 featureHelper.SelectedOption.XmlNamespace);

                cboDocumentInputBin.Tag = GPDStrings.LoadString(false, "IDS_PAPER_SOURCE_COL_HK");
                cboDocumentInputBin.Items.Clear();
                foreach (XElement node in xlJobInputBinOptions) {
                    var c = new ComboBoxItem();
                    opt = featureHelper.Options[count].Constrained;
                    c.Tag = featureHelper.Options[count].Name;
                    c.Content =
                           node.Elements(psf + "Property").
                               FirstOrDefault(
                                   node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                               Value;
                    if (opt != PrintSchemaConstrainedSetting.Device && c.Tag.ToString() != "AutoSelect") {
                        c.Foreground = Brushes.Black;
                        c.IsEnabled = true;
                    } else if (c.Tag.ToString() == "AutoSelect") {
                        c.Foreground = Brushes.Gray;
                        c.IsEnabled = false;
                        c.Visibility = Visibility.Collapsed;
                        cboDocumentInputBin.Items.Add(c);
                        intFind = cboDocumentInputBin.Items.Count;
                        count++;
                        continue;
                    } else {
                        c.Foreground = Brushes.Gray;
                        c.IsEnabled = false;
                        c.Visibility = Visibility.Collapsed;
                    }
                    cboDocumentInputBin.Items.Add(c);
                    if (node.Attribute("name").Value == strSelected) intFind = cboDocumentInputBin.Items.Count - 1;
                    count++;
                }
                cboDocumentInputBin.SelectedIndex = intFind;
                // If the ticket's choice points at a disabled tray, the selection falls back to
                // index 0. For example, a device-constrained tray selected in the ticket ends up
                // showing the first item.
                if (cboDocumentInputBin.SelectedItem is ComboBoxItem && !(cboDocumentInputBin.SelectedItem as ComboBoxItem).IsEnabled) cboDocumentInputBin.SelectedIndex = 0;
                // The handler is attached after the selection and its fallback, so neither raises
                // it.
                cboDocumentInputBin.SelectionChanged += cboDocumentInputBin_SelectionChanged;
                //group
                lblSCInputBin.Content = GPDStrings.LoadString(true, "IDS_PAPER_SOURCE_COL_HK");
                // count and intFind are reset, because the second tray list walks the same options
                // again from the start.
                count = 0;
                intFind = 0;

                strSelected =
                        getQName(featureHelper.SelectedOption.Name,
                                 featureHelper.SelectedOption.XmlNamespace);
                cboSCDocumentInputBin.Items.Clear();
                foreach (XElement node in xlJobInputBinOptions) {
                    var c = new ComboBoxItem();
                    opt = featureHelper.Options[count].Constrained;
                    c.Tag = featureHelper.Options[count].Name;

                    c.Content =
                           node.Elements(psf + "Property").
                               FirstOrDefault(
                                   node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                               Value;
                    if (opt != PrintSchemaConstrainedSetting.Device && c.Tag.ToString() != "AutoSelect") {
                        c.Foreground = Brushes.Black;
                        c.IsEnabled = true;
                    } else if (c.Tag.ToString() == "AutoSelect") {
                        c.Foreground = Brushes.Gray;
                        c.IsEnabled = false;
                        c.Visibility = Visibility.Collapsed;
                        cboSCDocumentInputBin.Items.Add(c);
                        intFind = cboSCDocumentInputBin.Items.Count;
                        count++;
                        continue;
                    } else {
                        c.Foreground = Brushes.Gray;
                        c.IsEnabled = false;
                        c.Visibility = Visibility.Collapsed;
                    }
                    cboSCDocumentInputBin.Items.Add(c);
                    if (node.Attribute("name").Value == strSelected) intFind = cboSCDocumentInputBin.Items.Count - 1;
                    count++;
                }
                cboSCDocumentInputBin.SelectedIndex = intFind;
                if (cboSCDocumentInputBin.SelectedItem is ComboBoxItem && !(cboSCDocumentInputBin.SelectedItem as ComboBoxItem).IsEnabled) cboSCDocumentInputBin.SelectedIndex = 0;
                cboSCDocumentInputBin.SelectionChanged += cboSCDocumentInputBin_SelectionChanged;
            }

            // Runs after the size and tray lists are filled.
            customSizeSupport();
            featureHelper =
                    PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageOrientation");
            if (featureHelper != null) {
                groupOrientationTextBlock.Text = removeAmpersand(false, featureHelper.DisplayName);
                rdoPortrait.Content = GPDStrings.LoadString(false, "IDS_PORTRAIT_HK");
                rdoLandscape.Content = GPDStrings.LoadString(false, "IDS_LANDSCAPE_HK");
                // The test is case-insensitive and matches a substring, so any option name
                // containing "portrait", for example "ReversePortrait", checks Portrait, and every
                // other name checks Landscape.
                if (featureHelper.SelectedOption.Name.ToLower().Contains("portrait"))
                    rdoPortrait.IsChecked = true;
                else
                    rdoLandscape.IsChecked = true;
            }
            // Quality Control (DPI Setting)
            featureHelper =
                        PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "JobUserResolution");
            if (featureHelper != null) {
                groupPrintQuality.Header = GPDStrings.LoadString(false, "IDS_PRINT_QUALITY");
                // The combo binds directly to the option objects, so SelectedItem must be the same
                // object the helper reports as selected. With fewer than two options the combo is
                // disabled.
                cboResolution.ItemsSource = featureHelper.Options;
                cboResolution.SelectedItem = featureHelper.SelectedOption;
                if (!(cboResolution.Items.Count > 1)) cboResolution.IsEnabled = false;
            } else {
                groupPrintQuality.Visibility = cboResolution.Visibility = Visibility.Collapsed;
            }
            // These handlers are attached before the grayscale lists are filled below, so setting
            // SelectedItem and SelectedIndex there raises them.
            cboPrintInGrayscale.SelectionChanged += cboPrintInGrayscale_SelectionChanged;
            cboSCPrintInGrayscale.SelectionChanged += cboSCPrintInGrayscale_SelectionChanged;
            cboColorSettings.SelectionChanged += cboColorCorrection_SelectionChanged;
            groupColorOptions.Header = GPDStrings.LoadString(false, "IDS_GB_COLOR");
            btnColorSmartSettings.Content = GPDStrings.LoadString(true, "IDS_SETTINGS_Q206");
            btnColorSmartSettings.Click += btnColorSmartSettings_Click;

            featureHelper =
                PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentColorCorrection");
            if (featureHelper != null) {
                cboColorSettings.ItemsSource = featureHelper.Options;
                cboColorSettings.SelectedItem = featureHelper.SelectedOption;
            } else {
                cboColorSettings.Visibility = btnColorSmartSettings.Visibility = Visibility.Collapsed;
            }

            lblPrintInGrayscale.Content = GPDStrings.LoadString(true, "IDS_PRINT_IN_GRAYSCALE_WITHOUT_HK");
            lblSCPrintInGrayScale.Content = GPDStrings.LoadString(true, "IDS_PRINT_IN_GRAYSCALE_WITHOUT_HK");
            // ispcenabled is true only when the selected option is named "On". The folding and
            // max-sheets blocks read it later.
            featureHelper =
                PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentPCEnable");
            if (featureHelper != null) {
                ispcenabled = (featureHelper.SelectedOption.Name == "On");
            }
            featureHelper =
                PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageOutputColor");
            // Labels depend on the number of options. With three, Color is labelled Off,
            // Monochrome gets a black-only string, and any other option gets a high-quality gray
            // string. With two, a Grayscale name also gets the gray string and any other name gets
            // On. With any other count, only the first option is shown, under its own DisplayName.
            if (featureHelper != null) {
                List<IPrintSchemaOption> options = featureHelper.Options;

                cboSCPrintInGrayscale.Items.Clear();
                cboPrintInGrayscale.Items.Clear();
                if (options.Count == 3) {
                    for (int i = 0; i < options.Count; i++) {
                        var c = new ComboBoxItem();
                        var c1 = new ComboBoxItem();
                        c1.Tag =
                            c.Tag = featureHelper.Options[i].Name;
                        if (c.Tag.ToString() == "Color")
                            c1.Content = c.Content = GPDStrings.LoadString(false, "IDS_OFF");
                        else if (c.Tag.ToString() == "Monochrome")
                            c1.Content = c.Content = GPDStrings.LoadString(false, "IDS_HP_PC_BLACK_ONLY");
                        else
                            c1.Content = c.Content = GPDStrings.LoadString(false, "IDS_HP_PC_HIGH_QUALITY_GRAY");
                        cboPrintInGrayscale.Items.Add(c);
                        cboSCPrintInGrayscale.Items.Add(c1);

                        // Only the second list is matched against the ticket here. The first list
                        // copies that position afterwards.
                        if (featureHelper.SelectedOption.Name == featureHelper.Options[i].Name)
                            cboSCPrintInGrayscale.SelectedItem = c1;
                    }
                } else if (options.Count == 2) {
                    for (int i = 0; i < options.Count; i++) {
                        var c = new ComboBoxItem();
                        var c1 = new ComboBoxItem();
                        c1.Tag = c.Tag = featureHelper.Options[i].Name;
                        if (c.Tag.ToString() == "Color")
                            c1.Content = c.Content = GPDStrings.LoadString(false, "IDS_OFF");
                        else if (c.Tag.ToString() == "Monochrome")
                            c1.Content = c.Content = GPDStrings.LoadString(false, "IDS_HP_PC_BLACK_ONLY");
                        else if (c.Tag.ToString() == "Grayscale")
                            c1.Content = c.Content = GPDStrings.LoadString(false, "IDS_HP_PC_HIGH_QUALITY_GRAY");
                        else
                            c1.Content = c.Content = GPDStrings.LoadString(false, "IDS_ON");
                        cboPrintInGrayscale.Items.Add(c);
                        cboSCPrintInGrayscale.Items.Add(c1);

                        if (featureHelper.SelectedOption.Name == featureHelper.Options[i].Name)
                            cboSCPrintInGrayscale.SelectedItem = c1;
                    }
                } else {
                    var c = new ComboBoxItem();
                    var c1 = new ComboBoxItem();
                    c1.Tag = c.Tag = featureHelper.Options[0].Name;
                    c1.Content = c.Content = featureHelper.Options[0].DisplayName;
                    cboPrintInGrayscale.Items.Add(c);
                    cboSCPrintInGrayscale.Items.Add(c1);
                    cboSCPrintInGrayscale.SelectedItem = c1;
                }
                // Both lists are filled in the same order, so the same index points at the same
                // option. If nothing matched, -1 carries over and both lists are left with no
                // selection.
                cboPrintInGrayscale.SelectedIndex = cboSCPrintInGrayscale.SelectedIndex;
                // IsColorMode becomes true only when some option is named "Color". When it is
                // false, the Color tab is hidden near the end.
                IsColorMode = false;
                foreach (IPrintSchemaOption option in options) {
                    if (option.Name == "Color") {
                        IsColorMode = true;
                    }
                }
            } else
                IsColorMode = false;
            featureHelper =
                       PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentRGBColor");

            // Both RGB combos bind to the same option list and selected option object. Only one
            // label uses the feature's DisplayName; the other uses a fixed string id.
            if (featureHelper != null) {
                groupColorThemes.Header = GPDStrings.LoadString(false, "IDS_COLOR_THEMES");
                lblRGBColor.Content = removeAmpersand(true, featureHelper.DisplayName);
                cboRGBColor.ItemsSource = featureHelper.Options;
                cboRGBColor.SelectedItem = featureHelper.SelectedOption;
                lblSCRGBColor.Content = GPDStrings.LoadString(true, "IDS_RGB_COLOR_HK");
                cboSCRGBColor.ItemsSource = featureHelper.Options;
                cboSCRGBColor.SelectedItem = featureHelper.SelectedOption;
            } else {
                lblSCRGBColor.Visibility = cboSCRGBColor.Visibility = Visibility.Collapsed;
                lblRGBColor.Visibility = cboRGBColor.Visibility = Visibility.Collapsed;
                groupColorThemes.Visibility = Visibility.Collapsed;
            }
            featureHelper =
                     PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageBlackText");
            if (featureHelper != null) {
                chkBlackText.Content = removeAmpersand(true, featureHelper.DisplayName);
                // Treats the second option as the "on" choice, so the feature must have at least
                // two options in that order.
                chkBlackText.IsChecked = featureHelper.Options[1].Selected;
            }

            featureHelper =
                     PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageRotate180");
            if (featureHelper != null) {
                chkRotate180.Content = GPDStrings.LoadString(true, "IDS_ROTATE");
                // The handlers are attached before IsChecked is set, so setting the box to true
                // raises Checked during setup. Setting it to false when it is already unchecked
                // raises nothing.
                chkRotate180.Checked += chkRotate180_Checked;
                chkRotate180.Unchecked += chkRotate180_Unchecked;
                if (featureHelper.SelectedOption.Name == "Rotate180") chkRotate180.IsChecked = true;
                else chkRotate180.IsChecked = false;

            }

            // UI Translation

            ShortCutsTab.Header = GPDStrings.LoadString(false, "IDS_PRINTING_SHORTCUTS");
            lblPrintingShortcuts.Content = GPDStrings.LoadString(true, "IDS_PRINTING_SHORTCUTS_COL");
            PaperTab.Header = GPDStrings.LoadString(false, "IDS_PAPERMEDIAPAGETAB_NAME");
            EffectTab.Header = GPDStrings.LoadString(false, "IDS_EFFECTSTAB_NAME");
            FinishingTab.Header = GPDStrings.LoadString(false, "IDS_FINISHINGTAB_NAME");
            JobStorageTab.Header = GPDStrings.LoadString(false, "IDS_JOBR_CB_TITLE");
            ColorTab.Header = GPDStrings.LoadString(false, "IDS_COLORTAB_NAME");
            OutputTab.Header = GPDStrings.LoadString(false, "IDS_OUTPUT");
            AdvancedTab.Header = GPDStrings.LoadString(false, "IDS_TAB_NAME_ADVACED");
            groupAdvanced.Header = GPDStrings.LoadString(false, "IDS_TAB_NAME_ADVACED");

            groupPaperOptions.Header = GPDStrings.LoadString(false, "IDS_GB_PAPER_OPTIONS");
            // The header is set even when the group was collapsed earlier because
            // JobUserResolution is missing.
            groupPrintQuality.Header = GPDStrings.LoadString(false, "IDS_PRINT_QUALITY");
            groupDocumentOptions.Header = GPDStrings.LoadString(false, "IDS_DOC_OPTIONS");
            AboutButton.Content = GPDStrings.LoadString(true, "IDS_ABOUT_BTN");
            AboutButton.Click += AboutButton_Click;

            HelpButton.Content = GPDStrings.LoadString(true, "IDS_HELP");
            OkButton.Content = GPDStrings.LoadString(true, "IDS_OK");
            CancelButton.Content = GPDStrings.LoadString(true, "IDS_CANCEL");

            txtCopies.Content = GPDStrings.LoadString(true, "IDS_COPIES_HK");
            lblSpecialPages.Content = GPDStrings.LoadString(true, "IDS_SPECIAL_PAGES_COL_HK");
            btnSetSpecialPages.Content = GPDStrings.LoadString(true, "IDS_SETTINGS_Q206");
            lblPrintingShortcuts.Content = GPDStrings.LoadString(true, "IDS_PRINTING_SHORTCUT_COL");

            btnSettingsDelete.Content = GPDStrings.LoadString(true, "IDS_WM_DELETE");
            btnSettingsSaveAs.Content = GPDStrings.LoadString(true, "IDS_SAVE_AS_HK");
            btnSettingsReset.Content = GPDStrings.LoadString(true, "IDS_RESET_HK");
            // Save As is enabled only for an administrator. Delete and Reset stay enabled either
            // way.
            if (IsUserAdministrator) btnSettingsSaveAs.IsEnabled = true;
            else btnSettingsSaveAs.IsEnabled = false;
            btnSettingsSaveAs.Click += btnSettingsSaveAs_Click;
            btnSettingsDelete.Click += btnSettingsDelete_Click;
            btnSettingsReset.Click += btnSettingsReset_Click;

            groupOutputOptions.Header = GPDStrings.LoadString(false, "IDS_OUTPUT_OPTIONS");
            groupOutputBinOptions.Header = GPDStrings.LoadString(false, "IDS_DEST_GB_OB_OPTIONS");
            btnCustomSizes.Content = GPDStrings.LoadString(true, "IDS_CUSTOM_ROLL_WIDTH");
            btnCustomSizes.Click += btnCustomSizes_Click;
            cboRGBColor.SelectionChanged += cboRGBColor_SelectionChanged;
            cboSCRGBColor.SelectionChanged += cboSCRGBColor_SelectionChanged;

            featureHelper =
                   PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentCollate");
            if (featureHelper != null) {
                chkCollate.Content = GPDStrings.LoadString(true, "IDS_COLLATE");
                // With exactly "1" in the copies box, the check box is locked. It is checked when
                // device collation reports "Installed" or the ticket already says Collated. For
                // any other copy count, the state comes from the second option.
                if (edCopies.Text == "1") {
                    string copy = GetDeviceCollationDetails();
                    if (copy == "Installed" || featureHelper.SelectedOption.Name == "Collated")
                        chkCollate.IsChecked = true;
                    else chkCollate.IsChecked = false;
                    chkCollate.IsEnabled = false;
                } else {
                    chkCollate.IsChecked = featureHelper.Options[1].Selected;
                }
            }

            featureHelper =
                    PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "JobStapleAllDocuments");
            if (featureHelper != null) {
                lblStaple.Content = GPDStrings.LoadString(true, "IDS_STAPLE_HK");

                // Stapling options come from capabilities qualified with psk, while punching and
                // folding further down are looked up with the mti prefix.
                XElement staple =
                     xlCaps.Elements(psf + "Feature").
                         FirstOrDefault(
                             node1 => node1.Attribute("name").Value == getQName("JobStapleAllDocuments", psk));
                var xlstaple = staple.Elements(psf + "Option").ToList();
                int count = 0;
                int intFind = 0;
                string strSelected;
                PrintSchemaConstrainedSetting opt;
                cboStapling.Tag = GPDStrings.LoadString(false, "IDS_STAPLE_HK");
                strSelected =
                        getQName(featureHelper.SelectedOption.Name,
                                 featureHelper.SelectedOption.XmlNamespace);

                cboStapling.Items.Clear();
                var StapleTypes = new Dictionary<string, string>
                {
                    {"Config:PC_StapleTopLeft",""},
                    {"Config:PC_StapleDualLeft",""},
                    {"Config:PC_StapleTripleLeft",""},
					{"Config:PC_StapleTopRight",""},
					{"Config:PC_StapleDualRight",""},
					{"Config:PC_StapleTripleRight",""},
					{"Config:PC_StapleDualTop",""},
					{"Config:PC_StapleTripleTop",""},
					{"Config:PC_StapleDualBottom",""},
					{"Config:PC_StapleTripleBottom",""},
					{"Config:PC_StapleFoldAndStich",""},
					{"Config:StapletypeOneStaple",""},
					{"Config:StapletypeTwoStaple",""},
					{"Config:StapletypeThreeStaple",""}
                };
                // Each configuration key is read from the queue bag in turn. The loop stops at the
                // first key whose read throws, so that key and every key after it keep "" as their
                // value.
                if (PCVersion == PCVERSION05) {
                    for (int i = 0; i < StapleTypes.Count; i++) {
                        try {
                            StapleTypes[StapleTypes.ElementAt(i).Key] = ppb.GetString(StapleTypes.ElementAt(i).Key);
                        } catch {
                            break;
                        }
                    }

                    // Combined entries are set only when both single-side values are present. For
                    // example, values "Staple1Left" and "Staple1Right" make "Staple1" available,
                    // so an option named Staple1 is enabled.
                    if ((StapleTypes.ContainsValue("Staple1Left") && StapleTypes.ContainsValue("Staple1Right"))) {
                        StapleTypes["Config:StapletypeOneStaple"] = "Staple1";
                    }
                    if ((StapleTypes.ContainsValue("Staple2Left") && StapleTypes.ContainsValue("Staple2Top"))) {
                        StapleTypes["Config:StapletypeTwoStaple"] = "Staple2TopOrLeft";
                    }
                    if ((StapleTypes.ContainsValue("Staple3Left") && StapleTypes.ContainsValue("Staple3Top"))) {
                        StapleTypes["Config:StapletypeThreeStaple"] = "Staple3TopOrLeft";
                    }

                    foreach (XElement node in xlstaple) {
                        var c = new ComboBoxItem();
                        opt = featureHelper.Options[count].Constrained;
                        c.Tag = featureHelper.Options[count].Name;
                        c.Content =
                                node.Elements(psf + "Property").
                                    FirstOrDefault(
                                        node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                    Value;
                        if (opt != PrintSchemaConstrainedSetting.Device) {
                            // An option is enabled when it is StapleOff, or its name equals any
                            // value collected above, or it is a fold-and-stitch option and the
                            // matching key reads "Installed". Every other option is collapsed.
                            if (featureHelper.Options[count].Name == "StapleOff" || StapleTypes.ContainsValue(featureHelper.Options[count].Name) || (featureHelper.Options[count].Name.Contains("FoldAndStitch") && StapleTypes["Config:PC_StapleFoldAndStich"] == "Installed")) {
                                c.Foreground = Brushes.Black;
                                c.IsEnabled = true;
                            } else {
                                c.Foreground = Brushes.Gray;
                                c.IsEnabled = false;
                                c.Visibility = Visibility.Collapsed;
                            }
                        } else {
                            c.Foreground = Brushes.Gray;
                            c.IsEnabled = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                        cboStapling.Items.Add(c);
                        if (node.Attribute("name").Value == strSelected) intFind = cboStapling.Items.Count - 1;
                        count++;
                    }

                } else {
                    // On other versions only the device constraint decides, with no check against
                    // the configuration keys.
                    foreach (XElement node in xlstaple) {
                        var c = new ComboBoxItem();
                        opt = featureHelper.Options[count].Constrained;
                        c.Tag = featureHelper.Options[count].Name;
                        c.Content =
                                node.Elements(psf + "Property").
                                    FirstOrDefault(
                                        node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                    Value;
                        if (opt != PrintSchemaConstrainedSetting.Device) {
                            c.Foreground = Brushes.Black;
                            c.IsEnabled = true;
                        } else {
                            c.Foreground = Brushes.Gray;
                            c.IsEnabled = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                        cboStapling.Items.Add(c);
                        if (node.Attribute("name").Value == strSelected) intFind = cboStapling.Items.Count - 1;
                        count++;
                    }
                }
                cboStapling.SelectedIndex = intFind;
                // A disabled current choice falls back to the first item, as with the input trays.
                if (cboStapling.SelectedItem is ComboBoxItem && !(cboStapling.SelectedItem as ComboBoxItem).IsEnabled) cboStapling.SelectedIndex = 0;
            } else {
                lblStaple.Visibility = Visibility.Collapsed;
                cboStapling.Visibility = Visibility.Collapsed;
            }

            featureHelper =
                       PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "JobFinishingPunching");
            if (featureHelper != null) {
                lblHolePunch.Content = GPDStrings.LoadString(true, "IDS_PUNCH_HK");
                XElement punch =
                     xlCaps.Elements(psf + "Feature").
                         FirstOrDefault(
                             node1 => node1.Attribute("name").Value == getQName("JobFinishingPunching", mti));
                var xlpunch = punch.Elements(psf + "Option").ToList();
                int count = 0;
                int intFind = 0;
                string strSelected;
                PrintSchemaConstrainedSetting opt;
                strSelected =
                        getQName(featureHelper.SelectedOption.Name,
                                 featureHelper.SelectedOption.XmlNamespace);
                cboHolePunch.Tag = removeAmpersand(false, featureHelper.DisplayName);
                cboHolePunch.Items.Clear();
                // The same approach as stapling: two- and three-hole values are read until the
                // first failure, and combined left-or-top names are added when both sides are
                // present.
                if (PCVersion == PCVERSION05) {
                    var PunchTypes = new Dictionary<string, string>
                {
                    {"Config:PC_TwoHolePunchLeft",""},
                    {"Config:PC_TwoHolePunchRight",""},
                    {"Config:PC_TwoHolePunchTop",""},
                    {"Config:PC_TwoHolePunchBottom",""},
                    {"Config:PC_ThreeHolePunchLeft",""},
                    {"Config:PC_ThreeHolePunchRight",""},
                    {"Config:PC_ThreeHolePunchTop",""},
                    {"Config:PC_ThreeHolePunchBottom",""},
                    {"Config:PunchType2HolePunch",""},
                    {"Config:PunchType3HolePunch","" }
                };
                    var FourHolePunchTypes = new Dictionary<string, string>
                {
                    {"Config:PC_FourHolePunchLeft",""},
                    {"Config:PC_FourHolePunchRight",""},
                    {"Config:PC_FourHolePunchTop",""},
                    {"Config:PC_FourHolePunchBottom",""},
                    {"Config:PunchType4HolePunch",""},
                };
                    string TrayArea = "";
                    for (int i = 0; i < PunchTypes.Count; i++) {
                        try {
                            PunchTypes[PunchTypes.ElementAt(i).Key] = ppb.GetString(PunchTypes.ElementAt(i).Key);
                        } catch {
                            break;
                        }
                    }

                    // Four-hole values are read only if the punch region can be read, and each
                    // value gets that region appended. For region R and value "Punch4Left", the
                    // stored value is "Punch4LeftR". If the region read fails, every four-hole
                    // value stays "".
                    try {
                        TrayArea = ppb.GetString("Config:PC_PunchRegion");
                        for (int i = 0; i < FourHolePunchTypes.Count; i++) {
                            try {
                                FourHolePunchTypes[FourHolePunchTypes.ElementAt(i).Key] = ppb.GetString(FourHolePunchTypes.ElementAt(i).Key);
                                FourHolePunchTypes[FourHolePunchTypes.ElementAt(i).Key] += TrayArea;
                            } catch {
                                break;
                            }
                        }
                    } catch {
                        TrayArea = "";
                    }

                    if ((PunchTypes.ContainsValue("Punch2LeftUS") && PunchTypes.ContainsValue("Punch2TopUS"))) {
                        PunchTypes["Config:PunchType2HolePunch"] = "Punch2LeftOrTopUS";
                    }
                    if ((PunchTypes.ContainsValue("Punch3LeftUS") && PunchTypes.ContainsValue("Punch3TopUS"))) {
                        PunchTypes["Config:PunchType3HolePunch"] = "Punch3LeftOrTopUS";
                    }
                    // The combined four-hole name carries the same region suffix, so it can match
                    // option names that end in that region.
                    if ((FourHolePunchTypes.ContainsValue("Punch4Left" + TrayArea) && (FourHolePunchTypes.ContainsValue("Punch4Top" + TrayArea)))) {
                        FourHolePunchTypes["Config:PunchType4HolePunch"] = "Punch4LeftOrTop";
                        FourHolePunchTypes["Config:PunchType4HolePunch"] += TrayArea;
                    }

                    foreach (XElement node in xlpunch) {
                        var c = new ComboBoxItem();
                        opt = featureHelper.Options[count].Constrained;
                        c.Tag = featureHelper.Options[count].Name;
                        c.Content =
                                node.Elements(psf + "Property").
                                    FirstOrDefault(
                                        node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                    Value;
                        if (opt != PrintSchemaConstrainedSetting.Device) {
                            // Enabled when the option is PunchOff or its name equals a collected
                            // two/three-hole value or a region-suffixed four-hole value.
                            if (featureHelper.Options[count].Name == "PunchOff" || PunchTypes.ContainsValue(featureHelper.Options[count].Name) || FourHolePunchTypes.ContainsValue(featureHelper.Options[count].Name)) {
                                c.Foreground = Brushes.Black;
                                c.IsEnabled = true;
                            } else {
                                c.Foreground = Brushes.Gray;
                                c.IsEnabled = false;
                                c.Visibility = Visibility.Collapsed;
                            }
                        } else {
                            c.Foreground = Brushes.Gray;
                            c.IsEnabled = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                        cboHolePunch.Items.Add(c);
                        if (node.Attribute("name").Value == strSelected) intFind = cboHolePunch.Items.Count - 1;
                        count++;
                    }
                } else {
                    foreach (XElement node in xlpunch) {
                        var c = new ComboBoxItem();
                        opt = featureHelper.Options[count].Constrained;
                        c.Tag = featureHelper.Options[count].Name;
                        c.Content =
                                node.Elements(psf + "Property").
                                    FirstOrDefault(
                                        node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                    Value;
                        if (opt != PrintSchemaConstrainedSetting.Device) {
                            c.Foreground = Brushes.Black;
                            c.IsEnabled = true;
                        } else {
                            c.Foreground = Brushes.Gray;
                            c.IsEnabled = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                        cboHolePunch.Items.Add(c);
                        if (node.Attribute("name").Value == strSelected) intFind = cboHolePunch.Items.Count - 1;
                        count++;
                    }
                }
                cboHolePunch.SelectedIndex = intFind;
                if (cboHolePunch.SelectedItem is ComboBoxItem && !(cboHolePunch.SelectedItem as ComboBoxItem).IsEnabled) cboHolePunch.SelectedIndex = 0;
            } else {
                lblHolePunch.Visibility = Visibility.Collapsed;
                cboHolePunch.Visibility = Visibility.Collapsed;
            }

            featureHelper =
                       PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "JobFinishingFolding");
            if (featureHelper != null) {
                lblFolder.Content = GPDStrings.LoadString(true, "IDS_FOLD_COL_HK");
                XElement folder =
                     xlCaps.Elements(psf + "Feature").
                         FirstOrDefault(
                             node1 => node1.Attribute("name").Value == getQName("JobFinishingFolding", mti));
                var xlfolder = folder.Elements(psf + "Option").ToList();
                int count = 0;
                int intFind = 0;
                string strSelected;
                PrintSchemaConstrainedSetting opt;
                strSelected =
                        getQName(featureHelper.SelectedOption.Name,
                                 featureHelper.SelectedOption.XmlNamespace);
                cboFolder.Tag = removeAmpersand(false, featureHelper.DisplayName);
                cboFolder.Items.Clear();
                if (PCVersion == PCVERSION05) {

                    // Each raw value is kept in MaxSheetPerSet at the same index. Any value other
                    // than "negativeone", including "NotInstalled", marks the type as "Set";
                    // "negativeone" marks it "Mopy". The loop stops at the first read that throws.
                    for (int i = 0; i < PcFoldingOptionsType.Count; i++) {
                        try {
                            MaxSheetPerSet[i] = ppb.GetString(PcFoldingOptionsType.ElementAt(i).Key);
                            if (MaxSheetPerSet[i] != "negativeone")
                                PcFoldingOptionsType[PcFoldingOptionsType.ElementAt(i).Key] = "Set";
                            else
                                PcFoldingOptionsType[PcFoldingOptionsType.ElementAt(i).Key] = "Mopy";
                        } catch {
                            break;
                        }
                    }
                    foreach (XElement node in xlfolder) {
                        var c = new ComboBoxItem();
                        opt = featureHelper.Options[count].Constrained;
                        c.Tag = featureHelper.Options[count].Name;
                        c.Content =
                                node.Elements(psf + "Property").
                                    FirstOrDefault(
                                        node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                    Value;
                        if (opt != PrintSchemaConstrainedSetting.Device) {
                            // Since "NotInstalled" still yields "Set", installation is tested
                            // separately. Index 0 is paired with the C-fold test and index 1 with
                            // the V-fold test. An option is enabled when it is FoldOff, or it
                            // contains CFOLD and the C-fold type while C-fold is installed, or the
                            // same holds for V-fold.
                            if (featureHelper.Options[count].Name == "FoldOff" || (featureHelper.Options[count].Name.IndexOf(CFOLD, StringComparison.Ordinal) != -1 && featureHelper.Options[count].Name.IndexOf(PcFoldingOptionsType["Config:PC_CFoldType"]) != -1 && MaxSheetPerSet[0] != "NotInstalled") || (featureHelper.Options[count].Name.IndexOf(VFOLD, StringComparison.Ordinal) != -1 && featureHelper.Options[count].Name.IndexOf(PcFoldingOptionsType["Config:PC_VFoldType"]) != -1 && MaxSheetPerSet[1] != "NotInstalled")) {
                                c.Foreground = Brushes.Black;
                                c.IsEnabled = true;
                            } else {
                                c.Foreground = Brushes.Gray;
                                c.IsEnabled = false;
                                c.Visibility = Visibility.Collapsed;
                            }
                        } else {
                            c.Foreground = Brushes.Gray;
                            c.IsEnabled = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                        cboFolder.Items.Add(c);
                        if (node.Attribute("name").Value == strSelected) intFind = cboFolder.Items.Count - 1;
                        count++;
                    }
                } else if (ispcenabled) {
                    foreach (XElement node in xlfolder) {
                        var c = new ComboBoxItem();
                        opt = featureHelper.Options[count].Constrained;
                        c.Tag = featureHelper.Options[count].Name;
                        c.Content =
                                node.Elements(psf + "Property").
                                    FirstOrDefault(
                                        node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                    Value;
                        // An option must contain both fold type strings at once, unless it is
                        // FoldOff. If a type value is empty, IndexOf returns 0, so that half of
                        // the test passes for every name.
                        if ((opt != PrintSchemaConstrainedSetting.Device && featureHelper.Options[count].Name.IndexOf(PcFoldingOptionsType["Config:PC_VFoldType"]) != -1 && featureHelper.Options[count].Name.IndexOf(PcFoldingOptionsType["Config:PC_CFoldType"]) != -1) || featureHelper.Options[count].Name == "FoldOff") {
                            c.Foreground = Brushes.Black;
                            c.IsEnabled = true;
                        } else {
                            c.Foreground = Brushes.Gray;
                            c.IsEnabled = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                        cboFolder.Items.Add(c);
                        if (node.Attribute("name").Value == strSelected) intFind = cboFolder.Items.Count - 1;
                        count++;
                    }
                } else {
                    foreach (XElement node in xlfolder) {
                        var c = new ComboBoxItem();
                        opt = featureHelper.Options[count].Constrained;
                        c.Tag = featureHelper.Options[count].Name;
                        c.Content =
                                node.Elements(psf + "Property").
                                    FirstOrDefault(
                                        node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                    Value;
                        if (opt != PrintSchemaConstrainedSetting.Device) {
                            c.Foreground = Brushes.Black;
                            c.IsEnabled = true;
                        } else {
                            c.Foreground = Brushes.Gray;
                            c.IsEnabled = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                        cboFolder.Items.Add(c);
                        if (node.Attribute("name").Value == strSelected) intFind = cboFolder.Items.Count - 1;
                        count++;
                    }
                }
                cboFolder.SelectedIndex = intFind;
                if (cboFolder.SelectedItem is ComboBoxItem && !(cboFolder.SelectedItem as ComboBoxItem).IsEnabled) cboFolder.SelectedIndex = 0;
                // Reads the ticket's choice, not the combo, so a FoldOff ticket shows 0 sheets
                // even when the combo fell back to another item.
                if (featureHelper.SelectedOption.Name == "FoldOff") {
                    edMaxSheetPerSet.Text = "0";
                }
            } else {
                lblFolder.Visibility = Visibility.Collapsed;
                cboFolder.Visibility = Visibility.Collapsed;
            }
            edMaxSheetPerSet.PreviewKeyDown += edMaxSheetPerSet_MaxSheetPerSetKeyDown;
            edMaxSheetPerSet.PreviewTextInput += edMaxSheetPerSet_MaxSheetPerSetInput;
            // The length limit takes effect together with the key and text filters attached just
            // above.
            edMaxSheetPerSet.MaxLength = OutputSheetPersetMax;
            lblMaxSheetPerset.Content = GPDStrings.LoadString(true, "IDS_MAX_SHEETS_PER_SET");

            featureHelper =
                       PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentPCMaxSheetsPerSet");
            if (featureHelper != null && ispcenabled) {
                // Underscores are removed from the option name, so for example "_10" shows as
                // "10". The field and its labels are shown only when the feature exists and
                // ispcenabled is true.
                edMaxSheetPerSet.Text = featureHelper.SelectedOption.Name.Replace("_", "");
            } else {
                lblMaxSheetPerset.Visibility = edMaxSheetPerSet.Visibility = lblPersetRange.Visibility = Visibility.Collapsed;
            }

            featureHelper =
                       PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "JobOutputBin");
            if (featureHelper != null) {
                lblOutputBin.Content = removeAmpersand(true, featureHelper.DisplayName);
                XElement outputbin =
                    xlCaps.Elements(psf + "Feature").
                        FirstOrDefault(
                            node1 => node1.Attribute("name").Value == getQName("JobOutputBin", psk));
                var xloutbin = outputbin.Elements(psf + "Option").ToList();
                int count = 0;
                int intFind = 0;
                int NumofRealOptBin = 0;
                string strSelected;
                PrintSchemaConstrainedSetting opt;
                strSelected =
                        getQName(featureHelper.SelectedOption.Name,
                                 featureHelper.SelectedOption.XmlNamespace);
                cboOutputBin.Tag = removeAmpersand(false, featureHelper.DisplayName);
                cboOutputBin.Items.Clear();
                // Each row pairs a bin's name key with its booklet key. The loops below index rows
                // by bin number.
                string[,] PCOutputbins = {
                    {"Config:PC_OptionalOutputbin1", "Config:OptionalOutputbin1Booklet"},
                    {"Config:PC_OptionalOutputbin2", "Config:OptionalOutputbin2Booklet"},
                    {"Config:PC_OptionalOutputbin3", "Config:OptionalOutputbin3Booklet"},
                    {"Config:PC_OptionalOutputbin4", "Config:OptionalOutputbin4Booklet"},
                    {"Config:PC_OptionalOutputbin5","Config:OptionalOutputbin5Booklet"},
                };
                OutputbinCapabilities[] outputbincapabilities = new OutputbinCapabilities[MAX_OUTPUTBINS];
                if (PCVersion == PCVERSION05) {
                    // Names are read until the first failure, and NumofRealOptBin becomes that
                    // failing index. For example, if bins 0 and 1 read but bin 2 throws,
                    // NumofRealOptBin is 2.
                    for (int i = 0; i < MAX_OUTPUTBINS; i++) {
                        try {
                            outputbincapabilities[i] = new OutputbinCapabilities();
                            outputbincapabilities[i].Name = ppb.GetString(PCOutputbins[i, 0]);
                        } catch {
                            NumofRealOptBin = i;
                            break;
                        }
                    }

                    for (int i = 0; i < NumofRealOptBin; i++) {
                        try {
                            // A bin counts as a booklet bin only when its booklet key reads
                            // exactly "Installed".
                            outputbincapabilities[i].Booklet = (ppb.GetString(PCOutputbins[i, 1]) == "Installed");
                        } catch {
                            break;
                        }
                    }

                    foreach (XElement node in xloutbin) {
                        var isBookletOption = true;
                        var c = new ComboBoxItem();
                        opt = featureHelper.Options[count].Constrained;
                        c.Tag = featureHelper.Options[count].Name;
                        c.Content =
                                node.Elements(psf + "Property").
                                    FirstOrDefault(
                                        node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                    Value;
                        if (opt != PrintSchemaConstrainedSetting.Device) {
                            for (var j = 0; j < NumofRealOptBin; j++) {
                                // An option is enabled when some read bin's name contains the
                                // option name and that bin is not a booklet bin, or when the
                                // option is Main. The Main test sits inside the bin loop, so it
                                // only runs when at least one bin was read.
                                if ((outputbincapabilities[j] != null && outputbincapabilities[j].Name.Contains(featureHelper.Options[count].Name) && !outputbincapabilities[j].Booklet) || featureHelper.Options[count].Name == "Main") {
                                    c.Foreground = Brushes.Black;
                                    c.IsEnabled = true;
                                    isBookletOption = false;
                                    break;
                                }
                            }
                            // isBookletOption stays true whenever no bin matched, so every
                            // unmatched option is greyed and collapsed, booklet or not.
                            if (isBookletOption) {
                                c.Foreground = Brushes.Gray;
                                c.IsEnabled = false;
                                c.Visibility = Visibility.Collapsed;
                            }
                        } else {
                            c.Foreground = Brushes.Gray;
                            c.IsEnabled = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                        cboOutputBin.Items.Add(c);
                        if (node.Attribute("name").Value == strSelected) intFind = cboOutputBin.Items.Count - 1;
                        count++;
                    }
                } else {
                    foreach (XElement node in xloutbin) {
                        var c = new ComboBoxItem();
                        opt = featureHelper.Options[count].Constrained;
                        c.Tag = featureHelper.Options[count].Name;
                        c.Content =
                                node.Elements(psf + "Property").
                                    FirstOrDefault(
                                        node1 => node1.Attribute("name").Value == getQName("DisplayName", psk)).
                                    Value;
                        if (opt != PrintSchemaConstrainedSetting.Device) {
                            c.Foreground = Brushes.Black;
                            c.IsEnabled = true;
                        } else {
                            c.Foreground = Brushes.Gray;
                            c.IsEnabled = false;
                            c.Visibility = Visibility.Collapsed;
                        }
                        cboOutputBin.Items.Add(c);
                        if (node.Attribute("name").Value == strSelected) intFind = cboOutputBin.Items.Count - 1;
                        count++;
                    }
                }
                cboOutputBin.SelectedIndex = intFind;
                // If the selected bin is disabled, the selection falls back to the first item.
                if (cboOutputBin.SelectedItem is ComboBoxItem && !(cboOutputBin.SelectedItem as ComboBoxItem).IsEnabled) cboOutputBin.SelectedIndex = 0;
            } else {
                lblOutputBin.Visibility = Visibility.Collapsed;
                cboOutputBin.Visibility = Visibility.Collapsed;
            }

            featureHelper =
                       PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "JobStorageJobNameExist");
            if (featureHelper != null) {
                lbIfJobName.Content = removeAmpersand(true, featureHelper.DisplayName);
                cboJobNameExists.ItemsSource = featureHelper.Options;
                cboJobNameExists.SelectedItem = featureHelper.SelectedOption;
            }

            featureHelper =
                       PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentGlossLevel");
            if (featureHelper != null) {
                lblGlossLevel.Content = removeAmpersand(true, featureHelper.DisplayName);
                cboGlossLevel.ItemsSource = featureHelper.Options;
                cboGlossLevel.SelectedItem = featureHelper.SelectedOption;
            } else {
                lblGlossLevel.Visibility = cboGlossLevel.Visibility = Visibility.Collapsed;
            }


            featureHelper =
                      PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentEconoMode");
            if (featureHelper != null) {
                chkEconoMode.Content = GPDStrings.LoadString(true, "IDS_ECONOMODE");
                chkEconoMode.Checked += chkJobEconoMode_CheckedUnckecked;
                chkEconoMode.Unchecked += chkJobEconoMode_CheckedUnckecked;
                // Handlers are attached first, so checking the box raises Checked during setup. As
                // with black text, the second option is treated as "on".
                if (featureHelper.Options[1].Selected) chkEconoMode.IsChecked = true;
                else chkEconoMode.IsChecked = false;
            } else chkEconoMode.Visibility = Visibility.Collapsed;

            featureHelper =
                       PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentMargins");
            if (featureHelper != null) {
                chkEdgetoEdge.Content = GPDStrings.LoadString(true, "IDS_EDGE_TO_EDGE");
                if (featureHelper.Options[1].Selected) chkEdgetoEdge.IsChecked = true;
                else chkEdgetoEdge.IsChecked = false;
            } else chkEdgetoEdge.Visibility = Visibility.Collapsed;

            featureHelper =
                       PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentHPEasyColor");
            if (featureHelper != null) {
                chkEasyColor.Content = GPDStrings.LoadString(true, "IDS_HP_EASY_COLOR_CSL");
                chkEasyColor.Checked += chkEasyColor_CheckedUnchecked;
                chkEasyColor.Unchecked += chkEasyColor_CheckedUnchecked;
                if (featureHelper.Options[1].Selected) chkEasyColor.IsChecked = true;
                else chkEasyColor.IsChecked = false;
            } else chkEasyColor.Visibility = Visibility.Collapsed;

            featureHelper =
                      PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentAltLetterheadMode");
            if (featureHelper != null) {
                chkAltLetterheadMode.Content = GPDStrings.LoadString(true, "IDS_ALTERNATIVE_LETTERHEAD_MODE");
                chkAltLetterheadMode.Checked += chkAltLetterheadMode_CheckedUnckecked;
                chkAltLetterheadMode.Unchecked += chkAltLetterheadMode_CheckedUnckecked;
                if (featureHelper.Options[1].Selected) chkAltLetterheadMode.IsChecked = true;
                else chkAltLetterheadMode.IsChecked = false;
            } else {
                chkAltLetterheadMode.Visibility = Visibility.Collapsed;
            }
            // This runs whether or not the feature exists. Without an installed duplex unit,
            // alternative letterhead mode is always unchecked and disabled.
            if (duplexInstalled != "Installed") {
                chkAltLetterheadMode.IsEnabled = false;
                chkAltLetterheadMode.IsChecked = false;
            }
            featureHelper =
                 PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentHybridRaster");
            if (featureHelper != null) {
                lblPrintDataOptimization.Content = removeAmpersand(true, featureHelper.DisplayName);
                cboPrintDataOptimization.ItemsSource = featureHelper.Options;
                cboPrintDataOptimization.SelectedItem = featureHelper.SelectedOption;
            } else {
                lblPrintDataOptimization.Visibility = cboPrintDataOptimization.Visibility = Visibility.Collapsed;
            }

            featureHelper =
                  PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentTintTesting");
            if (featureHelper != null) {
                lblTintTesting.Content = GPDStrings.LoadString(true, "IDS_TINT_TESTING");
                cboTintTesting.ItemsSource = featureHelper.Options;
                cboTintTesting.SelectedItem = featureHelper.SelectedOption;
                // Only an explicit false disables the combo. A null (indeterminate) check state
                // leaves it enabled.
                cboTintTesting.IsEnabled = chkEasyColor.IsChecked != false;
                enable_disable_TintTesting();
            } else {
                lblTintTesting.Visibility = cboTintTesting.Visibility = Visibility.Collapsed;
            }

            featureHelper =
                  PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentRasterCompression");
            if (featureHelper != null) {
                lblRasterCompression.Content = GPDStrings.LoadString(true, "IDS_RASTER_COMPRESSION");
                cboRasterCompression.ItemsSource = featureHelper.Options;
                cboRasterCompression.SelectedItem = featureHelper.SelectedOption;
                cboRasterCompression.IsEnabled = chkEasyColor.IsChecked != false;
            } else {
                lblRasterCompression.Visibility = cboRasterCompression.Visibility = Visibility.Collapsed;
            }
            btnResolution.Visibility = Visibility.Collapsed;

            // Any engine name other than "laser" hides gloss level and EconoMode, even if their
            // blocks above made them visible. The ink settings button appears only when all three
            // ink features exist.
            if (engineName == "laser") {
                btnInkSettings.Visibility = Visibility.Collapsed;
                stColorlok.Visibility = Visibility.Collapsed;
            } else {
                // Ink Settings
                var InkDryTime =
                  PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentInkDryTime");
                var InkSaturation =
                       PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentInkSaturation");
                var InkSpread =
                      PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentBlackInkSpread");
                if (InkDryTime == null || InkSaturation == null || InkSpread == null) {
                    btnInkSettings.Visibility = Visibility.Collapsed;
                } else {
                    btnInkSettings.Visibility = Visibility.Visible;
                    btnInkSettings.Content = GPDStrings.LoadString(true, "IDS_INK_SETTINGS");
                    btnInkSettings.Click += btnInkSettings_Click;
                }

                // Color LOK String
                txtColorLOK.Text = GPDStrings.LoadString(false, "IDS_HP_RECOMMENDS_COLOR_LOK");
                lblGlossLevel.Visibility = cboGlossLevel.Visibility = Visibility.Collapsed;
                chkEconoMode.Visibility = Visibility.Collapsed;
            }
            // These helpers run after the combos above are filled, and before the shortcut text
            // and job storage setup.
            InitNUp();
            InitBinding(initPreviewPage: true);
            InitPageScaling(initPreviewPage: true);
            InitDuplex();
            InitPoster();
            CreateLongStrings();

            // Shortcuts Initilization
            lblPrintingShortcutsDesc.Text = IDS_SELECT_THE_PRINTING_SHORTCUT_String;
            InitJobStorageMode();

            InitlistSpecialPages();
            InitSpecialPageVariables();

            // The handler is attached before InitWatermarks, so a selection made there raises it.
            cboWatermarks.SelectionChanged += cboWatermarks_SelectionChanged;
            InitWatermarks(initPreviewPage: true);
            LoadJobVars();

            // These handlers are attached only after the initial values are set, so filling the
            // reverse, copies and collate controls raised none of them.
            chkReverse.Checked += chkReverse_CheckedUnchecked;
            chkReverse.Unchecked += chkReverse_CheckedUnchecked;

            edCopies.TextChanged += edCopies_TextChanged;

            chkCollate.Checked += chkCollate_Checked;
            chkCollate.Unchecked += chkCollate_Unchecked;

            // PIN, password and confirm boxes each get key, text-input and password-change
            // handlers. The password box shares its change handler with the confirm box.
            edPIN.KeyDown += edPIN_KeyDown;
            edPIN.PasswordChanged += edPIN_PasswordChanged;
            edPIN.PreviewKeyDown += edPIN_PreviewKeyDown;
            edPIN.PreviewTextInput += edPIN_PreviewTextInput;

            edPassword.KeyDown += edPassword_KeyDown;
            edPassword.PreviewTextInput += edPassword_PreviewTextInput;
            edPassword.PasswordChanged += edConfirm_PasswordChanged;
            edPassword.PreviewKeyDown += edPassword_PreviewKeyDown;

            edConfirm.KeyDown += edConfirm_KeyDown;
            edConfirm.PasswordChanged += edConfirm_PasswordChanged;
            edConfirm.PreviewTextInput += edConfirm_PreviewTextInput;
            edConfirm.PreviewKeyDown += edConfirm_PreviewKeyDown;

            // Focus on Job Storage or Advanced hides the preview. Focus on the other tabs shows it
            // again.
            JobStorageTab.GotFocus += SetPreviewInvisible;
            imgPswdNG.Visibility = Visibility.Collapsed;
            if (IsColorMode == false) ColorTab.Visibility = Visibility.Collapsed;

            ShortCutsTab.GotFocus += SetPreviewVisible;
            PaperTab.GotFocus += SetPreviewVisible;
            EffectTab.GotFocus += SetPreviewVisible;
            FinishingTab.GotFocus += SetPreviewVisible;
            ColorTab.GotFocus += SetPreviewVisible;
            AdvancedTab.GotFocus += SetPreviewInvisible;

            // The Output tab is hidden when every finishing list is small: at most one item for
            // punch, staple and fold, and at most two for output bin. It is also hidden when the
            // counts of enabled items are that small. For example, five staple items with only
            // StapleOff enabled count as one.
            if (cboHolePunch.Items.Count <= 1 && cboStapling.Items.Count <= 1 && cboOutputBin.Items.Count <= 2 && cboFolder.Items.Count <= 1)
                OutputTab.Visibility = Visibility.Collapsed;
            else if (numofEnabledItems(cboHolePunch) <= 1 && numofEnabledItems(cboStapling) <= 1 && numofEnabledItems(cboOutputBin) <= 2 && numofEnabledItems(cboFolder) <= 1) {
                OutputTab.Visibility = Visibility.Collapsed;
            } else {
                OutputTab.GotFocus += SetPreviewVisible;
            }
            // On a visible Output tab, a list with only one usable choice, or two for the output
            // bin, is shown but disabled.
            if (OutputTab.Visibility != Visibility.Collapsed) {
                if (numofEnabledItems(cboHolePunch) == 1) {
                    lblHolePunch.IsEnabled = cboHolePunch.IsEnabled = false;
                }
                if (numofEnabledItems(cboStapling) == 1) {
                    lblStaple.IsEnabled = cboStapling.IsEnabled = false;
                }
                if (numofEnabledItems(cboOutputBin) <= 2) {
                    lblOutputBin.IsEnabled = cboOutputBin.IsEnabled = false;
                }
                if (numofEnabledItems(cboFolder) == 1) {
                    lblFolder.IsEnabled = cboFolder.IsEnabled = false;
                }
            }
            txtManualDuplex.Text = GPDStrings.LoadString(false, "IDS_MANUAL_DUPLEX_INSTRUCTIONS_LINK");
            // The manual duplex link responds to both mouse and touch.
            txtManualDuplex.MouseDown += txtManualDuplex_MouseDown;
            txtManualDuplex.TouchDown += txtManualDuplex_TouchDown;

            // Maps each print schema feature name to the name of the combo box that shows it.
            ComboBoxConversion.SetValue("JobDuplexAllDocumentsContiguously", "cboPrintOnBothSides");
            ComboBoxConversion.SetValue("JobInputBin", "cboDocumentInputBin");
            ComboBoxConversion.SetValue("JobStapleAllDocuments", "cboStapling");
            ComboBoxConversion.SetValue("JobFinishingPunching", "cboHolePunch");
            ComboBoxConversion.SetValue("JobFinishingFolding", "cboFolder");
            ComboBoxConversion.SetValue("PageMediaSize", "cboPageMediaSize");
            ComboBoxConversion.SetValue("PageMediaType", "cboPageMediaType");
            ComboBoxConversion.SetValue("JobOutputBin", "cboOutputBin");

            HelpButton.Click += HelpButton_Click;
        }
    }
}
