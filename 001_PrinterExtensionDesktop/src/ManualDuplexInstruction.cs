/*
 * Shows manual duplex instructions taken from the owning DesktopPrintPreference window's driver
 * property bag. On Loaded it fills one instruction text block and three step text blocks with
 * images by calling fillInfo with key names. fillInfo reads the text and icon values, resolves
 * resource keys through GPDStrings, joins the two text parts and loads the step bitmap. OK closes
 * the dialog with DialogResult true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Windows.Markup;

namespace PrinterExtensionDesktop
{
	/// <summary>
	/// Interaction logic for ManualDuplexInstruction.xaml
	/// </summary>
	public partial class ManualDuplexInstruction : System.Windows.Window
	{
		private void btnManualDuplexOK_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		DesktopPrintPreference owner;
		public ManualDuplexInstruction()
		{
			InitializeComponent();
			var culture = System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag;
			this.Language = XmlLanguage.GetLanguage(culture);
			if (culture.ToLower().StartsWith("ar") || culture.ToLower().StartsWith("he"))
			{
				this.FlowDirection = FlowDirection.RightToLeft;
			}
			else
			{
				this.FlowDirection = FlowDirection.LeftToRight;
			}


		}

		/// <summary>
		/// An empty iconFeatureName means text only. Any exception from the property bag leaves the
		/// remaining strings empty, so the label may get partial or empty text.
		/// </summary>
		private void fillInfo(string textKey, string textPart2Key, string iconKey, string labelFeatureName, string iconFeatureName)
		{
			string strText = "";
			string strTextPart2 = "";
			// The icon value starts empty, so no image is loaded unless the icon key is read.
			string strIconSource = strText;

			if (iconFeatureName == "")
			{
				try
				{
					strText = owner.DriverPropertyBag.GetString(textKey);
					strTextPart2 = owner.DriverPropertyBag.GetString(textPart2Key);
				}
				catch
				{
				}
			}
			else
			{
				// The icon is read first, so a missing text key does not lose the picture.
				try
				{
					strIconSource = owner.DriverPropertyBag.GetString(iconKey);
					strText = owner.DriverPropertyBag.GetString(textKey);
					strTextPart2 = owner.DriverPropertyBag.GetString(textPart2Key);
				}
				catch
				{
				}
			}

			string strLabelText;
			string strLabelTextPart2;
			strLabelText = strLabelTextPart2 = "";
			// A value containing IDS_ or STR_ anywhere is treated as a resource key and looked up;
			// any other value is shown as it stands.
			if (strText != "" &&
						(strText.Contains("IDS_") || strText.Contains("STR_")))
				strLabelText = GPDStrings.LoadString(false, strText);
			else
				strLabelText = strText;

			if (strTextPart2 != "" &&
						(strTextPart2.Contains("IDS_") || strTextPart2.Contains("STR_")))
				strLabelTextPart2 = GPDStrings.LoadString(false, strTextPart2);
			else
				strLabelTextPart2 = strTextPart2;

			// Names not found or not naming a TextBlock leave the label untouched.
			object lb = this.FindName(labelFeatureName);
			TextBlock labelControl = lb as TextBlock;
			if (labelControl != null)
				labelControl.Text = strLabelText + strLabelTextPart2;

			if (iconFeatureName != "" && strIconSource != "")
			{
				BitmapImage bitmap = new BitmapImage();

				object img_ctl = this.FindName(iconFeatureName);

				// An icon value "Step1" becomes the relative path "Images/Step1.bmp", shown at 160
				// by 70 with uniform stretch.
				strIconSource = "Images/" + strIconSource + ".bmp";
				bitmap.BeginInit();
				bitmap.UriSource = new Uri(strIconSource, System.UriKind.RelativeOrAbsolute);
				bitmap.EndInit();
				Image imageControl = img_ctl as Image;
				if (imageControl != null)
				{
					imageControl.Source = bitmap;
					imageControl.Width = 160;
					imageControl.Height = 70;
					imageControl.Stretch = System.Windows.Media.Stretch.Uniform;
					imageControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
				}

			}
		}

		private void WindowManualDuplexInst_Loaded(object sender, RoutedEventArgs e)
		{
			owner = (DesktopPrintPreference)this.Owner;
			btnManualDuplexOK.Content = GPDStrings.LoadString(true, "IDS_OK");
			btnManualDuplexOK.Click += new System.Windows.RoutedEventHandler(btnManualDuplexOK_Click);
			this.Title = GPDStrings.LoadString(false, "IDS_MANUAL_DUPLEX_INSTRUCTIONS_LINK");
			// With no owner, only the title and the OK button are set.
			if (owner != null)
			{
				fillInfo("ManualDuplexInfo.UserInfo.1.StringID", "ManualDuplexInfo.UserInfo.1.StringPart2ID", "", "lblManualDuplexInstruction", "");
				fillInfo("ManualDuplexInfo.UserInfoIcon.1.StringID", "ManualDuplexInfo.UserInfoIcon.1.StringPart2ID", "ManualDuplexInfo.UserInfoIcon.1.IconID", "lblManualDuplexStep1", "imgManualDuplexStep1");
				fillInfo("ManualDuplexInfo.UserInfoIcon.2.StringID", "ManualDuplexInfo.UserInfoIcon.2.StringPart2ID", "ManualDuplexInfo.UserInfoIcon.2.IconID", "lblManualDuplexStep2", "imgManualDuplexStep2");
				fillInfo("ManualDuplexInfo.UserInfoIcon.3.StringID", "ManualDuplexInfo.UserInfoIcon.3.StringPart2ID", "ManualDuplexInfo.UserInfoIcon.3.IconID", "lblManualDuplexStep3", "imgManualDuplexStep3");
			}


		}
	}
}
