/*
 * Builds file and folder names from an ordered list of naming items. Items implementing
 * INamingSchmeItem2 take their text from a property of the image file being saved. The
 * constructors that take a FileNamingScheme2 or an item sequence clone each item, so the new
 * scheme holds its own copies. ToString(IImageFile) joins the items in order, escapes each part,
 * and adds a directory separator after each folder item.
 */
namespace DralaNia
{
	using Mivolix.Imaging.IO;

	using ScanManager;

	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.IO;

	public class FileNamingScheme2 : ScanManager.FileNamingScheme
	{
		public FileNamingScheme2()
		{
		}

		public FileNamingScheme2(ScanManager.FileNamingScheme fileNamingScheme) : base(fileNamingScheme)
		{
		}

		public FileNamingScheme2(FileNamingScheme2 fileNamingScheme2)
		{
			foreach (var item in fileNamingScheme2.items)
			{
				// Each item must implement ICloneable; otherwise the as-cast gives null and the
				// Clone call throws.
				this.items.Add((INamingSchemeItem)(item as System.ICloneable).Clone());
			}
		}

		public FileNamingScheme2(IEnumerable<INamingSchemeItem> namingSchemeItems)
		{
			foreach (var item in namingSchemeItems)
			{
				this.items.Add((INamingSchemeItem)(item as System.ICloneable).Clone());
			}
		}
		public string ToString(IImageFile file)
		{
			var sb = new StringBuilder();
			var index = 0;
			foreach (var item in this.items)
			{
				var isKeywordItem = false;
				string str;
				if (item is INamingSchmeItem2 item2)
				{
					isKeywordItem = true;
					// Any exception while reading the property, including one caused by a null
					// file, gives an empty part instead of aborting the whole name.
					try
					{
						str = item2.ToString(file.GetProperty(item2.keyword));
					}
					catch
					{
						str = string.Empty;
					}
				}
				else
				{
					str = item.ToString();
				}

				if (item.IsDirectory)
				{
					str = PathUtility.CreateEscasedDirectoryName(str);
				}
				else
				{
					// Plain items are always escaped. Keyword text is escaped when it is
					// non-empty, or when nothing has been appended yet. An empty keyword part
					// later in the name is appended as it is.
					if (!isKeywordItem)
					{
						// Do not check if source string is keyword item
						str = PathUtility.CreateEscasedFileName(str);
					}
					else if (!string.IsNullOrEmpty(str))
					{
						str = PathUtility.CreateEscasedFileName(str);
					}
					else if (sb.Length == 0)
					{
						str = PathUtility.CreateEscasedFileName(str);
					}
				}

				sb.Append(str);
				if (item.IsDirectory)
				{
					// For example, a folder item "Scans" followed by a file item "A" gives
					// "Scans\A" on Windows.
					sb.Append(Path.DirectorySeparatorChar);
				}
				index++;
			}
			return sb.ToString();
		}

	}
}
