/*
 * Adds or edits one custom paper size as a CustomSize element with name, width and height
 * attributes, where width and height are in microns. When the window loads it reads the size
 * limits and the edit mode from its owner, which must be a CustomSizes window, and picks
 * millimetres or inches. OK converts the typed values to microns, checks them against those limits
 * and writes them onto currentRecord. xlCustomSizes and iIndex must be set before the window is
 * shown. A new element stays in currentRecord and is not added to xlCustomSizes here.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace PrinterExtensionDesktop
{
    /// <summary>
    /// Adds a custom paper size (iIndex -1) or edits the record at iIndex of xlCustomSizes in place.
    /// Width and height are kept in microns, and shown in millimetres or inches by the locale.
    /// </summary>
    public partial class CustomSizesEdit : Window
    {
        /// <summary>
        /// Its child elements are indexed in document order, whatever their names, so iIndex counts
        /// every child.
        /// </summary>
        public XElement xlCustomSizes;
        public int iIndex = -1;
        public XElement currentRecord;

        private CustomSizes owner;
        /// <summary>
        /// Either 1000 (millimetres) or 25400 (inches); ToUnits also reads it to pick the number
        /// format.
        /// </summary>
        private double micronsPerUnit;

        public CustomSizesEdit()
        {
            InitializeComponent();
            string locale = CultureInfo.CurrentCulture.IetfLanguageTag;
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(locale);
            // The tag is lower-cased first, so "AR-SA" matches as "ar-sa" does.
            if ((locale.ToLower().StartsWith("ar")) || (locale.ToLower().StartsWith("he")))
                this.FlowDirection = FlowDirection.RightToLeft;
            else
                this.FlowDirection = FlowDirection.LeftToRight;
        }

        private void Window_Loaded_CustomSizesEdit(object sender, RoutedEventArgs e)
        {
            owner = (CustomSizes)this.Owner;
            this.Title = owner.customSizesEditTitle;
            lblCustomSizeName.Content = GPDStrings.LoadString(true, "IDS_NAME");
            lblCustomSizeWidth.Content = GPDStrings.LoadString(true, "IDS_WIDTH");
            lblCustomSizeHeight.Content = GPDStrings.LoadString(true, "IDS_HEIGHT");
            btnCustomSizesEditOK.Content = GPDStrings.LoadString(true, "IDS_OK");
            btnCustomSizesEditCancel.Content = GPDStrings.LoadString(true, "IDS_CANCEL");

            string unit;
            if (CustomSizes.MetricLocale())
            {
                micronsPerUnit = 1000.0;
                unit = GPDStrings.LoadString(false, "IDS_MM");
            }
            else
            {
                micronsPerUnit = 25400.0;
                unit = GPDStrings.LoadString(false, "IDS_INCHES");
            }
            txtCustomSizeRange.Text = GPDStrings.LoadString(false, "IDS_RANGE") + " " +
                ToUnits(owner.CustMinW) + " - " + ToUnits(owner.CustMaxW) + " x " +
                ToUnits(owner.CustMinH) + " - " + ToUnits(owner.CustMaxH) + " " + unit;

            // If the mode is not "Edit" or no index is set, the fields stay empty and OK creates a
            // new element.
            if (owner.newOREdit == "Edit" && iIndex != -1)
            {
                currentRecord = xlCustomSizes.Elements().ToArray()[iIndex];
                edCustomSizeName.Text = currentRecord.Attribute("name").Value;
                edCustomSizeWidth.Text = ToUnits(int.Parse(currentRecord.Attribute("width").Value));
                edCustomSizeHeight.Text = ToUnits(int.Parse(currentRecord.Attribute("height").Value));
            }
        }

        private string ToUnits(int microns)
        {
            // For example, 215900 microns shows as "215.9" in millimetres and as "8.50" in inches.
            return (microns / micronsPerUnit).ToString(micronsPerUnit == 1000.0 ? "0.0" : "0.00");
        }

        /// <summary>
        /// A size in the window's units as microns, or -1 when it is no number.
        /// </summary>
        private int ToMicrons(string text)
        {
            double value;
            // Parsing uses the current culture, so "215,9" is read as 215.9 under a comma-decimal
            // locale.
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                return -1;
            // For example, "8.5" inches gives 8.5 × 25400 = 215900 microns.
            return (int)Math.Round(value * micronsPerUnit);
        }

        private void btnCustomSizesEditOK_Click(object sender, RoutedEventArgs e)
        {
            string name = edCustomSizeName.Text.Trim();
            int width = ToMicrons(edCustomSizeWidth.Text);
            int height = ToMicrons(edCustomSizeHeight.Text);
            // An empty or all-blank name puts the focus back on the name box and keeps the window
            // open.
            if (name == "")
            {
                edCustomSizeName.Focus();
                return;
            }
            // Text that is not a number comes back as -1, which is below any limit of zero or
            // more, so it fails here too; the width is checked first, so focus goes to the width
            // box whenever the width is out of range.
            if (width < owner.CustMinW || width > owner.CustMaxW || height < owner.CustMinH || height > owner.CustMaxH)
            {
                MessageBox.Show(this, txtCustomSizeRange.Text, this.Title);
                (width < owner.CustMinW || width > owner.CustMaxW ? edCustomSizeWidth : edCustomSizeHeight).Focus();
                return;
            }

            // In edit mode the existing element is changed in place, so the change is already
            // inside xlCustomSizes.
            if (currentRecord == null)
                currentRecord = new XElement("CustomSize");
            currentRecord.SetAttributeValue("name", name);
            currentRecord.SetAttributeValue("width", width);
            currentRecord.SetAttributeValue("height", height);
            this.DialogResult = true;
            this.Close();
        }
    }
}
