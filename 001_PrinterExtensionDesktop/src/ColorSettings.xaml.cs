/*
 * Runs a modal WPF dialog that edits nine print-schema features: edge control, plus halftone and
 * neutral grays for general, text, graphics and photograph content. On Loaded, each combo box is
 * filled from the matching feature helper in the owner window's PrintSchemaHelperSource. Current
 * selections may then be overridden with defaults taken from the owner's grayscale setting. Next,
 * four summary list boxes are built from the combos. Picking a row in a list shows the combo it
 * stands for, and changing a combo rewrites the text of that row. OK copies every combo's selected
 * option back into its feature helper; Cancel writes nothing back.
 */
using System;
using System.Windows;
using System.Resources;
using System.ComponentModel;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Markup;
using Monotype.PrinterExtension.Types;
using Monotype.PrinterExtension.Helpers;

namespace PrinterExtensionDesktop
{
    /// <summary>
    /// Interaction logic for ColorSettings.xaml
    /// </summary>
    public partial class ColorSettings : Window
    {
        /// <summary>
        /// The owning print preference window, which supplies PrintSchemaHelperSource and the
        /// grayscale and color-settings combos. It is reassigned from Window.Owner in Loaded,
        /// InitSettingsList and both default-setting methods, and the OK handler relies on Loaded
        /// having set it.
        /// </summary>
        private DesktopPrintPreference owner;
        /// <summary>
        /// Sets the window's language and text direction from the current culture before any
        /// content is localized.
        /// </summary>
        public ColorSettings()
        {
            InitializeComponent();
			// The IETF tag gives XmlLanguage a form it accepts, so WPF text formatting follows the
			// user's culture.
			string CurrentCultureName = CultureInfo.CurrentCulture.IetfLanguageTag;
            this.Language = XmlLanguage.GetLanguage(CurrentCultureName);
            // Lower-casing makes the prefix test case-insensitive; any tag starting with "ar" or
            // "he", for example "he-IL" or "ar-SA", flips the whole window to right-to-left, and
            // every other culture is set explicitly to left-to-right.
            if (CurrentCultureName.ToLower().StartsWith("ar") || CurrentCultureName.ToLower().StartsWith("he"))
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// Commits the dialog: for each of the eight combo-backed features it looks up the helper
        /// by feature name and stores the combo's selected item as that helper's SelectedOption. It
        /// then reports success to the caller.
        /// </summary>
        private void btnColorSettingsOK_Click(object sender, RoutedEventArgs e)
        {
            // One variable is reused for every lookup; each Find returns the first helper whose
            // FeatureName matches, or null when the printer does not expose that feature, and a
            // null result skips only that feature.
            PrintSchemaFeatureHelper featureHelper;

            featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGeneralEdgeControl");
			// A combo with no selection gives a null SelectedItem, and the cast passes that null
			// through to SelectedOption.
			if (featureHelper != null) featureHelper.SelectedOption = (IPrintSchemaOption)cboEdgeControl.SelectedItem;

            featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGeneralHalftone");
            if (featureHelper != null) featureHelper.SelectedOption = (IPrintSchemaOption)cboGeneralHalftone.SelectedItem;

            featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageTextHalftone");
            if (featureHelper != null) featureHelper.SelectedOption = (IPrintSchemaOption)cboTHalftone.SelectedItem;

            featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageTextGrays");
            if (featureHelper != null) featureHelper.SelectedOption = (IPrintSchemaOption)cboTNeuTralGrays.SelectedItem;

            featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGraphicsHalftone");
            if (featureHelper != null) featureHelper.SelectedOption = (IPrintSchemaOption)cboGHalftone.SelectedItem;

            featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGraphicsGrays");
            if (featureHelper != null) featureHelper.SelectedOption = (IPrintSchemaOption)cboGNeuTralGrays.SelectedItem;

            featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageImageHalftone");
            if (featureHelper != null) featureHelper.SelectedOption = (IPrintSchemaOption)cboPHalftone.SelectedItem;

            featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageImageGrays");
            if (featureHelper != null) featureHelper.SelectedOption = (IPrintSchemaOption)cboPNeuTralGrays.SelectedItem;

            // Setting DialogResult is only valid when the window was opened with ShowDialog, and
            // the value true becomes ShowDialog's return value.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Closes with DialogResult false and copies no combo values into the feature helpers.
        /// </summary>
        private void btnColorSettingsCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Forces default selections for all nine combos, used when color correction is on and the
        /// PC mode feature is "On". The three neutral-grays combos take the owner's grayscale
        /// index, every halftone combo takes its first option, and edge control takes its second.
        /// Each pick is written straight into its feature helper, so it takes effect even before OK
        /// is pressed.
        /// </summary>
        private void SetNeutralGraysHalftoneEdgeControl(int grayscale_mode)
        {
            PrintSchemaFeatureHelper featureHelper;
            // Defaults to 0, so a grayscale_mode outside 0..2 (including -1 when the owner's
            // grayscale combo has no selection) selects the first neutral-grays option.
            int index = 0;

            // Refreshes owner from Window.Owner; the cast yields null when no owner is set, and
            // the null check below then skips all work.
            owner = (DesktopPrintPreference)this.Owner;

            // Maps mode 0, 1 and 2 to the same index; for example, mode 2 selects option index 2
            // in each of the three neutral-grays combos.
            switch (grayscale_mode)
            {
                case 0:
                    index = 0; break;
                case 1:
                    index = 1; break;
                case 2:
                    index = 2; break;
            }

            if (owner != null)
            {
                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageTextGrays");
                if (featureHelper != null)
                {
                    // For each feature the order is: bind options, pick an index, copy the picked
                    // option into the helper, then attach the row-updating handler.
                    cboTNeuTralGrays.ItemsSource = featureHelper.Options;
                    cboTNeuTralGrays.SelectedIndex = index;
                    featureHelper.SelectedOption = (IPrintSchemaOption)cboTNeuTralGrays.SelectedItem;
                    // This adds a further subscription on top of the one Loaded attached earlier,
                    // so each combo change invokes the handler once per subscription.
                    cboTNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboTNeuTralGrays_SelectionChanged);
                }

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGraphicsGrays");
                if (featureHelper != null)
                {
                    cboGNeuTralGrays.ItemsSource = featureHelper.Options;
                    cboGNeuTralGrays.SelectedIndex = index;
                    featureHelper.SelectedOption = (IPrintSchemaOption)cboGNeuTralGrays.SelectedItem;
                    cboGNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboGNeuTralGrays_SelectionChanged);
                }

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageImageGrays");
                if (featureHelper != null)
                {
                    cboPNeuTralGrays.ItemsSource = featureHelper.Options;
                    cboPNeuTralGrays.SelectedIndex = index;
                    featureHelper.SelectedOption = (IPrintSchemaOption)cboPNeuTralGrays.SelectedItem;
                    cboPNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboPNeuTralGrays_SelectionChanged);
                }

                // Halftone combos ignore grayscale_mode and always fall back to their first
                // option.
                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGeneralHalftone");
                if (featureHelper != null)
                {
                    cboGeneralHalftone.ItemsSource = featureHelper.Options;
                    cboGeneralHalftone.SelectedIndex = 0;
                    featureHelper.SelectedOption = (IPrintSchemaOption)cboGeneralHalftone.SelectedItem;
                    cboGeneralHalftone.SelectionChanged += new SelectionChangedEventHandler(cboGeneralHalftone_SelectionChanged);
                }

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageTextHalftone");
                if (featureHelper != null)
                {
                    cboTHalftone.ItemsSource = featureHelper.Options;
                    cboTHalftone.SelectedIndex = 0;
                    featureHelper.SelectedOption = (IPrintSchemaOption)cboTHalftone.SelectedItem;
                    cboTHalftone.SelectionChanged += new SelectionChangedEventHandler(cboTHalftone_SelectionChanged);
                }

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGraphicsHalftone");
                if (featureHelper != null)
                {
                    cboGHalftone.ItemsSource = featureHelper.Options;
                    cboGHalftone.SelectedIndex = 0;
                    featureHelper.SelectedOption = (IPrintSchemaOption)cboGHalftone.SelectedItem;
                    cboGHalftone.SelectionChanged += new SelectionChangedEventHandler(cboGHalftone_SelectionChanged);
                }

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageImageHalftone");
                if (featureHelper != null)
                {
                    cboPHalftone.ItemsSource = featureHelper.Options;
                    cboPHalftone.SelectedIndex = 0;
                    featureHelper.SelectedOption = (IPrintSchemaOption)cboPHalftone.SelectedItem;
                    cboPHalftone.SelectionChanged += new SelectionChangedEventHandler(cboPHalftone_SelectionChanged);
                }

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGeneralEdgeControl");
                if (featureHelper != null)
                {
                    cboEdgeControl.ItemsSource = featureHelper.Options;
                    // Edge control defaults to the second option in its list, index 1, whatever
                    // grayscale_mode is.
                    cboEdgeControl.SelectedIndex = 1;
                    featureHelper.SelectedOption = (IPrintSchemaOption)cboEdgeControl.SelectedItem;
                    // Subscribed through a lambda, so the handler cannot later be detached by
                    // method reference.
                    cboEdgeControl.SelectionChanged += (sender1, e1) => cboEdgeControl_SelectionChanged(sender1, e1);
                }
            }
        }

        /// <summary>
        /// Sets only the three neutral-grays combos from a fixed table, used when color correction
        /// is on but PC mode is not "On". Mode 0 gives text 0, graphics 0, photographs 1; mode 1
        /// gives all three 0; mode 2 gives all three 1. Any other mode changes nothing. Each chosen
        /// option is also written into its feature helper right away.
        /// </summary>
        private void SetNeutralgrays(int grayscale_mode)
        {
            owner = (DesktopPrintPreference)this.Owner;
            PrintSchemaFeatureHelper featureHelper;

            // Unlike SetNeutralGraysHalftoneEdgeControl, this method leaves the halftone and
            // edge-control combos at the selections Loaded restored.
            switch (grayscale_mode)
            {
                // Mode 0 is the only case in which the photograph combo gets a different index
                // from text and graphics.
                case 0:

                    if (owner != null)
                    {
                        featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageTextGrays");
                        if (featureHelper != null)
                        {
                            cboTNeuTralGrays.ItemsSource = featureHelper.Options;
                            cboTNeuTralGrays.SelectedIndex = 0; featureHelper.SelectedOption = (IPrintSchemaOption)cboTNeuTralGrays.SelectedItem;
                            cboTNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboTNeuTralGrays_SelectionChanged);
                        }

                        featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGraphicsGrays");
                        if (featureHelper != null)
                        {
                            cboGNeuTralGrays.ItemsSource = featureHelper.Options;
                            cboGNeuTralGrays.SelectedIndex = 0; featureHelper.SelectedOption = (IPrintSchemaOption)cboGNeuTralGrays.SelectedItem;
                            cboGNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboGNeuTralGrays_SelectionChanged);
                        }

                        featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageImageGrays");
                        if (featureHelper != null)
                        {
                            cboPNeuTralGrays.ItemsSource = featureHelper.Options;
                            // Photographs take the second option here while text and graphics take
                            // the first.
                            cboPNeuTralGrays.SelectedIndex = 1; featureHelper.SelectedOption = (IPrintSchemaOption)cboPNeuTralGrays.SelectedItem;
                            cboPNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboPNeuTralGrays_SelectionChanged);
                        }
                    }

                    break;

                // Mode 1 selects the first neutral-grays option for all three content types.
                case 1:
                    if (owner != null)
                    {
                        featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageTextGrays");
                        if (featureHelper != null)
                        {
                            cboTNeuTralGrays.ItemsSource = featureHelper.Options;
                            cboTNeuTralGrays.SelectedIndex = 0; featureHelper.SelectedOption = (IPrintSchemaOption)cboTNeuTralGrays.SelectedItem;
                            cboTNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboTNeuTralGrays_SelectionChanged);
                        }

                        featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGraphicsGrays");
                        if (featureHelper != null)
                        {
                            cboGNeuTralGrays.ItemsSource = featureHelper.Options;
                            cboGNeuTralGrays.SelectedIndex = 0; featureHelper.SelectedOption = (IPrintSchemaOption)cboGNeuTralGrays.SelectedItem;
                            cboGNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboGNeuTralGrays_SelectionChanged);
                        }

                        featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageImageGrays");
                        if (featureHelper != null)
                        {
                            cboPNeuTralGrays.ItemsSource = featureHelper.Options;
                            cboPNeuTralGrays.SelectedIndex = 0; featureHelper.SelectedOption = (IPrintSchemaOption)cboPNeuTralGrays.SelectedItem;
                            cboPNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboPNeuTralGrays_SelectionChanged);
                        }
                    }
                    break;

                // Mode 2 selects the second neutral-grays option for all three content types.
                case 2:
                    if (owner != null)
                    {
                        featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageTextGrays");
                        if (featureHelper != null)
                        {
                            cboTNeuTralGrays.ItemsSource = featureHelper.Options;
                            cboTNeuTralGrays.SelectedIndex = 1; featureHelper.SelectedOption = (IPrintSchemaOption)cboTNeuTralGrays.SelectedItem;
                            cboTNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboTNeuTralGrays_SelectionChanged);
                        }

                        featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGraphicsGrays");
                        if (featureHelper != null)
                        {
                            cboGNeuTralGrays.ItemsSource = featureHelper.Options;
                            cboGNeuTralGrays.SelectedIndex = 1; featureHelper.SelectedOption = (IPrintSchemaOption)cboGNeuTralGrays.SelectedItem;
                            cboGNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboGNeuTralGrays_SelectionChanged);
                        }

                        featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageImageGrays");
                        if (featureHelper != null)
                        {
                            cboPNeuTralGrays.ItemsSource = featureHelper.Options;
                            cboPNeuTralGrays.SelectedIndex = 1; featureHelper.SelectedOption = (IPrintSchemaOption)cboPNeuTralGrays.SelectedItem;
                            cboPNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboPNeuTralGrays_SelectionChanged);
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Builds the dialog once the owner is known. In order, it localizes the title, buttons and
        /// labels, reads the PC mode flag, and fills each combo with the feature's current
        /// selection. If color correction is on, it then applies grayscale-based defaults, builds
        /// the summary lists, and locks the dialog when the owner's color-settings combo is at
        /// index 0. Handlers attached in this method fire during the default-setting step, but the
        /// lists are still empty then, so they change no row.
        /// </summary>
        private void WindowColorSettings_Loaded(object sender, RoutedEventArgs e)
        {
			PrintSchemaFeatureHelper featureHelper;
            bool pcmode;

            owner = (DesktopPrintPreference)this.Owner;

            // GPDStrings.LoadString is called with a flag and a resource key for every caption;
            // the same key, such as IDS_HALFTONE, is reused for all four halftone labels.
            this.Title = GPDStrings.LoadString(false, "IDS_SETTINGS");  

            // The button handlers are attached here in code, after the window has loaded.
            btnColorSettingsCancel.Click += new RoutedEventHandler(btnColorSettingsCancel_Click);
            btnColorSettingsOK.Click += new RoutedEventHandler(btnColorSettingsOK_Click);
             
            btnColorSettingsOK.Content = GPDStrings.LoadString(true,"IDS_OK");
            btnColorSettingsCancel.Content = GPDStrings.LoadString(true,"IDS_CANCEL");
            groupGeneral.Header = GPDStrings.LoadString(false, "IDS_COLOR_OPTIONS");
            groupText.Header = GPDStrings.LoadString(false, "IDS_TEXT");
            groupGraphics.Header = GPDStrings.LoadString(false, "IDS_GRAPHICS");
            groupPhotographs.Header = GPDStrings.LoadString(false, "IDS_PHOTO");
            lblEdgeControl.Content = GPDStrings.LoadString(true, "IDS_EDGE_CONTROL");
            lblGeneralHalftone.Content = GPDStrings.LoadString(true, "IDS_HALFTONE");
            lblTHalftone.Content = GPDStrings.LoadString(true, "IDS_HALFTONE");
            lblTNeutralGrays.Content = GPDStrings.LoadString(true, "IDS_NEUTRAL_GRAYS");
            lblGHalftone.Content = GPDStrings.LoadString(true, "IDS_HALFTONE");
            lblGNeutralGrays.Content = GPDStrings.LoadString(true, "IDS_NEUTRAL_GRAYS");
            lblPHalftone.Content = GPDStrings.LoadString(true, "IDS_HALFTONE");
            lblPNeutralGrays.Content = GPDStrings.LoadString(true, "IDS_NEUTRAL_GRAYS");

            // Stays false when there is no owner, no DocumentPCEnable feature, or its selected
            // option has any name other than "On".
            pcmode = false;

            if (owner != null)
            {
                // Compared by option Name, so pcmode is true only for an option named exactly
                // "On".
                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentPCEnable");
                if (featureHelper != null) { pcmode = featureHelper.SelectedOption.Name == "On"; }

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGeneralEdgeControl");
                if (featureHelper != null)
				{
					cboEdgeControl.ItemsSource = featureHelper.Options;
					// Preselects the option the helper already holds, so the dialog opens on the
					// saved value rather than on a default.
					cboEdgeControl.SelectedItem = featureHelper.SelectedOption;
					// Attached before the combos are adjusted below, so later selection changes in
					// this method already invoke the row handlers.
					cboEdgeControl.SelectionChanged += (sender1, e1) => cboEdgeControl_SelectionChanged(sender1, e1);
				}

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGeneralHalftone");
                if (featureHelper != null)
				{
					cboGeneralHalftone.ItemsSource = featureHelper.Options;
					cboGeneralHalftone.SelectedItem = featureHelper.SelectedOption;
					cboGeneralHalftone.SelectionChanged += new SelectionChangedEventHandler(cboGeneralHalftone_SelectionChanged);
				}

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageTextHalftone");
                if (featureHelper != null)
				{
					cboTHalftone.ItemsSource = featureHelper.Options;
					cboTHalftone.SelectedItem = featureHelper.SelectedOption;
					cboTHalftone.SelectionChanged += new SelectionChangedEventHandler(cboTHalftone_SelectionChanged);
				}

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageTextGrays");
                if (featureHelper != null)
				{
					cboTNeuTralGrays.ItemsSource = featureHelper.Options;
					cboTNeuTralGrays.SelectedItem = featureHelper.SelectedOption;
					cboTNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboTNeuTralGrays_SelectionChanged);
				}

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGraphicsHalftone");
                if (featureHelper != null)
				{
					cboGHalftone.ItemsSource = featureHelper.Options;
					cboGHalftone.SelectedItem = featureHelper.SelectedOption;
					cboGHalftone.SelectionChanged += new SelectionChangedEventHandler(cboGHalftone_SelectionChanged);
				}

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageGraphicsGrays");
                if (featureHelper != null)
				{
					cboGNeuTralGrays.ItemsSource = featureHelper.Options;
					cboGNeuTralGrays.SelectedItem = featureHelper.SelectedOption;
					cboGNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboGNeuTralGrays_SelectionChanged);
				}

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageImageHalftone");
                if (featureHelper != null)
				{
					cboPHalftone.ItemsSource = featureHelper.Options;
					cboPHalftone.SelectedItem = featureHelper.SelectedOption;
					cboPHalftone.SelectionChanged += new SelectionChangedEventHandler(cboPHalftone_SelectionChanged);
				}

                featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "PageImageGrays");
                if (featureHelper != null)
				{
					cboPNeuTralGrays.ItemsSource = featureHelper.Options;
					cboPNeuTralGrays.SelectedItem = featureHelper.SelectedOption;
					cboPNeuTralGrays.SelectionChanged += new SelectionChangedEventHandler(cboPNeuTralGrays_SelectionChanged);
				}
				
				// Color correction decides whether the saved selections stand or are replaced by
				// defaults derived from the owner's grayscale choice.
				featureHelper = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentColorCorrection");
                if (featureHelper != null)
                {
                    // Only the first option's Selected flag is checked; when any other option is
                    // selected, the saved selections are kept.
                    if (featureHelper.Options[0].Selected)
                    {
                        // The PC mode flag picks between the broader method, which resets halftone
                        // and edge control too, and the one that touches only neutral grays.
                        if (pcmode)
                            SetNeutralGraysHalftoneEdgeControl(owner.cboPrintInGrayscale.SelectedIndex);
                        else
                            SetNeutralgrays(owner.cboPrintInGrayscale.SelectedIndex);
                    }
                }
                
                // Must run after all combos hold their final selections, because each list row
                // copies its combo's DisplayName when it is created.
                InitSettingsList();

                // Index 0 in the owner's color-settings combo makes the whole dialog read-only,
                // with OK disabled, so only Cancel can close it.
                if (owner.cboColorSettings.SelectedIndex == 0)
                {
                    // The chained assignment evaluates from right to left and sets IsEnabled to
                    // false on every control named; cboGHalftone simply appears twice.
                    listTextSettings.IsEnabled = listPhotographsSettings.IsEnabled = listGraphicsSettings.IsEnabled = listGeneralSettings.IsEnabled = cboTHalftone.IsEnabled = cboGHalftone.IsEnabled = cboPHalftone.IsEnabled = cboGHalftone.IsEnabled = cboGeneralHalftone.IsEnabled = cboTNeuTralGrays.IsEnabled = cboGNeuTralGrays.IsEnabled = cboPNeuTralGrays.IsEnabled = cboEdgeControl.IsEnabled = false;
                    btnColorSettingsOK.IsEnabled = false;

                }
            }
            

        }

        /// <summary>
        /// Shows the text combo for the chosen summary row and hides the other, using the Hidden
        /// setting so the layout space stays reserved.
        /// </summary>
        private void listTextSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 maps to the neutral-grays row because InitSettingsList adds that row first
            // when its combo has options. Any other index, including -1 for no selection, shows
            // the halftone combo.
            if (listTextSettings.SelectedIndex == 0)
            {
                cboTHalftone.Visibility = Visibility.Hidden;
                lblTHalftone.Visibility = Visibility.Hidden;
                cboTNeuTralGrays.Visibility = Visibility.Visible;
                lblTNeutralGrays.Visibility = Visibility.Visible;
            }
            else
            {
                cboTHalftone.Visibility = Visibility.Visible;
                lblTHalftone.Visibility = Visibility.Visible;
                cboTNeuTralGrays.Visibility = Visibility.Hidden;
                lblTNeutralGrays.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same row-to-combo switch as the text list: row 0 shows photograph neutral grays,
        /// anything else shows photograph halftone.
        /// </summary>
        private void listPhotographsSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listPhotographsSettings.SelectedIndex == 0)
            {
                cboPHalftone.Visibility = Visibility.Hidden;
                lblPHalftone.Visibility = Visibility.Hidden;
                cboPNeuTralGrays.Visibility = Visibility.Visible;
                lblPNeutralGrays.Visibility = Visibility.Visible;
            }
            else
            {
                cboPHalftone.Visibility = Visibility.Visible;
                lblPHalftone.Visibility = Visibility.Visible;
                cboPNeuTralGrays.Visibility = Visibility.Hidden;
                lblPNeutralGrays.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same row-to-combo switch for graphics: row 0 shows neutral grays, anything else shows
        /// halftone.
        /// </summary>
        private void listGraphicsSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listGraphicsSettings.SelectedIndex == 0)
            {
                cboGHalftone.Visibility = Visibility.Hidden;
                lblGHalftone.Visibility = Visibility.Hidden;
                cboGNeuTralGrays.Visibility = Visibility.Visible;
                lblGNeutralGrays.Visibility = Visibility.Visible;
            }
            else
            {
                cboGHalftone.Visibility = Visibility.Visible;
                lblGHalftone.Visibility = Visibility.Visible;
                cboGNeuTralGrays.Visibility = Visibility.Hidden;
                lblGNeutralGrays.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// For the general list, row 0 is edge control, because InitSettingsList adds it before
        /// general halftone, and any other index shows general halftone.
        /// </summary>
        private void listGeneralSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listGeneralSettings.SelectedIndex == 0)
            {
                cboGeneralHalftone.Visibility = Visibility.Hidden;
                lblGeneralHalftone.Visibility = Visibility.Hidden;
                cboEdgeControl.Visibility = Visibility.Visible;
                lblEdgeControl.Visibility = Visibility.Visible;
            }
            else
            {
                cboGeneralHalftone.Visibility = Visibility.Visible;
                lblGeneralHalftone.Visibility = Visibility.Visible;
                cboEdgeControl.Visibility = Visibility.Hidden;
                lblEdgeControl.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Rewrites the selected row of the general list with the edge-control label and the
        /// combo's current DisplayName. The selected row is used rather than a fixed one, because
        /// the combo is visible only while its row is selected. While the list is still empty
        /// during Loaded, there is no selected item and only the index restore runs.
        /// </summary>
        private void cboEdgeControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Saved first so the list selection can be written back after the row's text is
            // changed.
            int oldIdx = listGeneralSettings.SelectedIndex;

            // Rows are ListBoxItems whose content is a StackPanel holding a label TextBlock
            // followed by a value TextBlock; any other shape is skipped.
            ListBoxItem item = listGeneralSettings.SelectedItem as ListBoxItem;
            if (null != item)
            {
                StackPanel panel = item.Content as StackPanel;

                // Checks that the panel exists, that its first child is a TextBlock and that its
                // second child casts to TextBlock before writing either text.
                if (panel != null && panel.Children != null && panel != null && panel.Children[0] != null && panel.Children[0] is TextBlock && panel.Children[1] != null &&
                   null != (panel.Children[1] as TextBlock))
                {
                    (panel.Children[0] as TextBlock).Text = GPDStrings.LoadString(false, "IDS_EDGE_CONTROL"); 
                    // A null SelectedItem leaves the value text as it was and only the label is
                    // refreshed.
                    if (cboEdgeControl != null)
                        if (cboEdgeControl.SelectedItem != null)
                            (panel.Children[1] as TextBlock).Text = ((IPrintSchemaOption)cboEdgeControl.SelectedItem).DisplayName;
                }
            }
            // Reassigns the saved index so the general list ends with the same selection it had
            // before the handler ran.
            listGeneralSettings.SelectedIndex = oldIdx;
        }

        /// <summary>
        /// Rewrites the selected general-list row with the halftone label and the general halftone
        /// combo's DisplayName, and then restores the list's saved index.
        /// </summary>
        private void cboGeneralHalftone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int oldIdx = listGeneralSettings.SelectedIndex;

            ListBoxItem item = listGeneralSettings.SelectedItem as ListBoxItem;
            if (item != null)
            {
                StackPanel panel = item.Content as StackPanel;
                if (panel != null)
                {
                    // The as-casts give null for children that are not TextBlocks, and the null
                    // checks then skip writing to them.
                    TextBlock t = (panel.Children[0] as TextBlock);
                    if (t != null)
                        t.Text = GPDStrings.LoadString(false, "IDS_HALFTONE");
                    // The second child shows the option's DisplayName, the same text
                    // InitSettingsList put there when the row was built.
                    TextBlock t2 = (panel.Children[1] as TextBlock);
                    if (t2 != null)
                        t2.Text = ((IPrintSchemaOption)cboGeneralHalftone.SelectedItem).DisplayName;
                }
            }
            // The index saved before the update is written back so the list keeps the same row
            // selected.
            listGeneralSettings.SelectedIndex = oldIdx;
        }

        /// <summary>
        /// Text-list counterpart for halftone: writes the halftone label and the combo's
        /// DisplayName into the selected text row, then restores the list's index.
        /// </summary>
        private void cboTHalftone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int oldIdx = listTextSettings.SelectedIndex;

            ListBoxItem item = listTextSettings.SelectedItem as ListBoxItem;
            if (item != null)
            {
                StackPanel panel = item.Content as StackPanel;
                if (panel != null)
                {
                    TextBlock t = (panel.Children[0] as TextBlock);
                    if (t != null)
                        t.Text = GPDStrings.LoadString(false, "IDS_HALFTONE");
                    TextBlock t2 = (panel.Children[1] as TextBlock);
                    if (t2 != null)
                        t2.Text = ((IPrintSchemaOption)cboTHalftone.SelectedItem).DisplayName;
                }
            }
            listTextSettings.SelectedIndex = oldIdx;
        }

        /// <summary>
        /// Text-list counterpart for neutral grays: writes the neutral-grays label and the combo's
        /// DisplayName into the selected text row, then restores the list's index.
        /// </summary>
        private void cboTNeuTralGrays_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int oldIdx = listTextSettings.SelectedIndex;

            ListBoxItem item = listTextSettings.SelectedItem as ListBoxItem;
            if (item != null)
            {
                StackPanel panel = item.Content as StackPanel;
                if (panel != null)
                {
                    TextBlock t = (panel.Children[0] as TextBlock);
                    if (t != null)
                        t.Text = GPDStrings.LoadString(false, "IDS_NEUTRAL_GRAYS");
                    TextBlock t2 = (panel.Children[1] as TextBlock);
                    if (t2 != null)
                        t2.Text = ((IPrintSchemaOption)cboTNeuTralGrays.SelectedItem).DisplayName;
                }
            }
            listTextSettings.SelectedIndex = oldIdx;
        }

        /// <summary>
        /// Graphics-list counterpart for halftone, updating whichever graphics row is selected and
        /// then restoring its index.
        /// </summary>
        private void cboGHalftone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int oldIdx = listGraphicsSettings.SelectedIndex;

            ListBoxItem item = listGraphicsSettings.SelectedItem as ListBoxItem;
            if (item != null)
            {
                StackPanel panel = item.Content as StackPanel;
                if (panel != null)
                {
                    TextBlock t = (panel.Children[0] as TextBlock);
                    if (t != null)
                        t.Text = GPDStrings.LoadString(false, "IDS_HALFTONE");
                    TextBlock t2 = (panel.Children[1] as TextBlock);
                    if (t2 != null)
                        t2.Text = ((IPrintSchemaOption)cboGHalftone.SelectedItem).DisplayName;
                }
            }
            listGraphicsSettings.SelectedIndex = oldIdx;
        }

        /// <summary>
        /// Graphics-list counterpart for neutral grays, updating whichever graphics row is selected
        /// and then restoring its index.
        /// </summary>
        private void cboGNeuTralGrays_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int oldIdx = listGraphicsSettings.SelectedIndex;

            ListBoxItem item = listGraphicsSettings.SelectedItem as ListBoxItem;
            if (item != null)
            {
                StackPanel panel = item.Content as StackPanel;
                if (panel != null)
                {
                    TextBlock t = (panel.Children[0] as TextBlock);
                    if (t != null)
                        t.Text = GPDStrings.LoadString(false, "IDS_NEUTRAL_GRAYS");
                    TextBlock t2 = (panel.Children[1] as TextBlock);
                    if (t2 != null)
                        t2.Text = ((IPrintSchemaOption)cboGNeuTralGrays.SelectedItem).DisplayName;
                }
            }
            listGraphicsSettings.SelectedIndex = oldIdx;
        }

        /// <summary>
        /// Photograph-list counterpart for halftone, updating whichever photograph row is selected
        /// and then restoring its index.
        /// </summary>
        private void cboPHalftone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int oldIdx = listPhotographsSettings.SelectedIndex;

            ListBoxItem item = listPhotographsSettings.SelectedItem as ListBoxItem;
            if (item != null)
            {
                StackPanel panel = item.Content as StackPanel;
                if (panel != null)
                {
                    TextBlock t = (panel.Children[0] as TextBlock);
                    if (t != null)
                        t.Text = GPDStrings.LoadString(false, "IDS_HALFTONE");
                    TextBlock t2 = (panel.Children[1] as TextBlock);
                    if (t2 != null)
                        t2.Text = ((IPrintSchemaOption)cboPHalftone.SelectedItem).DisplayName;
                }
            }
            listPhotographsSettings.SelectedIndex = oldIdx;
        }

        /// <summary>
        /// Photograph-list counterpart for neutral grays, updating whichever photograph row is
        /// selected and then restoring its index.
        /// </summary>
        private void cboPNeuTralGrays_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int oldIdx = listPhotographsSettings.SelectedIndex;

            ListBoxItem item = listPhotographsSettings.SelectedItem as ListBoxItem;
            if (item != null)
            {
                StackPanel panel = item.Content as StackPanel;
                if (panel != null)
                {
                    TextBlock t = (panel.Children[0] as TextBlock);
                    if (t != null)
                        t.Text = GPDStrings.LoadString(false, "IDS_NEUTRAL_GRAYS");
                    TextBlock t2 = (panel.Children[1] as TextBlock);
                    if (t2 != null)
                        t2.Text = ((IPrintSchemaOption)cboPNeuTralGrays.SelectedItem).DisplayName;
                }
            }
            listPhotographsSettings.SelectedIndex = oldIdx;
        }

        /// <summary>
        /// Adds one summary row per non-empty combo to the four lists. Each row pairs a localized
        /// label with the selected option's DisplayName, and rows are added grays before halftone,
        /// with edge control before general halftone. The list handlers rely on that order. It then
        /// selects the first row of each list so the matching combo becomes visible.
        /// </summary>
        private void InitSettingsList()
        {
            // Refreshed from Window.Owner here as well, although the rows below are built only
            // from the dialog's own combos.
            owner = (DesktopPrintPreference)this.Owner;

            ColorSettingsLBItem item;

            //Text
            if (cboTNeuTralGrays.Items.Count > 0)
            {
                // ColorSettingsLBItem builds the row, and its lbi member is the object added to
                // the list, so the list handlers later find a ListBoxItem there.
                item = new ColorSettingsLBItem(GPDStrings.LoadString(false, "IDS_NEUTRAL_GRAYS"), ((IPrintSchemaOption)cboTNeuTralGrays.SelectedItem).DisplayName);
                listTextSettings.Items.Add(item.lbi);
            }

            if (cboTHalftone.Items.Count > 0)
            {
                item = new ColorSettingsLBItem(GPDStrings.LoadString(false, "IDS_HALFTONE"), ((IPrintSchemaOption)cboTHalftone.SelectedItem).DisplayName);
                listTextSettings.Items.Add(item.lbi);
            }


            //Graphics
            if (cboGNeuTralGrays.Items.Count > 0)
            {
                item = new ColorSettingsLBItem(GPDStrings.LoadString(false, "IDS_NEUTRAL_GRAYS"), ((IPrintSchemaOption)cboGNeuTralGrays.SelectedItem).DisplayName);
                listGraphicsSettings.Items.Add(item.lbi);
            }

            if (cboGHalftone.Items.Count > 0)
            {
                item = new ColorSettingsLBItem(GPDStrings.LoadString(false, "IDS_HALFTONE"), ((IPrintSchemaOption)cboGHalftone.SelectedItem).DisplayName);
                listGraphicsSettings.Items.Add(item.lbi);
            }

            //Photographs
            if (cboPNeuTralGrays.Items.Count > 0)
            {
                item = new ColorSettingsLBItem(GPDStrings.LoadString(false, "IDS_NEUTRAL_GRAYS"), ((IPrintSchemaOption)cboPNeuTralGrays.SelectedItem).DisplayName);
                listPhotographsSettings.Items.Add(item.lbi);
            }

            if (cboPHalftone.Items.Count > 0)
            {
                item = new ColorSettingsLBItem(GPDStrings.LoadString(false, "IDS_HALFTONE"), ((IPrintSchemaOption)cboPHalftone.SelectedItem).DisplayName);
                listPhotographsSettings.Items.Add(item.lbi);
            }

            // Edge control goes into the general list first, so it becomes row 0, the row
            // listGeneralSettings_SelectionChanged pairs with edge control.
            if (cboEdgeControl.Items.Count > 0)
            {
                item = new ColorSettingsLBItem(GPDStrings.LoadString(false, "IDS_EDGE_CONTROL"), ((IPrintSchemaOption)cboEdgeControl.SelectedItem).DisplayName);
                listGeneralSettings.Items.Add(item.lbi);
            }

            if (cboGeneralHalftone.Items.Count > 0)
            {
                item = new ColorSettingsLBItem(GPDStrings.LoadString(false, "IDS_HALFTONE"), ((IPrintSchemaOption)cboGeneralHalftone.SelectedItem).DisplayName);
                listGeneralSettings.Items.Add(item.lbi);
            }

            // A list with no rows gets no handler and no selection, so both of its combos keep the
            // visibility they had at load.
            if (listGeneralSettings.Items.Count > 0)
            {
                // The handler is attached before SelectedIndex is set, so selecting row 0 runs it
                // immediately and sets the initial visibility of the matching combo and label.
                listGeneralSettings.SelectionChanged += new SelectionChangedEventHandler(listGeneralSettings_SelectionChanged);
                listGeneralSettings.SelectedIndex = 0;
            }

            if (listGraphicsSettings.Items.Count > 0)
            {
                listGraphicsSettings.SelectionChanged += new SelectionChangedEventHandler(listGraphicsSettings_SelectionChanged);
                listGraphicsSettings.SelectedIndex = 0;
            }

            if (listPhotographsSettings.Items.Count > 0)
            {
                listPhotographsSettings.SelectionChanged += new SelectionChangedEventHandler(listPhotographsSettings_SelectionChanged);
                listPhotographsSettings.SelectedIndex = 0;
            }

            // Text is handled last, but each list is independent, so the order of these four
            // blocks does not change the result.
            if (listTextSettings.Items.Count > 0)
            {
                listTextSettings.SelectionChanged += new SelectionChangedEventHandler(listTextSettings_SelectionChanged);
                listTextSettings.SelectedIndex = 0;
            }
        }
    }
}
