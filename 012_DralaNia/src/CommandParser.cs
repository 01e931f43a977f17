/*
 * Reads three options from the command-line arguments: a folder path that follows a /Folder
 * switch, a copy-or-move choice that follows /Import, and whether a /Reset switch is present. Each
 * method scans the whole array on its own, so callers may query them in any order. Switches and
 * choice words are matched by case-insensitive prefix, so "/folderX" counts as /Folder and "moved"
 * counts as Move.
 */
namespace DralaNia
{
	using System;
	using System.IO;

	public static class CommandParser
	{
		public static string GetFolder(string[] args)
		{
			var folderName = "/Folder";
			string dirName = null;
			bool isParsing = false;
			// Once /Folder is seen, the next argument that does not itself start with /Folder is
			// the path; {"/Folder", "C:\In"} yields "C:\In".
			foreach (var arg in args)
			{
				if (arg.StartsWith(folderName, StringComparison.OrdinalIgnoreCase))
				{
					isParsing = true;
				}
				else if (isParsing)
				{
					dirName = arg;
					break;
				}
			}
			// Returns null when the switch is absent, nothing follows it, or the named directory
			// does not exist.
			if (!string.IsNullOrEmpty( dirName) && Directory.Exists(dirName))
			{
				return dirName;
			}
			return null;
		}

		public static ImportType GetImportType(string[] args)
		{
			var import = "/Import";
			var copy = "Copy";
			var move = "Move";
			var isParsing = false;
			var retValue = ImportType.Copy;
			foreach (var arg in args)
			{
				if (arg.StartsWith(import, StringComparison.OrdinalIgnoreCase))
				{
					isParsing = true;
				}
				else if (isParsing)
				{
					if (arg.StartsWith(copy, StringComparison.OrdinalIgnoreCase))
					{
						retValue = ImportType.Copy;
						break;
					}
					else if (arg.StartsWith(move, StringComparison.OrdinalIgnoreCase))
					{
						retValue = ImportType.Move;
						break;
					}
					else
					{
						// A word that starts with neither Copy nor Move stops parsing, so later
						// words are ignored until another /Import appears; with no valid word the
						// result stays Copy.
						isParsing = false;
					}
				}
			}

			return retValue;
		}

		public static bool IsReset(string[] args)
		{
			var reset = "/Reset";
			bool retValue = false;
			foreach (var arg in args)
			{
				if (arg.StartsWith(reset, StringComparison.OrdinalIgnoreCase))
				{
					retValue = true;
					break;
				}
			}

			return retValue;
		}
	}
}
