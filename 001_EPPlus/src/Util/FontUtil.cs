/*
 * Supplies font defaults, font lists and size bounds for the UI, and rewrites text for display by
 * widening characters and turning digits into kanji numerals. Default names depend on the current
 * region and culture, and fall back to the name of the system's default font. The two cached
 * FontFamily fields are built once from that name when the class is first used. The size list is a
 * fixed ascending array whose ends give the minimum and maximum sizes, and the culture-aware
 * family list puts families that have a name in the current culture ahead of the rest.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Markup;

namespace EPPlus.Util
{
    class FontUtil
    {
        public static FontFamily DefaultFontFamily
        {
            get { return _defaultFontFamily; }
        }

        public static string DefaultFontFamilyName
        {
            get
            {
                // In the Japanese region a fixed font name is returned; every other region gets
                // the name of the system's default GUI font.
                if (RegionInfo.CurrentRegion.TwoLetterISORegionName == "JP")
                {
                    return "Meiryo UI";
                }
                return System.Drawing.SystemFonts.DefaultFont.Name;
            }
        }

        public static string DefaultFontFamilyNameForEditItem
        {
            get
            {
                // Looks up the cached edit-item family's name in the current thread culture's
                // language. When no entry matches, FirstOrDefault on the dictionary yields a pair
                // with a null Value, which sends control to the fallback below.
                XmlLanguage currentLang = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                string fontName = _defaultFontFamilyForEditItem.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value;
                if (fontName != null)
                {
                    return fontName;
                }
                return System.Drawing.SystemFonts.DefaultFont.Name;
            }
        }

        public static string DefaultFontSize
        {
            get;
        } = "20";

        /// <summary>
        /// Parsed from DefaultFontSize at type initialization; static initializers run in textual
        /// order, so DefaultFontSize is already set here and this yields 20.
        /// </summary>
        public static int DefaultFontSizeValue
        {
            get;
        } = int.Parse(DefaultFontSize, CultureInfo.InvariantCulture);

        public static ICollection<FontFamily> FontFamilies
        {
            get { return Fonts.SystemFontFamilies; }
        }

        public static List<FontFamily> FontFamilyList
        {
            get
            {
                List<FontFamily> tmp = new List<FontFamily>();
                XmlLanguage currentLang = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                // Families are sorted by Source first. Each family with a name in the current
                // culture is then inserted at the next front slot, while the others are appended,
                // so both groups keep the sorted order. Example: sorted [A, B, C] with only B
                // localized gives [B, A, C].
                List<FontFamily> list = FontFamilies.OrderBy(o => o.Source).ToList();
                int i = 0;
                foreach(FontFamily f in list)
                {
                    if (f.FamilyNames.FirstOrDefault(o => o.Key == currentLang).Value != null)
                    {
                        tmp.Insert(i, f);
                        i++;
                    }
                    else
                    {
                        tmp.Add(f);
                    }
                }
                return tmp;
            }
        }

        public static string[] AvailableFontSizes
        {
            get { return _availableFontSizes; }
        }

        /// <summary>
        /// Both bounds parse the ends of _availableFontSizes with the invariant culture, so they
        /// rely on that array staying ascending; as it stands they give 6 and 192.
        /// </summary>
        public static double GetMinFontSize()
        {
            return double.Parse(_availableFontSizes[0], CultureInfo.InvariantCulture);
        }

        public static double GetMaxFontSize()
        {
            return double.Parse(
                _availableFontSizes[_availableFontSizes.Length - 1],
                CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// 画面の表示倍率を取得する
        /// </summary>
        public static double GetDIP()
        {
            int Xdpi, Ydpi;

            ScreenUtil.GetScreenDpi(out Xdpi, out Ydpi);

            // Horizontal DPI divided by 72 points per inch: a 96 DPI screen gives 1.333... and a
            // 144 DPI screen gives 2.0. The vertical value is not used.
            return Xdpi / 72.0;
        }

        // Convert String -----------------------------------------

        /// <summary>
        /// 一つの文字列を変換
        /// </summary>
        /// <param name="s">文字列</param>
        /// <param name="isConvertFullWidth">半角全角を変換するか</param>
        /// <param name="isConvertChineseNumeral">漢数字に変換するか</param>
        public static string ConvertString(string s, bool isConvertFullWidth, bool isConvertChineseNumeral)
        {
            // An ideographic full-width space is appended to every non-null input before any
            // conversion, and null input gives an empty string. With both flags set, the text is
            // widened first and the widened digits are then mapped to kanji numerals.
            if (s != null)
            {
                if (isConvertFullWidth)
                {
                    if (!isConvertChineseNumeral)
                    {
                        return Microsoft.VisualBasic.Strings.StrConv(s + "　", Microsoft.VisualBasic.VbStrConv.Wide, 0);
                    }
                    return ConvertChineseNumeral(Microsoft.VisualBasic.Strings.StrConv(s + "　", Microsoft.VisualBasic.VbStrConv.Wide, 0));
                }
                else
                {
                    if (!isConvertChineseNumeral)
                    {
                        return s + "　";
                    }
                    return ConvertChineseNumeral(s + "　");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 漢数字に変換
        /// </summary>
        public static string ConvertChineseNumeral(string txt)
        {
            string ret = "";
            foreach (char c in txt)
            {
                // Each character is widened on its own, so both ASCII and full-width digits match
                // the cases below. A matched digit becomes a kanji numeral and the loop moves on;
                // every other character is appended in its original, unwidened form. Example: "A1"
                // becomes "A一".
                switch (Microsoft.VisualBasic.Strings.StrConv(c.ToString(), Microsoft.VisualBasic.VbStrConv.Wide, 0))
                {
                    case "０":
                        ret += "〇";
                        continue;
                    case "１":
                        ret += "一";
                        continue;
                    case "２":
                        ret += "二";
                        continue;
                    case "３":
                        ret += "三";
                        continue;
                    case "４":
                        ret += "四";
                        continue;
                    case "５":
                        ret += "五";
                        continue;
                    case "６":
                        ret += "六";
                        continue;
                    case "７":
                        ret += "七";
                        continue;
                    case "８":
                        ret += "八";
                        continue;
                    case "９":
                        ret += "九";
                        continue;
                }
                ret += c.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Both families are created from DefaultFontFamilyName, so the region check runs once at
        /// type initialization and later region changes are not followed.
        /// </summary>
        private static FontFamily _defaultFontFamily = new FontFamily(DefaultFontFamilyName);
        private static FontFamily _defaultFontFamilyForEditItem = new FontFamily(DefaultFontFamilyName);

        private static readonly string[] _availableFontSizes =
            {"6", "8", "9",
                  "10", "11", "12", "14", "16", "18",
                  "20", "22", "24", "26", "28",
                  "30", "32", "34", "36", "38", "40",
                  "42", "44", "46", "48", "72", "192"};

    }
}
