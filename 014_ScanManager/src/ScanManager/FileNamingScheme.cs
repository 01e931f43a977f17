/*
 * Holds an ordered list of naming items and turns them into a relative path: each item's text is
 * escaped, folder items are followed by the directory separator, and the pieces are joined in list
 * order. The list is saved to an INI file as an item count plus one numbered section per item,
 * optionally nested under a parent section. Loading rebuilds each item through Create, which maps
 * a stored TypeId to a new instance of the matching prototype's type. The prototype list is static
 * and shared by every scheme.
 */
using System;

using System.Collections.Generic;

using System.Text;

using System.Runtime.CompilerServices;

using System.IO;

using System.Linq;

using System.Globalization;

namespace ScanManager
{
	public class FileNamingScheme
	{

		public int Count
		{
			get
			{
				return items.Count;
			}
		}


		public int PageIndex { get; set; }
		protected List<INamingSchemeItem> items = new List<INamingSchemeItem>();

		/// <summary>
		/// Built once by InitPrototype and used only for type lookup in Create; the constructor
		/// arguments given to these instances do not reach created items.
		/// </summary>
		private static List<INamingSchemeItem> itemPrototypes;

		private const string SaveKey = "File Naming Scheme";

		public FileNamingScheme()
		{
			InitPrototype();
		}

		public IEnumerable<INamingSchemeItem> Items
		{
			get
			{
				if (items == null)
				{
				}
				else
				{
					foreach (INamingSchemeItem i in items)
					{
						yield return i;
					}
				}
			}
		}

		/// <summary>
		/// Each item is cloned rather than shared, so the new scheme holds its own item objects.
		/// </summary>
		public FileNamingScheme(FileNamingScheme fileNamingScheme)
		{
			foreach (INamingSchemeItem i in fileNamingScheme.items)
			{
				this.items.Add((INamingSchemeItem)i.Clone());
			}
		}

		public void Add(INamingSchemeItem item)
		{
			items.Add(item);
		}


		public override string ToString()
		{
			var sb = new StringBuilder();
			int i = 0;
			INamingSchemeItem prevItem = null;
			foreach (INamingSchemeItem item in items)
			{
				string part = item.ToString();
				if (item.IsDirectory)
				{
					part = PathUtility.CreateEscasedDirectoryName(part);
				}
				else
				{
					part = PathUtility.CreateEscasedFileName(part);
				}
				// Leading underscores on non-fixed items are dropped when the item comes first or
				// follows an item whose raw text is empty. For example, a first item "_ABC" gives
				// "ABC", while a fixed item "_A" is kept as is.
				if (!(item is FixedStringCharacterNamingItem))
				{
					if (prevItem == null || string.IsNullOrEmpty(prevItem.ToString()))
					{
						part = part.TrimStart('_');
					}
				}
				sb.Append(part);
				if (item.IsDirectory)
				{
					sb.Append(Path.DirectorySeparatorChar);
				}
				prevItem = item;
				i++;
			}
			return sb.ToString();
		}

		private static void InitPrototype()
		{
			if (itemPrototypes == null)
			{
				itemPrototypes = new List<INamingSchemeItem>(new INamingSchemeItem[] {new DateTimeCharacterNamingItem(DateTime.Now), new FixedStringCharacterNamingItem(false), new CounterCharacterNamingItem(4, 1), new BarcodeCharacterNamingItem(), new OcrCharacterNamingItem(), new FormCharacterNamingItem(), new JpegAddCounterCharacterNamingItem(), new DocumentCounterCharacterNamingItem()});
			}
		}


		/// <summary>
		/// Sets the text of every form item to "[Form]". Any exception during the walk is
		/// swallowed, leaving the items already visited changed.
		/// </summary>
		public void SetFormNameItem()
		{
			try
			{
				for (int i = 0; i < this.Count; i++)
				{
					FormCharacterNamingItem item = this.GetItem(i) as FormCharacterNamingItem;
					if (item != null)
					{
						item.SetText("[Form]");
					}
				}
			}
			catch
			{
				//ignore 
			}
		}



		public void Save(string fileName)
		{
			var document = new IniDocument();
			document.Load(fileName);
			document.SetValueAsInt(FileNamingScheme.SaveKey, "ItemCount", items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				// Sections are "FileName.Item0", "FileName.Item1" and so on, using invariant
				// digits; Load reads back exactly this numbering up to ItemCount.
				string section = "FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
				INamingSchemeItem item = items[i];
				item.Save(document, section);
				// These keys are written after item.Save, so these values are what end up stored
				// for the item's TypeId and IsFolder.
				document.SetValueAsString(section, "TypeId", item.TypeId.ToString());
				document.SetValueAsInt(section, "IsFolder", item.IsDirectory ? 1 : 0);
			}
			document.Save(fileName);
		}

		internal void Save(string file, string parentSection)
		{
			var document = new IniDocument();
			document.Load(file);
			// With parentSection "P", the count goes to "P.File Naming Scheme" and the items go to
			// "P.FileName.Item0" onward.
			var SaveKeyData = parentSection + "." + FileNamingScheme.SaveKey;
			document.SetValueAsInt(SaveKeyData, "ItemCount", items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				var section = parentSection + ".FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
				INamingSchemeItem item = items[i];
				item.Save(document, section);
				document.SetValueAsString(section, "TypeId", item.TypeId.ToString());
				document.SetValueAsInt(section, "IsFolder", item.IsDirectory ? 1 : 0);
			}
			document.Save(file);
		}

		public void Load(string fileName)
		{
			var document = new IniDocument();
			document.Load(fileName);
			int count = document.GetValueAsInt(FileNamingScheme.SaveKey, "ItemCount", 0);
			items.Clear();
			for (int i = 0; i < count; i++)
			{
				string section = "FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
				// A missing TypeId yields Guid.Empty and the entry is skipped. Text that is not a
				// GUID makes the Guid constructor throw, ending the load with only the items read
				// so far.
				Guid typeId = new Guid(document.GetValueAsString(section, "TypeId", Guid.Empty.ToString()));
				if (typeId != Guid.Empty)
				{
					// Unknown type ids return null and are skipped, so ItemCount can exceed the
					// number of items loaded.
					INamingSchemeItem item = FileNamingScheme.Create(typeId);
					if (item != null)
					{
						item.Load(document, section);
						items.Add(item);
					}
				}
			}
		}

		internal void Load(string fileName, string parentSection)
		{
			var document = new IniDocument();
			document.Load(fileName);
			var loadKey = parentSection + "." + FileNamingScheme.SaveKey;
			int count = document.GetValueAsInt(loadKey, "ItemCount", 0);
			items.Clear();
			for (int i = 0; i < count; i++)
			{
				var section = parentSection + ".FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
				Guid typeId = new Guid(document.GetValueAsString(section, "TypeId", Guid.Empty.ToString()));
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
		}

		public static INamingSchemeItem Create(Guid typeId)
		{
			if (FileNamingScheme.itemPrototypes == null)
			{
				FileNamingScheme.InitPrototype();
			}
			foreach (INamingSchemeItem item in FileNamingScheme.itemPrototypes)
			{
				if (item.TypeId == typeId)
				{
					// Only the type is taken from the prototype. The new instance comes from the
					// parameterless constructor, so it starts in its default state until Load
					// fills it.
					return Activator.CreateInstance(item.GetType()) as INamingSchemeItem;
				}
			}
			return null;
		}

		public INamingSchemeItem GetItem(int i)
		{
			if (i >= 0 && i < items.Count)
			{
				return items[i];
			}
			throw new IndexOutOfRangeException();
		}

		public INamingSchemeItem GetItem(Guid typeId)
		{
			foreach (INamingSchemeItem item in items)
			{
				if (item.TypeId == typeId)
				{
					return item;
				}
			}
			return null;
		}

		public void RemoveItem(Guid typeId)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].TypeId == typeId)
				{
					// Stepping i back re-examines the element that shifted into this slot, so
					// consecutive matches are all removed.
					items.RemoveAt(i);
					i--;
				}
			}
		}
	}
}
