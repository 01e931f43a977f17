using System.Globalization;

namespace ScanManager
{
    /// <summary>
    /// Display names of the recognition language codes ("en", "zh-CN"), in the user's language,
    /// from the String_Lang_ resources. An unknown code is shown as it is.
    /// </summary>
    public static class LanguageNames
    {
        public static string GetLangName(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return code;
            }
            var key = "String_Lang_" + code.ToUpperInvariant().Replace('-', '_');
            return Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture) ?? code;
        }
    }

    /// <summary>
    /// The English names of the recognition language codes, the same in every user language.
    /// </summary>
    public static class MivolixLanguageNames
    {
        public static string GetLangName(string code)
        {
            try
            {
                return new CultureInfo(code).EnglishName;
            }
            catch (CultureNotFoundException)
            {
                return code;
            }
        }
    }
}
