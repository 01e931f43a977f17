using System.Xml;

namespace Mivolix.Core.ExpressionUtility
{
	/// <summary>
	/// The obfuscator's string lookup. Its table is not part of the project and nothing decodes
	/// the hidden strings: each one is returned as given, encoded as a valid XML name because the
	/// callers use most of them as element names.
	/// </summary>
	internal static class Global
	{
		public static string Register(string value)
		{
			return XmlConvert.EncodeLocalName(value);
		}
	}
}
