/*
 * A WPF dialog for printing chosen pages on different paper. Its Loaded handler takes the owning
 * DesktopPrintPreference window. If that window's print schema helper has a
 * DocumentMediaException1 feature, InitInsertPrint fills the media type and input bin combos from
 * the owner's capabilities XML and fills the page list from the ticket. The selection handlers
 * copy choices into the public Inserts fields, and OK writes them back to the owner's Inserts
 * properties. The page box is filtered to digits and commas as the user types and is normalized
 * when it loses focus. F1 or a right click on a combo or its label shows popup help through a
 * native call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Monotype.PrinterExtension.Helpers;
using Monotype.PrinterExtension.Types;
using System.Globalization;
using System.Windows.Markup;
using System.Runtime.InteropServices;
namespace PrinterExtensionDesktop
{
	/// <summary>
	/// Interaction logic for InsertPrint.xaml
	/// </summary>
	public partial class InsertPrint : System.Windows.Window
	{
		/// <summary>
		/// Native help popup taking the help file path, a topic ID and screen coordinates; only
		/// showPopupHtmlHelp calls it.
		/// </summary>
		[DllImport("userfors.dll", EntryPoint = "popupHelp", CharSet = CharSet.Unicode)]
		public static extern void popupHelp([MarshalAs(UnmanagedType.LPTStr)] string HelpFile, int helpID, int posx, int posy);

		public InsertPrint()
		{
			InitializeComponent();

			var culture = System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag;
			this.Language = XmlLanguage.GetLanguage(culture);
			// Tags starting with "ar" or "he" lay the window out right to left; for example
			// "he-IL" gives RightToLeft and "en-US" gives LeftToRight.
			if (culture.ToLower().StartsWith("ar") || culture.ToLower().StartsWith("he"))
			{
				this.FlowDirection = FlowDirection.RightToLeft;
			}
			else
			{
				this.FlowDirection = FlowDirection.LeftToRight;
			}
			// Turns off the input method editor for the page list box, whose input the handlers
			// limit to digits and commas.
			InputMethod.SetIsInputMethodEnabled(edInsertPrintPages, false);
		}

		// Define the necessary variabls on this page.
		private DesktopPrintPreference owner;
		/// <summary>
		/// Working values for the dialog: InitInsertPrint loads them from the owner, the combo
		/// handlers update the type and bin, and OK copies them back; OK writes fixed names for
		/// size and usage instead of these fields.
		/// </summary>
		public String InsertsMediaSize;
		public String InsertsMediaType;
		public String InsertsInputBin;
		public String InsertsExceptionUsage;
		public String InsertsPagesText;

		// Define Insert Print event handlers.
		private void btnInsertPrintOK_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Prefix joined to the option names to form the qualified names handed to the owner.
			String sNS = "ns0000";
			if (edInsertPrintPages.Text.Trim() != "")
			{
				owner.InsertsPrintInputBin = this.InsertsInputBin;
				owner.InsertsPrintMediaType = this.InsertsMediaType;
				owner.InsertsPrintMediaSize = sNS + ":UsePageMediaSize";
				owner.InsertsPrintExceptionUsage = sNS + ":SpecifiedPages";
				owner.InsertPrintPagesList = edInsertPrintPages.Text.Trim();
			}
			else
			{
				// A missing selection or a Tag that is not a string falls back to the last bin the
				// selection handler recorded.
				owner.InsertsPrintInputBin = (cboInsertPrintInputBin.SelectedItem as ComboBoxItem)?.Tag as String ?? this.InsertsInputBin;
				// Item 0 is the entry used as the default when nothing was chosen; an empty combo
				// keeps the dialog's media type.
				owner.InsertsPrintMediaType = (cboInsertPrintMediaType.Items.Count > 0)
					? (cboInsertPrintMediaType.Items[0] as DesktopPrintPreference.customComboItem).name : this.InsertsMediaType;
				owner.InsertsPrintMediaSize = sNS + ":UsePageMediaSize";
				owner.InsertsPrintExceptionUsage = sNS + ":SpecifiedPages";
				owner.InsertPrintPagesList = "";
			}
			// Setting DialogResult ends a modal ShowDialog and returns this value to the caller.
			this.DialogResult = true;
			this.Close();
		}

		private void btnInsertPrintCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void cboInsertPrintInputBin_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The Tag holds the bin's qualified name, set from the capability option's name
			// attribute when the combo was filled.
			this.InsertsInputBin = (cboInsertPrintInputBin.SelectedItem as ComboBoxItem).Tag as String;
			return;
		}

		private void cboInsertPrintMediaType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox cb = sender as ComboBox;
			if (cb != null)
				this.InsertsMediaType = (cb.SelectedItem as DesktopPrintPreference.customComboItem).name;
			return;
		}
		// Initiate the InsertPring page.
		private void InitInsertPrint(Boolean bFillCombos = true)
		{
			lblInsertPrintMediaType.Content = GPDStrings.LoadString(true,"IDS_PAPER_TYPE_COL_HK");
			lblInsertPrintInputBin.Content = GPDStrings.LoadString(true,"IDS_PAPER_SOURCE_COL_HK");
			lblInsertPrintPages.Content = GPDStrings.LoadString(false,"IDS_EG_1_3_5");

			// Copying the owner's values first means Cancel leaves the owner unchanged, because
			// only OK writes back.
			InsertsMediaSize = owner.InsertsPrintMediaSize;
			InsertsMediaType = owner.InsertsPrintMediaType;
			InsertsInputBin = owner.InsertsPrintInputBin;
			InsertsExceptionUsage = owner.InsertsPrintExceptionUsage;

			List<System.Xml.Linq.XElement> xlJobFeatures = owner.xlTicket.Elements(owner.psf + "Feature").ToList();
			var fefDocExceptCaps1 = owner.xlCaps.Elements(owner.psf + "Feature").FirstOrDefault
				((node) => (node.Attribute("name").Value == owner.getQName("DocumentMediaException1", owner.mti)));
			// Without the exception feature in the capabilities, the combos stay empty, no
			// handlers are attached and the page box is not loaded.
			if (fefDocExceptCaps1 == null) return;

			List<System.Xml.Linq.XElement> xlDocExceptOptFeats = fefDocExceptCaps1.Elements(owner.psf + "Feature").ToList();
			System.Xml.Linq.XElement xDocMedExJT = xlJobFeatures.Find(node => (node.Attribute("name").Value == owner.getQName("DocumentMediaException1", owner.mti)));

			// Handlers are attached before the combos are filled, so setting SelectedIndex below
			// also stores that item's value in the Inserts fields.
			cboInsertPrintInputBin.SelectionChanged += new SelectionChangedEventHandler(cboInsertPrintInputBin_SelectionChanged);
			cboInsertPrintMediaType.SelectionChanged += new SelectionChangedEventHandler(cboInsertPrintMediaType_SelectionChanged);

			int index = 0;
			// A missing MediaType feature makes Find return null, so ToList throws and the catch
			// hides the media type label and combo.
			try
			{
				List<System.Xml.Linq.XElement> xlMediaTypes = xlDocExceptOptFeats.Find(node =>
					(node.Attribute("name").Value == owner.getQName("MediaType", owner.mti))).Elements(owner.psf + "Option").ToList();
				foreach (var xMediaType in xlMediaTypes)
				{
					// The index counts only the options added to the combo, so it matches the
					// combo position.
					var xDisplayName = xMediaType.Element(owner.psf + "Property");
					if (xDisplayName == null) continue;
					if (bFillCombos)
						cboInsertPrintMediaType.Items.Add(new DesktopPrintPreference.customComboItem
						(xMediaType.Attribute("name").Value, xDisplayName.Value));
					// When the saved type matches, its combo position is selected.
					if (InsertsMediaType == xMediaType.Attribute("name").Value)
						cboInsertPrintMediaType.SelectedIndex = index;
					index++;
				}
				// Default is to use the Printer Default value.
				if (InsertsMediaType == "")
					cboInsertPrintMediaType.SelectedIndex = 0;
			}
			catch
			{
				// No Media Type is available.
				lblInsertPrintMediaType.Visibility = Visibility.Collapsed;
				cboInsertPrintMediaType.Visibility = Visibility.Collapsed;
			}

			List<System.Xml.Linq.XElement> xlInputBins = xlDocExceptOptFeats.Find
				(node => (node.Attribute("name").Value == owner.getQName("InputBin", owner.mti)))?.Elements(owner.psf + "Option").ToList() ?? new List<XElement>();
			// valueIndex 1 is the fallback position when no saved bin matches; index walks the
			// capability bins and inputBinFeature.Options together.
			int valueIndex = 1; index = 0;

			// Find the input bins in the Job.
			var inputBinFeature = owner.PrintSchemaHelperSource.Features.Find(new Predicate<PrintSchemaFeatureHelper>((node) =>
				(node.FeatureName == "JobInputBin")));
			String sJIB = owner.getQName(inputBinFeature.SelectedOption.Name, inputBinFeature.SelectedOption.XmlNamespace);

			// Clearing first keeps a repeated fill from duplicating entries.
			cboInsertPrintInputBin.Items.Clear();
			foreach (var xInputBin in xlInputBins)
			{
				if (bFillCombos)
				{
					ComboBoxItem item = new ComboBoxItem();
					// inputBinFeature.Options is read at the same index as the capability bins, so both
					// lists must share order and length or the lookup goes out of range.
					PrintSchemaConstrainedSetting cs = inputBinFeature.Options[index].Constrained;
					item.Tag = xInputBin.Attribute("name").Value;
					var xDisplayName = xInputBin.Element(owner.psf + "Property");
					if (xDisplayName != null) item.Content = xDisplayName.Value;

					// Only bins that are not device-constrained and are not AutoSelect are shown
					// and selectable; the others are still added, collapsed and disabled, so combo
					// positions keep matching index.
					if ((cs != PrintSchemaConstrainedSetting.Device) && (item.Tag.ToString() != "psk:AutoSelect"))
					{
						item.Foreground = System.Windows.Media.Brushes.Black;
						item.IsEnabled = true;
					}
					else
					{
						if (item.Tag.ToString() == "psk:AutoSelect")
						{
							item.Foreground = System.Windows.Media.Brushes.Gray;
							item.IsEnabled = false;
							item.Visibility = Visibility.Collapsed;
							cboInsertPrintInputBin.Items.Add(item);
							// This gives the combo position just after AutoSelect, unless the saved
							// bin came before it. For example, AutoSelect added first makes the
							// count 1, so the next bin becomes the default.
							if (!xlInputBins.Take(index).Any(bin => bin.Attribute("name").Value == InsertsInputBin))
								valueIndex = cboInsertPrintInputBin.Items.Count;
							index++;
							continue;	// We don't want to the AutoSelect to display.
						}
						item.Foreground = System.Windows.Media.Brushes.Gray;
						item.IsEnabled = false;
						item.Visibility = Visibility.Collapsed;
					}
					cboInsertPrintInputBin.Items.Add(item);
				}
				// A bin matching the saved value overrides the default position; index is still
				// counted when the combos are not filled.
				if (xInputBin.Attribute("name").Value == InsertsInputBin)
					valueIndex = index;
				index++;
			}
			// Setting the position fires the bin handler, which stores that item's Tag in
			// InsertsInputBin.
			cboInsertPrintInputBin.SelectedIndex = valueIndex;

			// The page list comes from the ticket's DocumentExceptionPages2 parameter, or is empty
			// when the ticket has none.
			var xlExceptionPages = owner.xlTicket.Elements(owner.psf + "ParameterInit").FirstOrDefault
				((node) => (node.Attribute("name").Value == owner.getQName("DocumentExceptionPages2", owner.mti)));
			if (xlExceptionPages != null)
				edInsertPrintPages.Text = xlExceptionPages.Value;
			else
				edInsertPrintPages.Text = "";
			// The filters are attached only once InitInsertPrint runs this far.
			edInsertPrintPages.PreviewTextInput += edInsertPrintPages_PreviewTextInput;
			edInsertPrintPages.LostFocus += edInsertPrintPages_LostFocus;
		}

		/// <summary>
		/// Normalizes the page list when the box loses focus: " 1  3,,5, " trims to "1  3,,5,",
		/// whitespace runs become commas giving "1,3,,5,", repeated commas collapse to "1,3,5," and
		/// the outer commas are stripped, leaving "1,3,5".
		/// </summary>
		private void edInsertPrintPages_LostFocus(object sender, RoutedEventArgs e)
		{
			TextBox tb = sender as TextBox;
			String s = String.Empty;
			if (tb != null)
			{
				s = tb.Text.Trim();
				s = Regex.Replace(s, @"\s+", ",");
				s = Regex.Replace(s, @",+", ",");
				s = s.TrimStart(',');
				s = s.TrimEnd(',');
				tb.Text = s.Trim();
			}
		}

		private void edInsertPrintPages_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		/// <summary>
		/// Passes the control's name and its top-left corner in screen coordinates; translating
		/// (0,0) into the element itself gives its own origin. Marking F1 handled stops it from
		/// going further.
		/// </summary>
		private void HtmlHelp_F1KeyDown(object sender, KeyEventArgs e)
		{
			DependencyObject depObj = sender as DependencyObject;
			if (depObj != null)
			{
				String objName = depObj.GetValue(System.Windows.FrameworkElement.NameProperty) as String;
				FrameworkElement elem = sender as FrameworkElement;
				if (elem != null)
				{
					Point posRelativeToMinAvailableOffset = elem.TranslatePoint(new Point(0, 0), elem);
					Point posRelativeToScreen = elem.PointToScreen(posRelativeToMinAvailableOffset);
					if (e.Key == System.Windows.Input.Key.F1)
					{
						showPopupHtmlHelp(objName, (int)posRelativeToScreen.X, (int)posRelativeToScreen.Y);
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// On right-mouse-button click, display the popup help for the control.
		/// </summary>
		private void HtmlHelp_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			DependencyObject depObj = sender as DependencyObject;
			if (depObj != null)
			{
				String objName = depObj.GetValue(System.Windows.FrameworkElement.NameProperty) as String;
				FrameworkElement elem = sender as FrameworkElement;
				if (elem != null)
				{
					Point posRelativeToMinAvailableOffset = elem.TranslatePoint(new Point(0, 0), elem);
					Point posRelativeToScreen = elem.PointToScreen(posRelativeToMinAvailableOffset);
					showPopupHtmlHelp(objName, (int)posRelativeToScreen.X, (int)posRelativeToScreen.Y);
				}
			}
		}

		int HtmlHelpID;

		/// <summary>
		/// Maps each combo and its label to a help topic; other names leave the ID at 0, and no
		/// popup appears when the ID is 0 or the owner has no help file name.
		/// </summary>
		private void showPopupHtmlHelp(String objectName, int x, int y)
		{
			HtmlHelpID = 0;

			switch (objectName)
			{
				case "cboInsertPrintInputBin":
				case "lblInsertPrintInputBin":
					HtmlHelpID = 14025;
					break;
				case "cboInsertPrintMediaType":
				case "lblInsertPrintMediaType":
					HtmlHelpID = 14100;
					break;
				default:
					break;
			}
			if ((!String.IsNullOrEmpty(owner.HtmlHelpFileName)) && (HtmlHelpID != 0))
				popupHelp(owner.HtmlHelpFileName, HtmlHelpID, x, y);
		}

		/// <summary>
		/// Blocks a space, a 0 at the start of the box or right after a comma or space, and a comma
		/// at the start or right after another comma. Anything else must be only digits and commas.
		/// For example, with "1," before the caret a typed "0" is rejected and a typed "2" is
		/// accepted.
		/// </summary>
		private void edInsertPrintPages_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			TextBox tb = sender as TextBox;
			bool bIsHandled = false;

			// Do not allow the space character.
			if (e.Text == " ") 
			{
				bIsHandled = true;
			}
			if (tb != null)
			{
				int iPos = tb.SelectionStart;
				String sSubstr = tb.Text.Substring(0, iPos);
				// The iPos == 0 tests come first, so Last() is never called on an empty prefix.
				if ((("0" == e.Text && (iPos == 0 || sSubstr.Last().Equals(',') || sSubstr.Last().Equals(' '))))		// not allow '0' at the first position of a page number
					|| (("," == e.Text && (iPos == 0 || sSubstr.Last().Equals(',')))))			// not allow ',' at the first position and not allow ',' input continuously.
				{
					bIsHandled = true;
				}
			}
			if (bIsHandled)
			{
				e.Handled = true;
				return;
			}

			e.Handled = !IsTextAllowed(e.Text);
		}

		private static bool IsTextAllowed(String text)
		{
			// Returns true when the text has no character outside 0-9 and comma; an empty string
			// also passes.
			Regex regex = new Regex("[^0-9,]+");
			return !regex.IsMatch(text);
		}
		private void Window_InsertPrint_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// The cast throws if Owner is some other window type; with no Owner, only the title
			// and button handlers are set.
			owner = (DesktopPrintPreference)this.Owner;
			this.Title = GPDStrings.LoadString(false, "IDS_PRINT_PAGES_ON_DIFFERENT_PAPER");
			btnInsertPrintCancel.Click += new System.Windows.RoutedEventHandler(btnInsertPrintCancel_Click);
			btnInsertPrintOK.Click += new System.Windows.RoutedEventHandler(btnInsertPrintOK_Click);

			if (owner != null)
			{
				btnInsertPrintOK.Content = GPDStrings.LoadString(true, "IDS_OK");
				btnInsertPrintCancel.Content = GPDStrings.LoadString(true, "IDS_CANCEL");

				PrintSchemaFeatureHelper exceptionFeature = owner.PrintSchemaHelperSource.Features.Find(new Predicate<PrintSchemaFeatureHelper>((node) =>
					(node.FeatureName == "DocumentMediaException1")));
				if (exceptionFeature == null)
				{
					// Without the exception feature the dialog opens with OK disabled, and only
					// Cancel can close it.
					btnInsertPrintOK.IsEnabled = false;
				}
				else
					InitInsertPrint(); 
			}
		}

		/// <summary>
		/// Cancels copy, cut and paste, so text cannot reach the box without passing the
		/// per-character filter.
		/// </summary>
		private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
		{

			if (e.Command == ApplicationCommands.Copy ||
			   e.Command == ApplicationCommands.Cut ||
			   e.Command == ApplicationCommands.Paste)
			{
				e.Handled = true;
			}
			return;
		}
	}
}
