/*
 * Converts DateTime values to display text for bindings, with the converter parameter choosing a
 * compact file-name form ("Save"), date plus time ("DateTime") or, when absent, the short date
 * alone; the reverse direction parses text back into a DateTime.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace DralaNia.View
{
    class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime) {
                DateTime? dt = value as DateTime?;
                if (dt.HasValue) {
                    var p = parameter as string;
                    if (p != null) {
                        // Matching ignores case. Japanese, Korean and any Chinese culture give
                        // year-month-day, LCID 1033 gives month-day-year, and all others give
                        // day-month-year, always as eight digits with no separators.
                        if (String.Compare(p, "Save", true) == 0) {
                            // ファイル保存用の日付
                            if (culture.ThreeLetterISOLanguageName == "jpn" || culture.ThreeLetterISOLanguageName == "kor" || culture.TwoLetterISOLanguageName == "zh") {
                                return dt.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture); // 年、月、日
                            } else if (culture.LCID == 1033) {
                                return dt.Value.ToString("MMddyyyy", CultureInfo.InvariantCulture); // 月、日、年
                            } else {
                                return dt.Value.ToString("ddMMyyyy", CultureInfo.InvariantCulture); // 日、月、年
                            }
                        } else if (String.Compare(p, "DateTime", true) == 0) {
                            // Uses the current thread culture, not the culture argument.
                            return $"{dt.Value.ToShortDateString()} {dt.Value.ToShortTimeString()}";
                        }
                        // Any other parameter string yields null.
                        return null;
                    }
                    return dt.Value.ToShortDateString();
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            if (s != null) {
                DateTime dt;
                // TryParse uses the current culture; text it cannot parse, or a value that is not
                // a string, returns null.
                if (DateTime.TryParse(s, out dt)) {
                    return dt;
                }
            }
            return null;
        }
    }
}
