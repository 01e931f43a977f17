namespace ScanManager
{
    /// <summary>
    /// The language to recognize.
    /// </summary>
    /// <remarks>See the scanner's reference manual.</remarks>
    public enum OcrLanguage
    {
        /// <summary>Languages written in vertical write double-byte character, Japanese</summary>
        LNG_2BYTE_JP   = (1 << 4), 
        /// <summary>Languages written in vertical write double-byte character, Chinese (Traditional)</summary>
        LNG_2BYTE_ZHT  = (1 << 5), 
        /// <summary>Languages written in vertical write double-byte character, Chinese (Simplified)</summary>
        LNG_2BYTE_ZHS  = (3 << 4), 
        /// <summary>Languages written in vertical write double-byte character, Korean</summary>
        LNG_2BYTE_KO   = (1 << 6), 
        /// <summary>English</summary>
        LNG_1BYTE_EN   = (1 << 8),
        /// <summary>French</summary>
        LNG_1BYTE_FR   = (1 << 9),
        /// <summary>Italian</summary>
        LNG_1BYTE_IT   = (3 << 8),
        /// <summary>German</summary>
        LNG_1BYTE_DE   = (1 << 10),
        /// <summary>Spanish</summary>
        LNG_1BYTE_ES   = (1 << 8) | (1 << 10) | (1 << 8),
        /// <summary>Portuguese</summary>
        LNG_1BYTE_PT   = (1 << 10) | (1 << 9),
        /// <summary>Nederlands</summary>
        LNG_1BYTE_NL   = (1 << 8) | (1 << 10) | (3 << 8),
        /// <summary>Russian </summary>
        LNG_1BYTE_RU   = (1 << 11),
        /// <summary>Ukrainian</summary>
        LNG_1BYTE_UK   = (1 << 8) | (1 << 11),
        /// <summary>Polish</summary>
        LNG_1BYTE_PL   = (1 << 11) | (1 << 9),
        /// <summary>Czech</summary>
        LNG_1BYTE_CS   = (1 << 8) | (1 << 11) | (1 << 9),
        /// <summary>Slovakia</summary>
        LNG_1BYTE_SK   = (1 << 11) | (1 << 10),
        /// <summary>Romania</summary>
        LNG_1BYTE_RO   = (1 << 8) | (1 << 10) | (1 << 11),
        /// <summary>Hungarian</summary>
        LNG_1BYTE_HU   = (1 << 9) | (1 << 10) | (1 << 11),
        /// <summary>Finland</summary>
        LNG_1BYTE_FI   = (1 << 11) | (1 << 10) | (3 << 8),

        /// <summary>Sweden</summary>
        LNG_1BYTE_SV   = (1 << 12),
        /// <summary>Norwegian</summary>
        LNG_1BYTE_NO   = (1 << 12) | (1 << 8),
        /// <summary>Denmark</summary>
        LNG_1BYTE_DA   = (1 << 12) | (1 << 9),
        /// <summary>Turkish</summary>
        LNG_1BYTE_TR   = (1 << 12) | (1 << 9) | (1 << 8),
        /// <summary>Greek</summary>
        LNG_1BYTE_EL   = (1 << 12) | (1 << 10),
    }
}
