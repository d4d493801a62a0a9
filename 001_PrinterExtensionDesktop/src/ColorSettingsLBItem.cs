using System.Windows;
using System.Windows.Controls;

namespace PrinterExtensionDesktop
{
    /// <summary>
    /// A row of the colour settings summary lists: the caption and the chosen value side by side.
    /// </summary>
    public class ColorSettingsLBItem
    {
        public ListBoxItem lbi;

        public ColorSettingsLBItem(string caption, string value)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock { Text = caption, Margin = new Thickness(0, 0, 6, 0) });
            panel.Children.Add(new TextBlock { Text = value });
            lbi = new ListBoxItem { Content = panel };
        }
    }
}
