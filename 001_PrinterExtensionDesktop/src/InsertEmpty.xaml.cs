/*
 * A WPF dialog that edits the blank-sheet insertion settings held by its owning
 * DesktopPrintPreference window. When the window loads, it takes the owner and checks for the
 * DocumentBlankSheetException1 feature. It then calls InitInsertEmpty, which copies the owner's
 * saved values into the Inserts* fields and fills the media type and input bin combos from the
 * owner's capability XML. Selection handlers keep those fields current while the user works. OK
 * writes the fields and the page list back to the owner, and Cancel writes nothing. The page box
 * accepts only digits and commas and is normalised when it loses focus.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Automation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.Text.RegularExpressions;

using Monotype.PrinterExtension;
using Monotype.PrinterExtension.Helpers;
using Monotype.PrinterExtension.Types;

namespace PrinterExtensionDesktop
{
  public partial class InsertEmpty : Window
  {

    /// <summary>
    /// Native popup help call, used by showPopupHtmlHelp with the owner's help file, a topic ID and
    /// a screen position.
    /// </summary>
    [DllImport("userfors.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void popupHelp([MarshalAs(UnmanagedType.LPTStr)]string HelpFile, int helpID, int posx, int posy);

    /// <summary>
    /// Assigned from Owner in Window_InsertEmpty_Loaded, so it stays null until the window has
    /// loaded.
    /// </summary>
    private DesktopPrintPreference owner;

    /// <summary>
    /// Working copies of the owner's settings, loaded in InitInsertEmpty and kept current by the
    /// combo handlers. OK writes fixed strings for media size and exception usage instead of these
    /// two fields.
    /// </summary>
    public string InsertsMediaSize;
    public string InsertsMediaType;
    public string InsertsInputBin;
    public string InsertsExceptionUsage;
    public string InsertsPagesText;
    private int HtmlHelpID;

    public InsertEmpty()
    {
      InitializeComponent();
      String ietfTag = CultureInfo.CurrentCulture.IetfLanguageTag;
      this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(ietfTag);
      // Arabic and Hebrew cultures get right-to-left layout, and every other culture gets
      // left-to-right.
      if (ietfTag.ToLower().StartsWith("ar") || ietfTag.ToLower().StartsWith("he")) {
        this.FlowDirection = FlowDirection.RightToLeft;
      }
      else {
        this.FlowDirection = FlowDirection.LeftToRight;
      }

      // With the input method editor off, text typed into the page box reaches PreviewTextInput as
      // plain characters.
      InputMethod.SetIsInputMethodEnabled(this.edInsertEmptyPages, false);
    }

    private void btnInsertEmptyOK_Click(object sender, RoutedEventArgs e)
    {
      string ns = "ns0000";

      // A non-empty page list makes the fields kept by the selection handlers the source of the
      // settings. Both branches write the same fixed media size and exception usage.
      if (edInsertEmptyPages.Text.Trim() != "")
      {
        owner.InsertsEmptyInputBin = InsertsInputBin;
        owner.InsertsEmptyMediaType = InsertsMediaType;
        owner.InsertsEmptyMediaSize = ns + ":UsePageMediaSize";
        owner.InsertsEmptyExceptionUsage = ns + ":SpecifiedPages";
        owner.InsertEmptyPagesList = edInsertEmptyPages.Text.Trim();
      }
      else
      {
        // This reads the combo selection directly; without a selected ComboBoxItem it keeps
        // InsertsInputBin.
        owner.InsertsEmptyInputBin = (cboInsertEmptyInputBin.SelectedItem as ComboBoxItem)?.Tag as string ?? InsertsInputBin;
        // This takes the first media type item, or keeps InsertsMediaType when there is none. The
        // cast assumes the items were built as customComboItem in InitInsertEmpty.
        owner.InsertsEmptyMediaType = cboInsertEmptyMediaType.Items.Count > 0
            ? ((DesktopPrintPreference.customComboItem)cboInsertEmptyMediaType.Items[0]).name : InsertsMediaType;
        owner.InsertsEmptyMediaSize = ns + ":UsePageMediaSize";
        owner.InsertsEmptyExceptionUsage = ns + ":SpecifiedPages";
        owner.InsertEmptyPagesList = "";
      }

      // DialogResult true tells the caller of ShowDialog that the owner's values were updated.
      this.DialogResult = true;
      this.Close();
    }

    private void btnInsertEmptyCancel_Click(object sender, RoutedEventArgs e)
    {
      // Cancel leaves the owner untouched, so edits made in this dialog are discarded.
      this.DialogResult = false;
      this.Close();
    }

    private void cboInsertEmptyInputBin_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Takes the qualified bin name stored in the selected item's Tag when InitInsertEmpty built
      // the item.
      InsertsInputBin = (((ComboBoxItem)cboInsertEmptyInputBin.SelectedItem).Tag) as string;
    }

    private void cboInsertEmptyMediaType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ComboBox cb = sender as ComboBox;
      if (cb != null)
        InsertsMediaType = ((DesktopPrintPreference.customComboItem)cb.SelectedItem).name;
    }

    /// <summary>
    /// bFillCombos false skips adding items, but the loops still walk the options to compute
    /// selection indexes. The input bin combo is cleared either way.
    /// </summary>
    private void InitInsertEmpty(bool bFillCombos = true)
    {
      lblInsertEmptyMediaType.Content = GPDStrings.LoadString(true, "IDS_PAPER_TYPE_COL_HK");
      lblInsertEmptyInputBin.Content = GPDStrings.LoadString(true, "IDS_PAPER_SOURCE_COL_HK");
      lblInsertEmptyPages.Content = GPDStrings.LoadString(false, "IDS_EG_1_3_5");

      // Start from the owner's saved values so that reopening the dialog shows the previous
      // choices.
      InsertsMediaSize = owner.InsertsEmptyMediaSize;

      InsertsMediaType = owner.InsertsEmptyMediaType;
      InsertsInputBin = owner.InsertsEmptyInputBin;
      InsertsExceptionUsage = owner.InsertsEmptyExceptionUsage;

      List<XElement> xlJob = owner.xlTicket.Elements(owner.psf + "Feature").ToList();

      // Without the blank-sheet feature in the capabilities, the method returns here. The combos
      // then stay empty and no selection or page-box handlers are attached.
      XElement xIEJob = owner.xlCaps.Elements(owner.psf + "Feature").FirstOrDefault(node => node.Attribute("name").Value
             == owner.getQName("DocumentBlankSheetException1", owner.mti));
      if (xIEJob == null)
        return;

      // The blank-sheet feature nests its own sub-features, such as MediaType and InputBin, and
      // these are searched below.
      List<XElement> xlOptions = xIEJob.Elements(owner.psf + "Feature").ToList();

      XElement xJob = xlJob.Find(node => node.Attribute("name").Value == owner.getQName("DocumentBlankSheetException1", owner.mti));


      // The handlers are attached before the SelectedIndex assignments below, so those
      // programmatic selections also update InsertsMediaType and InsertsInputBin.
      cboInsertEmptyInputBin.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cboInsertEmptyInputBin_SelectionChanged);
      cboInsertEmptyMediaType.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cboInsertEmptyMediaType_SelectionChanged);


      int j = 0;

      try
      {
        // If there is no MediaType sub-feature, Find returns null and the Elements call throws,
        // which lands in the catch block that hides the media type controls.
        List<XElement> xlMediaTypes = xlOptions.Find(node => node.Attribute("name").Value
            == owner.getQName("MediaType", owner.mti)).Elements(owner.psf + "Option").ToList();
        foreach (XElement xOption in xlMediaTypes)
        {
          // j counts only the options added to the combo, so it lines up with the combo's items.
          XElement Display = xOption.Element(owner.psf + "Property");
          if (Display == null) continue;
          if (bFillCombos)
            cboInsertEmptyMediaType.Items.Add(new DesktopPrintPreference.customComboItem(xOption.Attribute("name").Value, Display.Value));

          if (InsertsMediaType == xOption.Attribute("name").Value)
            cboInsertEmptyMediaType.SelectedIndex = j;
          j++;
        }// foreach
        // An empty saved media type falls back to the first entry in the list.
        if (InsertsMediaType == "")
          cboInsertEmptyMediaType.SelectedIndex = 0;
      }
      catch
      {
        // Any failure while building the media type list hides both its label and its combo
        // instead of showing a partial list.
        lblInsertEmptyMediaType.Visibility = System.Windows.Visibility.Collapsed;
        cboInsertEmptyMediaType.Visibility = System.Windows.Visibility.Collapsed;
      }

      // A missing InputBin sub-feature gives an empty list, so the combo is simply left empty.
      List<XElement> xlInputBins = xlOptions.Find(node => node.Attribute("name").Value
              == owner.getQName("InputBin", owner.mti))?.Elements(owner.psf + "Option").ToList() ?? new List<XElement>();
      // Index 1 is the default when no saved bin matches and no AutoSelect entry resets it.
      int idxAutoSelect = 1;

      PrintSchemaFeatureHelper inputBinFeature = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "JobInputBin");
      String selName = owner.getQName(inputBinFeature.SelectedOption.Name, inputBinFeature.SelectedOption.XmlNamespace);
      int i = 0;

      cboInsertEmptyInputBin.Items.Clear();
      foreach (XElement xOption in xlInputBins)
      {
        if (bFillCombos)
        {
          ComboBoxItem cbItem = new ComboBoxItem();
          // Options[i] pairs the helper's constraint data with the i-th capability option by
          // position, so both lists must be in the same order.
          PrintSchemaConstrainedSetting eConstrained = inputBinFeature.Options[i].Constrained;
          cbItem.Tag = xOption.Attribute("name").Value; //psk:AutoSelect
          XElement Display = xOption.Element(owner.psf + "Property");
          if (Display != null)
            cbItem.Content = Display.Value;
          // Only options that are not device-constrained, other than AutoSelect, stay enabled and
          // visible.
          if (eConstrained != PrintSchemaConstrainedSetting.Device && cbItem.Tag.ToString() != "psk:AutoSelect")
          {
            cbItem.Foreground = Brushes.Black;
            cbItem.IsEnabled = true;
          }
          else if (cbItem.Tag.ToString() == "psk:AutoSelect")
          {
            cbItem.Foreground = Brushes.Gray;
            cbItem.IsEnabled = false;
            cbItem.Visibility = Visibility.Collapsed;
            cboInsertEmptyInputBin.Items.Add(cbItem);
            // Because Count is read after the add, the default points at the next bin added after
            // AutoSelect, so the first real bin is preselected. A saved bin, matched before or
            // after AutoSelect, overrides it.
            if (!xlInputBins.Take(i).Any(option => option.Attribute("name").Value == InsertsInputBin))
              idxAutoSelect = cboInsertEmptyInputBin.Items.Count;
            i++;
            continue;
          }
          else
          {
            // Device-constrained bins are still added hidden and disabled so that item positions
            // keep matching i.
            cbItem.Foreground = Brushes.Gray;
            cbItem.IsEnabled = false;
            cbItem.Visibility = Visibility.Collapsed;
          }
          cboInsertEmptyInputBin.Items.Add(cbItem);
        }


        // Every option is added when filling, so i is also the item's index in the combo. For
        // example, with AutoSelect, Tray1 and Tray2 and Tray2 saved, the index becomes 1 at
        // AutoSelect and then 2 here.
        if (xOption.Attribute("name").Value == InsertsInputBin)
          idxAutoSelect = i;

        i++;
      }// foreach
      // This assignment fires the selection handler, which sets InsertsInputBin from the chosen
      // item's Tag.
      cboInsertEmptyInputBin.SelectedIndex = idxAutoSelect;

      // Previously saved page numbers come from the ticket's DocumentExceptionPages1 parameter.
      XElement xData = owner.xlTicket.Elements(owner.psf + "ParameterInit").FirstOrDefault(node => node.Attribute("name").Value
              == owner.getQName("DocumentExceptionPages1", owner.mti));
      if (xData != null)
        edInsertEmptyPages.Text = xData.Value.Trim();
      else
        edInsertEmptyPages.Text = "";

      edInsertEmptyPages.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(edInsertEmptyPages_PreviewTextInput);
      edInsertEmptyPages.LostFocus += new System.Windows.RoutedEventHandler(edInsertEmptyPages_LostFocus);

    }

    /// <summary>
    /// Tidies the page list after editing, for example turning " 1  3,,5, " into "1,3,5".
    /// </summary>
    void edInsertEmptyPages_LostFocus(object sender, RoutedEventArgs e)
    {
      TextBox tb = sender as TextBox;

      string processedText = String.Empty;

      if (tb != null)
      {
        processedText = tb.Text.Trim();

        // replace all unwanted symbols
        processedText = Regex.Replace(processedText, @"\s+", ",");

        // remove multiple commas if any
        processedText = Regex.Replace(processedText, @",+", ",");

        // remove starting commas
        processedText = processedText.TrimStart(new Char[] { ',' });

        // remove ending commas
        processedText = processedText.TrimEnd(new Char[] { ',' });

        // save results
        tb.Text = processedText.Trim();
      }
    }

    /// <summary>
    /// The handler has an empty body and does nothing on a text change.
    /// </summary>
    private void edInsertEmptyPages_TextChanged(object sender, TextChangedEventArgs e)
    {
    }

    private void HtmlHelp_F1KeyDown(object sender, KeyEventArgs e)
    {
      DependencyObject d = sender as DependencyObject;
      if (d != null)
      {
        string item = d.GetValue(FrameworkElement.NameProperty) as string;

        FrameworkElement el = sender as FrameworkElement;
        if (el != null)
        {
          // Translating the origin to the element itself gives (0,0), so the popup is placed at
          // the element's top-left corner on screen.
          Point elLocation = el.TranslatePoint(new Point(0, 0), el);
          Point absoluteElLocation = el.PointToScreen(elLocation);
          if (e.Key == System.Windows.Input.Key.F1)
          {
            showPopupHtmlHelp(item, (int)absoluteElLocation.X, (int)absoluteElLocation.Y);
            e.Handled = true;
          }
        }
      }
    }

    private void HtmlHelp_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      DependencyObject d = sender as DependencyObject;
      if (d != null)
      {
        string item = d.GetValue(FrameworkElement.NameProperty) as string;

        FrameworkElement el = sender as FrameworkElement;
        if (el != null)
        {
          Point elLocation = el.TranslatePoint(new Point(0, 0), el);
          Point absoluteElLocation = el.PointToScreen(elLocation);
          showPopupHtmlHelp(item, (int)absoluteElLocation.X, (int)absoluteElLocation.Y);
        }
      }
    }

    private void showPopupHtmlHelp(string objectName, int x, int y)
    {
      // Only the input bin and media type controls and their labels have topic IDs. Any other name
      // keeps 0, and no popup is shown.
      HtmlHelpID = 0;

      switch (objectName)
      {
        case "cboInsertEmptyInputBin":
        case "lblInsertEmptyInputBin":
          HtmlHelpID = 14025;
          break;
        case "cboInsertEmptyMediaType":
        case "lblInsertEmptyMediaType":
          HtmlHelpID = 14100;
          break;
      }

      // A popup needs both a help file name from the owner and a known topic ID.
      if (!string.IsNullOrEmpty(owner.HtmlHelpFileName) && HtmlHelpID != 0)
        popupHelp(owner.HtmlHelpFileName, HtmlHelpID, x, y);
    }

    void edInsertEmptyPages_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      TextBox tb = sender as TextBox;
      bool bCheck = false;
      // A typed space is always rejected.
      if (e.Text == " ")
      {
        bCheck = true;
      }

      if (tb != null)
      {
        int selectionStart = tb.SelectionStart;
        string subString = tb.Text.Substring(0, selectionStart);


        // A zero is rejected at the start or after a separator, and a comma is rejected at the
        // start or after another comma. When selectionStart is 0 the Last() calls never run. For
        // example, with "1," and the caret at 2, both "0" and "," are refused, but a "0" after "1"
        // is accepted, giving "10".
        if ((("0" == e.Text) && (selectionStart == 0 || subString.Last().Equals(',') || subString.Last().Equals(' '))) ||
            (("," == e.Text) && (selectionStart == 0 || subString.Last().Equals(','))))
        {
          bCheck = true;
        }
      }

      if (bCheck)
      {
        e.Handled = true;
        return;
      }

      // Any other input is accepted only if it consists entirely of digits and commas.
      e.Handled = !IsCharacterAllowed(e.Text);
    }

    static bool IsCharacterAllowed(string text)
    {
      Regex regex = new Regex("[^0-9,]+"); //regex that matches disallowed text
      return !regex.IsMatch(text);
    }

    static bool IsTextAllowed(string text)
    {
      // Accepts comma-separated numbers with no empty items, so "1,3,5" matches, while "1,,3" and
      // "1," do not.
      Regex regex = new Regex("^([0-9]+,)*[0-9]+$"); //regex that matches allowed numbers and comas only
      return regex.IsMatch(text);
    }

    private void Window_InsertEmpty_Loaded(object sender, RoutedEventArgs e)
    {
      // The dialog depends on being shown with a DesktopPrintPreference as its Owner, and the cast
      // fails for any other owner type.
      owner = (DesktopPrintPreference)this.Owner;
      this.Title = GPDStrings.LoadString(false, "IDS_INSERT_BLANK_OR_PRINTED_SHEETS");

      btnInsertEmptyCancel.Click += new RoutedEventHandler(btnInsertEmptyCancel_Click);
      btnInsertEmptyOK.Click += new RoutedEventHandler(btnInsertEmptyOK_Click);

      if (owner != null)
      {
        btnInsertEmptyOK.Content = GPDStrings.LoadString(true, "IDS_OK");
        btnInsertEmptyCancel.Content = GPDStrings.LoadString(true, "IDS_CANCEL");

        // If the printer has no blank-sheet feature, OK is disabled and the dialog is not
        // initialised, so only Cancel is usable.
        PrintSchemaFeatureHelper exceptionFeature = owner.PrintSchemaHelperSource.Features.Find(node => node.FeatureName == "DocumentBlankSheetException1");
        if (exceptionFeature == null)
        {
          btnInsertEmptyOK.IsEnabled = false;
          return;
        }

        InitInsertEmpty();

      }
    }

    /// <summary>
    /// Marks copy, cut and paste as handled, so they do not run on an element this handler is
    /// attached to.
    /// </summary>
    void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut ||
          e.Command == ApplicationCommands.Paste)
      {
        e.Handled = true;
      }
    }
  }
}
