/*
 * Gives string constants for OCR recognition languages. Each is a lowercase two-letter language
 * code, except Chinese, which is split into region-tagged zh-CN for Simplified and zh-TW for
 * Traditional. There is one constant per language, and every value matches the constant of the
 * same name in MivolixOCR.
 */
namespace ScanManager
{

    /// <summary>
    /// Because these are const, each value is copied into calling assemblies at compile time, so
    /// changing a code here needs those callers rebuilt. The codes are plain strings: an ordinal
    /// comparison treats "zh-CN" and "zh-cn" as different values, so callers must match the casing
    /// used here.
    /// </summary>
    public static class NuanceLangId
    {
        //Definition of language setting 
        #region Language Id Defines
        /// <summary>Russian </summary>
        public const string LANG_RUS = "ru";
        /// <summary>Turkish</summary>
        public const string LANG_TUR = "tr";
        /// <summary>Greek  </summary>
        public const string LANG_GRE = "el";
 
        /// <summary>Japanese</summary>
        public const string LANG_JPN = "ja";
        /// <summary>Korean</summary>
        public const string LANG_KRN = "ko";
        /// <summary>Chinese Simplified</summary>
        public const string LANG_CHS = "zh-CN";
        /// <summary>Chinese Traditional</summary>
        public const string LANG_CHT = "zh-TW";
 
        /// <summary>English</summary>
        public const string LANG_ENG = "en";
        /// <summary>French</summary> 
        public const string LANG_FRE = "fr";
        /// <summary>German</summary> 
        public const string LANG_GER = "de";
        /// <summary>Spanish</summary> 
        public const string LANG_SPA = "es";
        /// <summary>Italian</summary>
        public const string LANG_ITA = "it";
        /// <summary>Portuguese</summary> 
        public const string LANG_POR = "pt";
        /// <summary>Nederlands</summary> 
        public const string LANG_DUT = "nl";
        /// <summary>Norwegian</summary> 
        public const string LANG_NOR = "no";
        /// <summary>Sweden</summary> 
        public const string LANG_SWE = "sv";
        /// <summary>Finland</summary> 
        public const string LANG_FIN = "fi";
        /// <summary>Ukrainian</summary> 
        public const string LANG_UKR = "uk";
        /// <summary>Polish</summary> 
        public const string LANG_POL = "pl";
        /// <summary>Czech</summary> 
        public const string LANG_CZH = "cs";
        /// <summary>Hungarian</summary> 
        public const string LANG_HUN = "hu";
        /// <summary>Romania</summary> 
        public const string LANG_ROM = "ro"; // RoMan
        /// <summary>Slovakia</summary> 
        public const string LANG_SLK = "sk";
        /// <summary>Denmark</summary> 
        public const string LANG_DAN = "da";
        /// <summary>Vietnam</summary> 
        public const string LANG_VIE = "vi";
        /// <summary>Arabic </summary>
        public const string LANG_ARA = "ar";
        /// <summary>Malaysian</summary> 
        public const string LANG_MLY = "ms";
        /// <summary>Thai</summary> 
        public const string LANG_THA = "th";
        /// <summary>Hebrew</summary> 
        public const string LANG_HEB = "he";
        #endregion

    }
}
