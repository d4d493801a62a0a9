using System.Collections.Generic;

namespace PrinterExtensionDesktop
{
    /// <summary>
    /// Which combo of the window holds each feature's choice; OK writes each mapped combo's selected
    /// option into its feature.
    /// </summary>
    public static class ComboBoxConversion
    {
        public static readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public static void SetValue(string featureName, string comboName)
        {
            Values[featureName] = comboName;
        }
    }
}
