using System.Globalization;

namespace EPPlus.Util
{
    public static class LanguageUtil
    {
        /// <summary>
        /// The language code the template and update catalogues use for their names: the two
        /// letter ISO code of the user interface language, for example "ja" or "en".
        /// </summary>
        public static string GetMivolixLanguageCode()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }
    }
}
