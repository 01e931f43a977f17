/*
 * A naming item for text read by OCR, backed by an OcrSetting saved under the item's ".OCR"
 * sub-section. SetText and SetProperty store the text, cut to the setting's MaxTextLength, with
 * "[OCR]" as the placeholder for null or empty input. Only the folder flag and the settings are
 * saved.
 */
using System;



using System.Runtime.CompilerServices;


namespace ScanManager
{
	public class OcrCharacterNamingItem : INamingSchemeItem, ICloneable
	{
		private static readonly Guid typeId = new Guid("6116993A-66DE-4244-B8C1-4613495F19A4");
		private bool isDirectory;
		public OcrSetting OcrSettings { get; set; }
		private string ocrCharacter = "[OCR]";

		public OcrCharacterNamingItem()
		{
			OcrSettings = new OcrSetting();
		}

		public OcrCharacterNamingItem(bool isDirectory)
		{
			this.isDirectory = isDirectory;
			OcrSettings = new OcrSetting();
		}

		public override string ToString()
		{
			return ocrCharacter;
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
			OcrSettings.Save(document, sectionName + ".OCR");
		}

		public void Load(IniDocument document, string sectionName)
		{
			this.isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) != 0);
			OcrSettings.Load(document, sectionName + ".OCR");
		}

		/// <summary>
		/// The key is ignored; a value that is not a string is caught and swallowed, leaving the
		/// text unchanged.
		/// </summary>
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

		public object Clone()
		{
			// The copy clones the settings rather than sharing them, and keeps the current text.
			return new OcrCharacterNamingItem()
			{
				isDirectory = this.isDirectory,
				OcrSettings = (OcrSetting)this.OcrSettings.Clone(),
				ocrCharacter = ocrCharacter
			};
		}

		public void SetText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				ocrCharacter = "[OCR]";
			}
			else if (text.Length > OcrSettings.MaxTextLength)
			{
				// For example, with MaxTextLength 8, "ABCDEFGHIJ" is stored as "ABCDEFGH".
				ocrCharacter = text.Substring(0, OcrSettings.MaxTextLength);
			}
			else
			{
				ocrCharacter = text;
			}
		}

		public static Guid GetTypeId()
		{
			return typeId;
		}
	}
}
