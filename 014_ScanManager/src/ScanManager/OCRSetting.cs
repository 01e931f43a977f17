/*
 * Holds the OCR options behind OCR-based naming: the region to read, character classes, font,
 * language, mode, and a maximum text length. File-level Load and Save open an INI file, derive the
 * section from an optional root key, and hand off to the IniDocument overloads, which define the
 * key layout. Save then writes the document back to the same file.
 */
using System;



using System.Runtime.CompilerServices;

using DocumentCaptureCore;

using Mivolix.DocumentCaptureCore.ImagingCore;

namespace ScanManager
{
	public class OcrSetting : IFileNameSetting, ICloneable
	{

		public OcrSetting()
		{
			DetectAllArea = false;
			TargetArea = new DcRectangleF(0.5, 0.5, 1, 0.5);
			FontType = OcrFontType.OCRB;
			// The flags combine by bitwise OR; Save stores the combined value as one integer and
			// Load casts it back.
			TargetCharacter = OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol;
			MaxTextLength = DefaultManager.OcrMaxLength;
			Language = OcrLanguage.LNG_1BYTE_EN;
			OcrMode = OcrMode.OcrAb;
		}




		public OcrLanguage Language { get; set; }



		/// <summary>
		/// OcrCharacterNamingItem.SetText truncates recognized text to this many characters.
		/// </summary>
		public int MaxTextLength { get; set; }

		public OcrMode OcrMode { get; set; }



		public DcRectangleF TargetArea { get; set; }


		public bool DetectAllArea { get; set; }



		public OcrTargetCharacter TargetCharacter { get; set; }


		public OcrFontType FontType { get; set; }


		public bool ShowConfirmationDialog { get; set; }

		private const string KeyName = "OCRSetting";

		/// <summary>
		/// Only MaxTextLength is preset before loading; Load then assigns every property from the
		/// file or from its fallbacks.
		/// </summary>
		public OcrSetting(string fileName)
		{
			MaxTextLength = DefaultManager.OcrMaxLength;
			LoadWithKey(fileName, KeyName);
		}

		public void Load(string fileName, string rootKey)
		{
			LoadWithKey(fileName, rootKey + ".OCRSetting");
		}

		private void LoadWithKey(string fileName, string saveKey)
		{
			var document = new IniDocument();
			document.Load(fileName);
			Load(document, saveKey);
		}

		public void Load(IniDocument document, string sectionName)
		{
			// Missing keys fall back to 0 for most values, so an empty section gives a zero-sized
			// TargetArea and a TargetCharacter of 0 rather than the parameterless constructor's
			// defaults.
			DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 0) != 0;
			TargetCharacter = (OcrTargetCharacter)document.GetValueAsInt(sectionName, "TargetCharacter", 0);
			FontType = (OcrFontType)document.GetValueAsInt(sectionName, "FontType", 0);
			ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) != 0;

			TargetArea = DcRectangleF.Empty;
			// Values are read as doubles and cast to float before building the rectangle, so any
			// precision beyond float is dropped.
			float x = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", 0.0);
			float y = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", 0.0);
			float width = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", 0.0);
			float height = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", 0.0);
			TargetArea = new DcRectangleF(x, y, width, height);

			// Unlike the other keys, an absent MaxTextLength falls back to the shared default from
			// DefaultManager.
			MaxTextLength = document.GetValueAsInt(sectionName, "MaxTextLength", DefaultManager.OcrMaxLength);
			Language = (OcrLanguage)document.GetValueAsInt(sectionName, "Language", 256);

			OcrMode = (OcrMode)document.GetValueAsInt(sectionName, "OcrMode", 0);
		}

		public OcrSetting(string fileName, string rootKey)
		{
			Language = OcrLanguage.LNG_1BYTE_EN;
			OcrMode = OcrMode.OcrAb;
			MaxTextLength = DefaultManager.OcrMaxLength;
			Load(fileName, rootKey);
		}

		public OcrSetting(OcrSetting ocrSetting)
		{
			MaxTextLength = ocrSetting.MaxTextLength;
			TargetArea = ocrSetting.TargetArea;
			TargetCharacter = ocrSetting.TargetCharacter;
			FontType = ocrSetting.FontType;
			ShowConfirmationDialog = ocrSetting.ShowConfirmationDialog;
			DetectAllArea = ocrSetting.DetectAllArea;
			Language = ocrSetting.Language;
			OcrMode = ocrSetting.OcrMode;
		}

		public void Save(string fileName)
		{
			Save(fileName, string.Empty);
		}


		/// <summary>
		/// Writes the same keys that Load reads, so Save followed by Load restores every property,
		/// with TargetArea passing through double.
		/// </summary>
		public void Save(IniDocument document, string sectionName)
		{
			document.SetValueAsInt(sectionName, "DetectAllArea", DetectAllArea ? 1 : 0);
			document.SetValueAsInt(sectionName, "TargetCharacter", (int)TargetCharacter);
			document.SetValueAsInt(sectionName, "FontType", (int)FontType);
			document.SetValueAsInt(sectionName, "ShowConfirmationDialog", ShowConfirmationDialog ? 1 : 0);

			document.SetValueAsDouble(sectionName, "TargetArea.X", TargetArea.X);
			document.SetValueAsDouble(sectionName, "TargetArea.Y", TargetArea.Y);
			document.SetValueAsDouble(sectionName, "TargetArea.Width", TargetArea.Width);
			document.SetValueAsDouble(sectionName, "TargetArea.Height", TargetArea.Height);

			document.SetValueAsInt(sectionName, "MaxTextLength", MaxTextLength);

			document.SetValueAsInt(sectionName, "Language", (int)Language);
			document.SetValueAsInt(sectionName, "OcrMode", (int)OcrMode);

		}

		public void Save(string fileName, string rootKey)
		{
			var document = new IniDocument();
			document.Load(fileName);
			string saveKey = OcrSetting.KeyName;
			// An empty root key selects the section "OCRSetting"; root "Job1" selects
			// "Job1.OCRSetting".
			if (!string.IsNullOrEmpty(rootKey))
			{
				saveKey = rootKey + ".OCRSetting";
			}
			Save(document, saveKey);
			document.Save(fileName);
		}

		public object Clone()
		{
			return new OcrSetting(this);
		}
	}




}
