/*
 * A naming item for a recognized form's name, backed by a FormSetting saved under the item's
 * ".Form" sub-section. Its text is set through SetText or SetProperty and is capped at 100
 * characters. When empty, it falls back to a bracketed default taken from resources. Only the
 * folder flag and the settings are saved, not the text.
 */
using System;




using System.Runtime.CompilerServices;

namespace ScanManager
{
	public class FormCharacterNamingItem : INamingSchemeItem, ICloneable
	{
		private static readonly Guid typeId = new Guid("FF7236FB-7773-4947-9877-AA3F6DF09397");
		private bool isDirectory;
		public FormSetting FormSettings { get; set; }
		private string formCharacter = string.Empty;

		public FormCharacterNamingItem()
		{
			FormSettings = new FormSetting();
		}

		public FormCharacterNamingItem(bool isDirectory)
		{
			this.isDirectory = isDirectory;
			FormSettings = new FormSetting();
		}

		public override string ToString()
		{
			// Empty text is replaced by the default on first read, so ToString can change the
			// stored field.
			if (string.IsNullOrEmpty(formCharacter))
			{
				formCharacter = GetDefaultText();
			}
			return formCharacter;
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

		public bool IsImageMetadata
		{
			get
			{
				return true;
			}
		}

		public void Save(IniDocument document, string sectionName)
		{
			document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
			document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
			FormSettings.Save(document, sectionName + ".Form");
		}

		public void Load(IniDocument document, string sectionName)
		{
			this.isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) != 0);
			FormSettings.Load(document, sectionName + ".Form");
		}

		public object Clone()
		{
			var item = new FormCharacterNamingItem
			{
				isDirectory = this.IsDirectory, FormSettings = (FormSetting)this.FormSettings.Clone()
			};
			// Because the copy goes through SetText, an empty source text is stored as the default
			// in the copy.
			item.SetText(formCharacter);
			return item;
		}

		public void SetProperty(string key, object value)
		{
			try
			{
				SetText((string)value);
			}
			catch
			{
				//ignore
			}
		}

		public void SetText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				formCharacter =  GetDefaultText();
				return;
			}
			this.formCharacter = text;
			// For example, a 150-character name keeps only its first 100 characters.
			if (text.Length > 100)
			{
				this.formCharacter = text.Substring(0, 100);
			}
		}

		private static string GetDefaultText()
		{
			return "[" + DocumentCaptureCore.Properties.Resources.String_Unsorted + "]";
		}

		public static Guid GetTypeId()
		{
			return typeId;
		}
	}
}
