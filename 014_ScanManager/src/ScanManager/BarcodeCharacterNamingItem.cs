/*
 * Holds a barcode-derived part of a generated file or folder name: a display text, a
 * BarcodeSetting kept in an INI sub-section, and a folder flag. SetText and SetProperty replace
 * the text, bounded by the setting's MaxTextLength. Save and Load round-trip only the flag and the
 * settings, so the text itself is never written and a loaded item shows the placeholder.
 */
using System;




using System.Runtime.CompilerServices;

namespace ScanManager
{
	public class BarcodeCharacterNamingItem : INamingSchemeItem, ICloneable
	{
		private static readonly Guid typeId = new Guid("DA96A910-7429-4AF0-ABAA-60C76A7B99E0");
		private bool isDirectory;
		public BarcodeSetting BarcodeSettings { get; set; }
		/// <summary>
		/// Placeholder text until SetText supplies a value; SetText restores it for null or empty
		/// input.
		/// </summary>
		private string barcodeCharacter = "[Barcode]";

		public BarcodeCharacterNamingItem()
		{
			BarcodeSettings = new BarcodeSetting();
		}

		public BarcodeCharacterNamingItem(bool isDirectory)
		{
			this.isDirectory = isDirectory;
			BarcodeSettings = new BarcodeSetting();
		}

		public override string ToString()
		{
			return barcodeCharacter;
		}

		public bool IsImageMetadata
		{
			get
			{
				return true;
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
		/// <summary>
		/// The key is ignored. A non-string value fails the cast and is swallowed, leaving the text
		/// as it was, while a null value resets it to the placeholder.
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
		public void Save(IniDocument document, string sectionName)
		{
			document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
			document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
			BarcodeSettings.Save(document, sectionName + ".Barcode");
		}

		public void Load(IniDocument document, string sectionName)
		{
			this.isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) != 0);
			BarcodeSettings.Load(document, sectionName + ".Barcode");
		}


		public object Clone()
		{
			return new BarcodeCharacterNamingItem()
			{
				isDirectory = this.IsDirectory,
				BarcodeSettings = (BarcodeSetting)this.BarcodeSettings.Clone(),
				barcodeCharacter = this.barcodeCharacter
			};
		}

		public void SetText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				this.barcodeCharacter = "[Barcode]";
			}
			else if (text.Length > this.BarcodeSettings.MaxTextLength)
			{
				// Keeps the first MaxTextLength characters; for example, with a limit of 5,
				// "ABCDEFG" becomes "ABCDE".
				this.barcodeCharacter = text.Substring(0, this.BarcodeSettings.MaxTextLength);
			}
			else
			{
				this.barcodeCharacter = text;
			}
		}

		public static Guid GetTypeId()
		{
			return typeId;
		}
	}
}
