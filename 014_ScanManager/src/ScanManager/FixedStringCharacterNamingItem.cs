/*
 * A naming item whose text is a fixed string followed by the text of its nested items, in order.
 * Nested items are saved as numbered sub-sections of the item's own INI section and rebuilt
 * through FileNamingScheme.Create on load. Clone copies the string and clones each nested item.
 * The item carries no image metadata and ignores SetProperty.
 */
using System;

using System.Collections.Generic;

using System.Text;

using System.Globalization;

using System.Runtime.CompilerServices;

namespace ScanManager
{
	public class FixedStringCharacterNamingItem : INamingSchemeItem, ICloneable
	{
		private static readonly Guid typeId = new Guid("A26BBB1B-88DD-431E-8C74-9E09E2734390");
		private bool isDirectory;
		/// <summary>
		/// Default text for items built without an explicit string; Load replaces it, using empty
		/// text when the String key is absent.
		/// </summary>
		private string fixedString = "Document";
		private List<INamingSchemeItem> items = new List<INamingSchemeItem>();

		public FixedStringCharacterNamingItem()
		{
		}


		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		public string NameString
		{
			get
			{
				return fixedString;
			}

		}


		public FixedStringCharacterNamingItem(bool isDirectory)
		{
			this.isDirectory = isDirectory;
		}

		public FixedStringCharacterNamingItem(string fixedString, bool isDirectory)
		{
			this.fixedString = fixedString;
			this.isDirectory = isDirectory;
		}

		/// <summary>
		/// For example, the fixed string "Doc" with nested items rendering "_01" and "A" yields
		/// "Doc_01A"; no escaping happens here.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(fixedString);
			for (int i = 0; i < items.Count; i++)
			{
				sb.Append(items[i].ToString());
			}
			return sb.ToString();
		}

		public void Add(INamingSchemeItem item)
		{
			items.Add(item);
		}

		public INamingSchemeItem GetItem(int i)
		{
			if (i >= 0 && i < items.Count)
			{
				return items[i];
			}
			throw new IndexOutOfRangeException();
		}

		public bool IsImageMetadata
		{
			get
			{
				return false;
			}
		}

		public bool IsDirectory
		{
			get
			{
				return isDirectory;
			}
		}

		public Guid TypeId
		{
			get
			{
				return typeId;
			}
		}
		public void SetProperty(string key, object value)
		{
		}
		public void Save(IniDocument document, string sectionName)
		{
			document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
			document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
			document.SetValueAsString(sectionName, "String", fixedString);
			document.SetValueAsInt(sectionName, "ItemCount", items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				// With sectionName "FileName.Item0", nested items go to "FileName.Item0.Item0",
				// "FileName.Item0.Item1" and so on.
				var section = sectionName + ".Item" + i.ToString(CultureInfo.InvariantCulture);
				items[i].Save(document, section);
			}
		}

		public void Load(IniDocument document, string sectionName)
		{
			this.isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) != 0);
			if (IsDirectory)
			{
				fixedString = document.GetValueAsString(sectionName, "String", string.Empty);
			}
			else
			{
				fixedString = document.GetValueAsString(sectionName, "String", "");
			}
			int itemCount = document.GetValueAsInt(sectionName, "ItemCount", 0);
			// Nested items are replaced by the loaded ones, not merged with them.
			items.Clear();
			for (int i = 0; i < itemCount; i++)
			{
				var section = sectionName + ".Item" + i.ToString(CultureInfo.InvariantCulture);
				string typeIdText = document.GetValueAsString(section, "TypeId", Guid.Empty.ToString());
				// A malformed TypeId or a failing nested Load skips only that entry; the remaining
				// entries are still read.
				try
				{
					Guid typeId = new Guid(typeIdText);
					if (typeId != Guid.Empty)
					{
						INamingSchemeItem item = FileNamingScheme.Create(typeId);
						if (item != null)
						{
							item.Load(document, section);
							items.Add(item);
						}
					}
				}
				catch
				{
					//ignore
				}
			}
		}

		public object Clone()
		{
			// The constructor already sets the string, and each nested item is then cloned rather
			// than shared.
			var uds = new FixedStringCharacterNamingItem(fixedString, isDirectory);
			for (int i = 0; i < items.Count; i++)
			{
				uds.Add((INamingSchemeItem)items[i].Clone());
			}
			uds.fixedString = fixedString;
			return uds;
		}

		public static Guid GetTypeId()
		{
			return typeId;
		}
	}
}
