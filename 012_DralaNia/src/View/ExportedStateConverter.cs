/*
 * Turns a receipt's exported-state bit flags into a label naming every export target it has been
 * sent to, joined with "/", or into a not-exported label when none of the five known bits is set.
 * Bits are tested from lowest to highest, each mapped to one resource string.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using ReceiptDB.Model;
using DralaNia.Properties;

namespace DralaNia.View
{
    class ExportedStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                if (value is ReceiptInfo info) {
                    const string DELIMITER = "/";
                    var sb = new StringBuilder();
                    var state = info.ExportedState;
                    // Each later label is preceded by the delimiter only when something is already
                    // in the builder, so the result never starts with "/".
                    if ((state & 0b00001) == 0b00001) {
                        sb.Append(Resources.ItemLabel_Exported_QuickbooksOnline);
                    }
                    if ((state & 0b00010) == 0b00010) {
                        if (sb.Length != 0)
                            sb.Append(DELIMITER);
                        sb.Append(Resources.ItemLabel_Exported_QuickbooksDesktop);
                    }
                    if ((state & 0b00100) == 0b00100) {
                        if (sb.Length != 0)
                            sb.Append(DELIMITER);
                        sb.Append(Resources.ItemLabel_Exported_Quicken);
                    }
                    if ((state & 0b01000) == 0b01000) {
                        if (sb.Length != 0)
                            sb.Append(DELIMITER);
                        sb.Append(Resources.ItemLabel_Exported_TurboTax);
                    }
                    if ((state & 0b10000) == 0b10000) {
                        if (sb.Length != 0)
                            sb.Append(DELIMITER);
                        sb.Append(Resources.ItemLabel_Exported_Xero);
                    }
                    // With state 5 (0b00101) the result is the first label, "/", then the third
                    // label; state 0, or only bits above 0b10000, gives the not-exported label.
                    if (sb.Length != 0) {
                        return sb.ToString();
                    }
                    return Resources.ItemLabel_Exported_Not;
                }
            } catch {
            }
            // Values that are not a ReceiptInfo, including null, and any exception give an empty
            // string.
            return String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
