using System.Globalization;

namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// The obfuscator's string lookup. Its table is not part of the project and nothing decodes
    /// the hidden strings: each id is returned as its own number.
    /// </summary>
    internal static class StringResolver
    {
        public static string Resolve(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
