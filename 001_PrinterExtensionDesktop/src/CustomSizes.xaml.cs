/*
 * Lets the user view, add, edit and delete custom paper sizes that are stored as XML elements in
 * the owning DesktopPrintPreference window's xlCustomSizes. On load it takes that owner, localizes
 * the buttons, wires the handlers and fills the list box with one "name (width x height unit)"
 * line per element, in element order. New and Edit open a CustomSizesEdit dialog with the shared
 * element collection and an index, then format the returned currentRecord into a list line. Delete
 * calls the native DeleteUserForm, then removes both the element and its list line. List position
 * i is expected to match element i, because each handler indexes both with the same number.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Globalization;

namespace PrinterExtensionDesktop
{
    public partial class CustomSizes : Window
    {
        /// <summary>
        /// Set from Owner in the Loaded handler. The New, Edit and Delete handlers use it, and they
        /// are wired only when it is non-null.
        /// </summary>
        DesktopPrintPreference owner;
        public string customSizesEditTitle;
        /// <summary>
        /// Size limits copied from the owner at load time, after the list is filled. They stay zero
        /// until then.
        /// </summary>
        public int CustMinW;
        public int CustMaxW;
        public int CustMinH;
        public int CustMaxH;
        /// <summary>
        /// Native entry point that receives the name attribute of the element being deleted. It is
        /// called before that element is removed from the XML.
        /// </summary>
        [DllImport(@"userfors.dll", CharSet = CharSet.Unicode)]
        public static extern void DeleteUserForm
          ([MarshalAs(UnmanagedType.LPTStr)] string FormName);

        
        /// <summary>
        /// Picks the display unit for each list line: true gives the IDS_MM unit with one decimal,
        /// false gives inches with two decimals.
        /// </summary>
        [DllImport(@"userfors.dll", CharSet = CharSet.Unicode)]
        public static extern bool MetricLocale();
        private void btnCustomSizesOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult hands the choice back to the ShowDialog caller.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCustomSizesCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnCustomSizesDelete_Click(object sender, RoutedEventArgs e)
        {
            int myindex = this.listCustomSizes.SelectedIndex;

            // -1 means nothing is selected, so the click does nothing.
            if (myindex != -1)
            {
                // Indexing the element array by list position relies on the list and the elements
                // being in the same order.
                DeleteUserForm(owner.xlCustomSizes.Elements().ToArray()[myindex].Attribute("name").Value);

                owner.xlCustomSizes.Elements().ToArray()[myindex].Remove();
                this.listCustomSizes.Items.RemoveAt(myindex);
                // Keeps a selection after removal. Deleting index 2 of 3 leaves 2 items, so the
                // selection moves to 1. Deleting the only item gives -1, and nothing is selected.
                if (myindex >= this.listCustomSizes.Items.Count)
                    myindex--;
                if (myindex != -1)
		            this.listCustomSizes.SelectedIndex = myindex;
            }
        }
        /// <summary>
        /// Set to "Edit" or "New", together with customSizesEditTitle, just before a
        /// CustomSizesEdit dialog opens. Both are public state on this window, which is that
        /// dialog's Owner.
        /// </summary>
        public String newOREdit = "";
        private void btnCustomSizesEdit_Click(object sender, RoutedEventArgs e)
        {
            int myindex = this.listCustomSizes.SelectedIndex;
            this.customSizesEditTitle = GPDStrings.LoadString(false, "IDS_CUSTOM_PAPER_SIZE");
            // The mode and title are set even when no item is selected and no dialog opens.
            this.newOREdit = "Edit";
	        if(myindex != -1)
	        {
                
                CustomSizesEdit csedata = new CustomSizesEdit();
                csedata.Owner = this;
		        csedata.xlCustomSizes=owner.xlCustomSizes;
		        // A non-negative index names the element to edit. The New handler passes -1
		        // instead.
		        csedata.iIndex=this.listCustomSizes.SelectedIndex; 
                csedata.ShowDialog();
                // Only the list text is rebuilt here. This method does not change xlCustomSizes
                // itself.
                if(csedata.DialogResult == true)
                {
                    //edit the record
                    string paperName, sizeString;
                    double iwVal, iHVal;
                    paperName = csedata.currentRecord.Attribute("name").Value;

                    if (MetricLocale())
                    {
                        string sM = GPDStrings.LoadString(false, "IDS_MM");
                        // There are 1000 stored units per displayed metric unit. The format rounds
                        // to one decimal using the current culture, so 210049 shows as 210.0.
                        iwVal = double.Parse(csedata.currentRecord.Attribute("width").Value) / 1000.0;
                        iHVal = double.Parse(csedata.currentRecord.Attribute("height").Value) / 1000.0;
                        sizeString = " (" + string.Format("{0:0.0}", iwVal) + " x " + string.Format("{0:0.0}", iHVal) + " " + sM + ")";
                    }
                    else
                    {
                        string sIN = GPDStrings.LoadString(false, "IDS_INCHES");
                        // 25400 stored units make one inch. The value is truncated, not rounded,
                        // to two decimals, so 215900 shows as "8.50" and 279399 shows as "10.99".
                        // Rounding to six places first keeps 210566 at "8.29" despite float error.
                        iwVal = double.Parse(csedata.currentRecord.Attribute("width").Value) / 25400.0;
                        iHVal = double.Parse(csedata.currentRecord.Attribute("height").Value) / 25400.0;
                        sizeString = " (" + string.Format("{0:0.00}", Math.Truncate(Math.Round(iwVal * 100.0, 6)) / 100.0) + " x " + string.Format("{0:0.00}", Math.Truncate(Math.Round(iHVal * 100.0, 6)) / 100.0) + " " + sIN + ")";
                    }
                    this.listCustomSizes.Items[myindex] = paperName + sizeString;
                    this.listCustomSizes.SelectedIndex = myindex;
                }
	        }
        }

        private void btnCustomSizesNew_Click(object sender, RoutedEventArgs e)
        {
	        customSizesEditTitle = GPDStrings.LoadString(false, "IDS_ADD_CUSTOM_PAPER");
            this.newOREdit = "New";

            CustomSizesEdit csedata = new CustomSizesEdit();
            csedata.Owner = this;
	        csedata.xlCustomSizes=owner.xlCustomSizes;
        	csedata.iIndex=-1;
            csedata.ShowDialog();
            if(csedata.DialogResult == true)
            {
           //Add the item displayed    
                string paperName, sizeString;
                double iwVal, iHVal;
                // Formatting matches Edit and initCustomSizesList. A width or height that is not a
                // number makes double.Parse throw before anything is added.
                paperName = csedata.currentRecord.Attribute("name").Value;
                if (MetricLocale())
                {
                    string sM = GPDStrings.LoadString(false, "IDS_MM");
                    iwVal = double.Parse(csedata.currentRecord.Attribute("width").Value) / 1000.0;
                    iHVal = double.Parse(csedata.currentRecord.Attribute("height").Value) / 1000.0;
                    sizeString = " (" + string.Format("{0:0.0}", iwVal) + " x " + string.Format("{0:0.0}", iHVal) + " " + sM + ")";
                }
                else
                {
                    string sIN = GPDStrings.LoadString(false, "IDS_INCHES");
                    iwVal = double.Parse(csedata.currentRecord.Attribute("width").Value) / 25400.0;
                    iHVal = double.Parse(csedata.currentRecord.Attribute("height").Value) / 25400.0;
                    sizeString = " (" + string.Format("{0:0.00}", Math.Truncate(Math.Round(iwVal * 100.0, 6)) / 100.0) + " x " + string.Format("{0:0.00}", Math.Truncate(Math.Round(iHVal * 100.0, 6)) / 100.0) + " " + sIN + ")";
                }
                // Items.Add returns the new position, which is selected at once. The element is
                // then appended to xlCustomSizes, so the line and the element both end up last and
                // their positions still match.
                this.listCustomSizes.SelectedIndex = this.listCustomSizes.Items.Add(paperName + sizeString);

                //Append new row
                owner.xlCustomSizes.Add(csedata.currentRecord);
            }
        }


        public CustomSizes()
        {
            InitializeComponent();
            string locale = CultureInfo.CurrentCulture.IetfLanguageTag;

            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(locale);
            // Right-to-left layout is used when the culture tag starts with "ar" or "he", ignoring
            // case. Any other tag gets left-to-right.
            if (  (locale.ToLower().StartsWith("ar")) || (locale.ToLower().StartsWith("he")) )
                this.FlowDirection = FlowDirection.RightToLeft;
            else
                this.FlowDirection = FlowDirection.LeftToRight;
        }

        private void initCustomSizesList()
        {
            // Walks a snapshot of the elements and adds one line for each in element order. This
            // sets up the index match that Delete and Edit rely on.
            List<XElement> tempList = owner.xlCustomSizes.Elements().ToList();
            for (int i = 0; i < tempList.Count; i++)
            {
                string paperName, sizeString;
                double iwVal, iHVal;
                paperName = tempList[i].Attribute("name").Value;
                // MetricLocale is called again for every element.
                if (MetricLocale())
                {
                    string sM = GPDStrings.LoadString(false, "IDS_MM");
                    iwVal = double.Parse(tempList[i].Attribute("width").Value) / 1000.0;
                    iHVal = double.Parse(tempList[i].Attribute("height").Value) / 1000.0;
                    sizeString = " (" + string.Format("{0:0.0}", iwVal) + " x " + string.Format("{0:0.0}", iHVal) + " " + sM + ")";
                }
                else
                {
                    string sIN = GPDStrings.LoadString(false, "IDS_INCHES");
                    iwVal = double.Parse(tempList[i].Attribute("width").Value) / 25400.0;
                    iHVal = double.Parse(tempList[i].Attribute("height").Value) / 25400.0;
                    sizeString = " (" + string.Format("{0:0.00}", Math.Truncate(Math.Round(iwVal * 100.0, 6)) / 100.0) + " x " + string.Format("{0:0.00}", Math.Truncate(Math.Round(iHVal * 100.0, 6)) / 100.0) + " " + sIN + ")";
                }
        
                this.listCustomSizes.Items.Add(paperName + sizeString);
            }

            // An empty collection leaves no selection, so Edit and Delete do nothing until New
            // adds an item.
            if (this.listCustomSizes.Items.Count > 0)
            {
                this.listCustomSizes.SelectedIndex = 0;
            }

        }

        private void Window_Loaded_CustomSizes(object sender, RoutedEventArgs e)
        {
            // The cast gives null when no Owner is set, and it throws if the owner is a different
            // window type.
            owner = (DesktopPrintPreference)this.Owner;
            this.Title = GPDStrings.LoadString(false, "IDS_CUSTOM_PAPER_SIZE");
            // OK and Cancel are wired even without an owner, so the dialog can still be closed
            // with a result.
            btnCustomSizesCancel.Click += new RoutedEventHandler(btnCustomSizesCancel_Click);
            btnCustomSizesOK.Click += new RoutedEventHandler(btnCustomSizesOK_Click);
            if (null != owner)
            {
                btnCustomSizesCancel.Content = GPDStrings.LoadString(true, "IDS_CANCEL");
                btnCustomSizesOK.Content = GPDStrings.LoadString(true, "IDS_OK");
                btnCustomSizesNew.Content = GPDStrings.LoadString(true, "IDS_WM_NEW");
                btnCustomSizesEdit.Content = GPDStrings.LoadString(true, "IDS_WM_EDIT");
                btnCustomSizesDelete.Content = GPDStrings.LoadString(true, "IDS_WM_DELETE");
                btnCustomSizesNew.Click += new RoutedEventHandler(btnCustomSizesNew_Click);
                btnCustomSizesEdit.Click += new RoutedEventHandler(btnCustomSizesEdit_Click);
                btnCustomSizesDelete.Click += new RoutedEventHandler(btnCustomSizesDelete_Click);

                initCustomSizesList();
                
                // The limits are copied after the list is built, so they are unset while
                // initCustomSizesList runs.
                CustMaxH = owner.CustMaxH;
                CustMaxW = owner.CustMaxW;
                CustMinW = owner.CustMinW;
                CustMinH = owner.CustMinH;
            }
        }
    }
}
