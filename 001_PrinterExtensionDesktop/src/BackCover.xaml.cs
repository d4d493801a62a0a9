/*
 * Runs a modal dialog that picks back-cover settings for the owning print preferences window. On
 * load it binds the DocumentCoverBack options from the owner's print schema helper. It then fills
 * the media type and input bin combos from the owner's capabilities XML. Selections are kept in
 * private working fields, and the OK handler writes them back to the owner; Cancel writes nothing.
 * F1 or a right-click on a labelled control opens a context help popup through a native call.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using System.Windows.Markup;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows.Media;
using Monotype.PrinterExtension.Helpers;
using Monotype.PrinterExtension.Types;

namespace PrinterExtensionDesktop
{
    /// <summary>
    /// Interaction logic for BackCover.xaml
    /// </summary>
    public partial class BackCover : Window
    {
        /// <summary>
        /// Working copies of the owner's back-cover input bin and media type. They are seeded in
        /// InitBackCover, updated by the combo handlers, and copied back to the owner only in the
        /// OK handler.
        /// </summary>
        private String _backCoverInputBin;
        private String _backCoverMediaType;
        /// <summary>
        /// Holds the help topic number chosen for the last help request. Zero means no popup is
        /// shown.
        /// </summary>
        private int _htmlHelpId;

        private DesktopPrintPreference _owner;
        #region Dialog functions

        public BackCover()
        {
            InitializeComponent();
            String ieTag = CultureInfo.CurrentCulture.IetfLanguageTag;
            this.Language = XmlLanguage.GetLanguage(ieTag);
            if (ieTag.ToLower().StartsWith("ar") || ieTag.ToLower().StartsWith("he"))
                this.FlowDirection = FlowDirection.RightToLeft;
            else
                this.FlowDirection = FlowDirection.LeftToRight;
        }

        private void BtnBackCoverOk_Click(object sender, RoutedEventArgs e)
        {
            // Save owner settings then set owner combo to active settings (so it can save value regs).
            var backCoverFeature = _owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentCoverBack");
            // If the helper has no DocumentCoverBack feature, the combo choice is dropped, but the
            // bin and media type are still saved.
            if (backCoverFeature != null)
                backCoverFeature.SelectedOption = (IPrintSchemaOption) cboDocumentCoverBack.SelectedItem;

            _owner.BackCoverInputBin = _backCoverInputBin;
            _owner.BackCoverMediaType = _backCoverMediaType;

            // Both the front and back cover media sizes are set to the same fixed option name on
            // every OK, whatever was there before.
            _owner.FrontCoverMediaSize = _owner.BackCoverMediaSize = "ns0000:UsePageMediaSize";

            DialogResult = true;
            Close();
        }

        private void BtnBackCoverCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion

        #region Combo Events

        private void CboBackCoverInputBin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the Tag of the chosen item, which InitBackCover sets to the input bin
            // option's name attribute.
            _backCoverInputBin = ((ComboBoxItem)cboBackCoverInputBin.SelectedItem).Tag as string;
        }

        private void CboBackCoverMediaType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cboBackCoverMediaSource = sender as ComboBox;
            if (null != cboBackCoverMediaSource)
            {
                // The sender check skips the update if the event comes from something other than a
                // ComboBox.
                _backCoverMediaType = ((DesktopPrintPreference.customComboItem)cboBackCoverMediaSource.SelectedItem).name;
            }
        }

        private void cboBackCover_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #endregion

        #region Public Methods
        //
        //  initialize back cover properties
        //
        public void InitBackCover(bool bFillCombos = true) // initially fill combo box with feature data
        {
            // The labels are localized first, and the working fields are seeded from the owner
            // before any combo selection is set.
            lblBackCoverMediaType.Content = GPDStrings.LoadString(true, "IDS_PAPER_TYPE_COL_HK");
            lblBackCoverInputBin.Content = GPDStrings.LoadString(true, "IDS_PAPER_SOURCE_COL_HK");
            _backCoverMediaType = _owner.BackCoverMediaType;
            _backCoverInputBin = _owner.BackCoverInputBin;
            // Looks for a top-level capabilities Feature whose name matches the owner's qualified
            // DocumentCoverBack name. If there is none, the method leaves both combos untouched.
            var curFeat = _owner.xlCaps.Elements(_owner.psf + "Feature").FirstOrDefault(node => node.Attribute("name").Value == _owner.getQName("DocumentCoverBack", _owner.mti));
            if (null != curFeat)
            {
                List<XElement> features = curFeat.Elements(_owner.psf + "Feature").ToList();

                // Handlers are attached before any SelectedIndex is set below. That way each
                // programmatic selection also updates the working fields, for example setting
                // index 0 writes the first option's name into _backCoverMediaType.
                cboBackCoverMediaType.SelectionChanged += CboBackCoverMediaType_SelectionChanged;
                cboBackCoverInputBin.SelectionChanged += CboBackCoverInputBin_SelectionChanged;
                // Any exception while reading media types, such as no MediaType sub-feature, hides
                // the media type label and combo instead of failing the dialog.
                try
                {
                    var mediaTypeOptions = features.Find(node =>
                        node.Attribute("name").Value == _owner.getQName("MediaType", _owner.mti)).Elements(_owner.psf + "Option");
                    var mediaTypes = mediaTypeOptions != null ? mediaTypeOptions.ToList() : default(List<XElement>);
                    int index = 0;
                    foreach (XElement option in mediaTypes)
                    {
                        var optionProp = option.Element(_owner.psf + "Property");
                        if (null == optionProp) continue;

                        if (bFillCombos)
                            cboBackCoverMediaType.Items.Add(new DesktopPrintPreference.customComboItem(
                                option.Attribute("name").Value, optionProp.Value));

                        // The saved media type is reselected by matching the option name. Index
                        // counts only the options added to the combo.
                        if (_backCoverMediaType == option.Attribute("name").Value) cboBackCoverMediaType.SelectedIndex = index;
                        index++;
                    }
                    // The first media type is picked only when the saved value is the empty
                    // string. A saved value that matches no option leaves the combo unselected.
                    if (_backCoverMediaType == "") cboBackCoverMediaType.SelectedIndex = 0;
                }
                catch
                {
                    lblBackCoverMediaType.Visibility = cboBackCoverMediaType.Visibility = Visibility.Collapsed;
                }

                var inputBinOptions = features.Find(node =>
                    node.Attribute("name").Value == _owner.getQName("InputBin", _owner.mti))?.Elements(_owner.psf + "Option");
                var inputBins = inputBinOptions != null ? inputBinOptions.ToList() : new List<XElement>();
                // Bin constraints come from the JobInputBin feature. Options[binIndex] is read by
                // position, so it must list bins in the same order as the capability options.
                var inputBinFeature = _owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "JobInputBin");
                // Fallback selection used when no saved bin matches and no AutoSelect option
                // resets it.
                var defaultIndex = 1;
                var settingName = _owner.getQName(inputBinFeature.SelectedOption.Name, inputBinFeature.SelectedOption.XmlNamespace);

                var binIndex = 0;
                // Each option adds exactly one item, including hidden ones, so while filling, the
                // combo index equals binIndex.
                cboBackCoverInputBin.Items.Clear();
                foreach (XElement option in inputBins)
                {
                    if (bFillCombos)
                    {
                        var comboItem = new ComboBoxItem();
                        var constraint = inputBinFeature.Options[binIndex].Constrained;

                        comboItem.Tag = option.Attribute("name").Value;

                        var optionProp = option.Element(_owner.psf + "Property");
                        if (null != optionProp)
                        {
                            comboItem.Content = optionProp.Value;
                        }

                        // A bin is shown and enabled only when it is not device-constrained and is
                        // not AutoSelect.
                        if ((constraint != PrintSchemaConstrainedSetting.Device) &&
                            (comboItem.Tag.ToString() != "psk:AutoSelect"))
                        {
                            comboItem.Foreground = Brushes.Black;
                            comboItem.IsEnabled = true;
                        }
                        else
                        {
                            // AutoSelect is always added hidden and disabled. It still takes an
                            // index so later positions line up.
                            if (comboItem.Tag.ToString() == "psk:AutoSelect")
                            {
                                comboItem.Foreground = Brushes.Gray;
                                comboItem.IsEnabled = false;
                                comboItem.Visibility = Visibility.Collapsed;
                                cboBackCoverInputBin.Items.Add(comboItem);
                                // After AutoSelect is added, the default becomes the item count,
                                // unless the saved bin came before it. For example, if AutoSelect
                                // is the third item, the default is index 3.
                                if (!inputBins.Take(binIndex).Any(bin => bin.Attribute("name").Value == _backCoverInputBin))
                                    defaultIndex = cboBackCoverInputBin.Items.Count;
                                binIndex++;
                                continue;
                            }
                            else
                            {
                                // Device-constrained bins stay in the list, hidden and disabled,
                                // to keep the combo indexes in step with the capability options.
                                comboItem.Foreground = Brushes.Gray;
                                comboItem.IsEnabled = false;
                                comboItem.Visibility = Visibility.Collapsed;
                            }
                        }

                        cboBackCoverInputBin.Items.Add(comboItem);
                    }

                    // The saved bin wins over the AutoSelect default, wherever it is in the list.
                    // The AutoSelect branch skips this check.
                    if (option.Attribute("name").Value == _backCoverInputBin) defaultIndex = binIndex;

                    binIndex++;
                }
                cboBackCoverInputBin.SelectedIndex = defaultIndex;
            }
        }

        #endregion

        #region Window Events
        /// <summary>
        /// Reads the owner, localizes the buttons, and wires them. Combo setup runs only when there
        /// is an owner.
        /// </summary>
        private void Window_BackCover_Loaded(object sender, RoutedEventArgs e)
        {
            // Capture the printer capabilities, initialize BackCover selections (if previously set, init with selections), localize settings
            _owner = (DesktopPrintPreference)this.Owner;
            this.Title = GPDStrings.LoadString(false, "IDS_BACK_COVER");
            btnBackCoverOK.Content = GPDStrings.LoadString(true, "IDS_OK");
            btnBackCoverCancel.Content = GPDStrings.LoadString(true, "IDS_CANCEL");

            btnBackCoverCancel.Click += new RoutedEventHandler(this.BtnBackCoverCancel_Click);

            btnBackCoverOK.Click += new RoutedEventHandler(this.BtnBackCoverOk_Click);
            if (_owner != null)
            {
                var docCoverBackValues = _owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentCoverBack");
                // With no DocumentCoverBack feature in the helper, the OK button is disabled and
                // InitBackCover is not called, so the combos stay empty.
                if (null == docCoverBackValues)
                {
                    btnBackCoverOK.IsEnabled = false;
                }
                else
                {
                    // The combo is bound straight to the helper's option objects, so SelectedItem
                    // can be set to SelectedOption by reference.
                    cboDocumentCoverBack.ItemsSource = docCoverBackValues.Options;

                    cboDocumentCoverBack.SelectionChanged += cboBackCover_SelectionChanged;

                    cboDocumentCoverBack.SelectedItem = docCoverBackValues.SelectedOption;
                    InitBackCover();
                }
            }
        }
        #endregion

        #region Html Help
        /// <summary>
        /// F1 on a control looks up help by the control's Name and opens it at the control's
        /// top-left corner in screen coordinates. The key is marked handled so nothing else reacts
        /// to F1.
        /// </summary>
        private void HtmlHelp_F1KeyDown(object sender, KeyEventArgs e)
        {
            var depObject = sender as DependencyObject;
            var frameworkElement = sender as FrameworkElement;

            if (null != depObject && null != frameworkElement)
            {
                if (e.Key == Key.F1)
                {
                    var field = depObject.GetValue(FrameworkElement.NameProperty) as string;
                    // Translating (0,0) to the element itself gives its own origin. PointToScreen
                    // then converts that to screen coordinates, and the coordinates are truncated
                    // to int.
                    var pElement = frameworkElement.TranslatePoint(new Point(0, 0), frameworkElement);
                    var dPoint = frameworkElement.PointToScreen(pElement);
                    ShowPopupHtmlHelp(field, (int)dPoint.X, (int)dPoint.Y);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same lookup as F1, opened on right-button release, but the event is not marked handled.
        /// </summary>
        private void HtmlHelp_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var depObject = sender as DependencyObject;
            var frameworkElement = sender as FrameworkElement;

            if (null != depObject && null != frameworkElement)
            {
                var field = depObject.GetValue(FrameworkElement.NameProperty) as string;
                var pElement = frameworkElement.TranslatePoint(new Point(0, 0), frameworkElement);
                var dPoint = frameworkElement.PointToScreen(pElement);
                ShowPopupHtmlHelp(field, (int)dPoint.X, (int)dPoint.Y);
            }
        }

        private void ShowPopupHtmlHelp(string objectName, int x, int y)
        {
            _htmlHelpId = 0;
            // Only the input bin and media type controls, combo or label, map to a topic. Any
            // other name keeps the id at zero.
            switch (objectName)
            {
                case "cboBackCoverInputBin":
                case "lblBackCoverInputBin":
                    _htmlHelpId = 14025;
                    break;
                case "cboBackCoverMediaType":
                case "lblBackCoverMediaType":
                    _htmlHelpId = 14100;
                    break;
            }

            // The popup opens only when the owner has a help file name and a topic was found.
            if (!string.IsNullOrEmpty(_owner.HtmlHelpFileName) && _htmlHelpId != 0)
                popupHelp(_owner.HtmlHelpFileName, _htmlHelpId, x, y);
        }

        /// <summary>
        /// The help path is passed as a wide string, because LPTStr with CharSet.Unicode marshals
        /// as UTF-16.
        /// </summary>
        [DllImport("userfors.dll", CharSet = CharSet.Unicode)]
        public static extern void popupHelp([MarshalAs(UnmanagedType.LPTStr)] string helpFile, int helpId, int posx, int posy);
        #endregion
    }
}
