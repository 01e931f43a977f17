using System.Globalization;

namespace EPPlus.Util
{
    /// <summary>
    /// String helpers that count in text elements (what the reader sees as one character), so a
    /// surrogate pair or a base letter with its combining marks counts once.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>Turns the back slashes of a Windows path into forward slashes.</summary>
        public static string ConvertSlashPathString(string path)
        {
            return path?.Replace('\\', '/');
        }

        /// <summary>The number of text elements; 0 for null.</summary>
        public static int GetLength(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : new StringInfo(text).LengthInTextElements;
        }

        /// <summary>
        /// The text elements from startIndex on, at most length of them. Parts outside the string
        /// are left out, so a negative length or a start past the end gives "".
        /// </summary>
        public static string Substring(string text, int startIndex, int length)
        {
            var info = new StringInfo(text ?? "");
            if (startIndex < 0)
            {
                length += startIndex;
                startIndex = 0;
            }
            if (length <= 0 || startIndex >= info.LengthInTextElements)
            {
                return "";
            }
            if (startIndex + length > info.LengthInTextElements)
            {
                length = info.LengthInTextElements - startIndex;
            }
            return info.SubstringByTextElements(startIndex, length);
        }
    }
}
