/*
 * Turns arbitrary text into a name part that a file or folder can use, by replacing characters the
 * platform rejects with '_' and trimming whitespace. As a file name, "a/b " becomes "a_b".
 */
using System;

using System.Text;

using System.IO;


namespace ScanManager
{
	public static class PathUtility
	{

		private const string EmptyStringForFileName = "";

		public static string CreateEscasedFileName(string name)
		{
			if (name == null)
			{
				return EmptyStringForFileName;
			}
			char[] invalidChars = Path.GetInvalidFileNameChars();
			var sb = new StringBuilder(name);
			foreach (char invalidChar in invalidChars)
			{
				sb.Replace(invalidChar, '_');
			}
			name = sb.ToString();
			name = name.Trim();
			// Null or all-whitespace input gives an empty file name part.
			if (name.Length == 0)
			{
				return EmptyStringForFileName;
			}
			return name;
		}

		public static string CreateEscasedDirectoryName(string name)
		{
			if (name == null)
			{
				return EmptyStringForFileName;
			}
			char[] invalidChars = Path.GetInvalidPathChars();
			var sb = new StringBuilder(name);
			foreach (char invalidChar in invalidChars)
			{
				sb.Replace(invalidChar, '_');
			}
			name = sb.ToString();
			name = name.Trim();
			if (name.Length == 0)
			{
				return "_";
			}
			if (String.Compare(name, "..", StringComparison.OrdinalIgnoreCase) == 0)
			{
				name = "__";
			}
			if (String.Compare(name, ".", StringComparison.OrdinalIgnoreCase) == 0)
			{
				name = "_";
			}
			return name;
		}
	}
}
