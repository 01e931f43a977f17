/*
 * Holds where and how scanned images are saved: file format, target folder choice, naming scheme,
 * job separation, per-format options and a confirmation flag. Instances come from defaults, from
 * an INI file section, or as a copy of another instance. Saving writes the scalar keys to the INI
 * section first and then lets each sub-setting write its own part of the same file. GetSaveFolder
 * turns the folder choice into a path, and GetFileExtension maps a format to its extension.
 */
using System;
using LitJson;

namespace ScanManager
{
     /// <summary>
    /// Data structure regarding output of scan image data.
    /// </summary>
    public class SaveSetting
    {
		#region Constants
		/// <summary>
		/// Default INI section; FileFormatSetting stores its options under
		/// "Save.FileFormatSettings.&lt;format&gt;" beneath it.
		/// </summary>
		private const string SaveKey="Save";
		#endregion	// Constants

		#region Properties	// Properties
		/// <summary>
		/// Gets or/and Sets file format
		/// </summary>
		public SaveFormat Format { get; set; }

		/// <summary>
		/// Gets or/and Sets target folder index
		/// </summary>
		public TargetFolderIndex TargetFolderIndex { get; set; }

		/// <summary>
		/// Gets or/and Sets target folder
		/// </summary>
		public string TargetFolder { get; set; }

		/// <summary>
		/// Gets or/and Sets file naming scheme
		/// </summary>
		public FileNamingScheme FileNamingScheme { get; set; }

		/// <summary>
		/// Job separation options, loaded, saved and copied together with the rest.
		/// </summary>
		public JobSeparationSetting JobSeparationSettings { get; set; }

		/// <summary>
		/// Per-format key and value options; PDF passwords are kept encrypted inside it.
		/// </summary>
		public FileFormatSetting FileFormatSettings { get; set; }

		/// <summary>
		/// Gets or/and Sets plase confirmation setting
		/// </summary>
		public bool ShowConfirmation { get; set; }

		#endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public SaveSetting()
        {
            // Defaults are PDF into Documents, with names built from "Document", a date/time item
            // and a counter item; ShowConfirmation stays false.
            Format = SaveFormat.PDF;
            TargetFolderIndex = TargetFolderIndex.Documents;
            TargetFolder = String.Empty;
            FileNamingScheme = new FileNamingScheme();
            FileNamingScheme.Add(new FixedStringCharacterNamingItem("Document",false));
            FileNamingScheme.Add(new DateTimeCharacterNamingItem());
            FileNamingScheme.Add(new CounterCharacterNamingItem(4, 0));
            JobSeparationSettings = new JobSeparationSetting();
            FileFormatSettings = new FileFormatSetting();
        }
        // bForDocumentにかかわらずFileNamingSchemeにDocumentCounterCharacterNamingItemを格納する
        public SaveSetting(bool bForDocument)
        {
            Format = SaveFormat.PDF;
            TargetFolderIndex = TargetFolderIndex.Documents;
            TargetFolder = String.Empty;
            FileNamingScheme = new FileNamingScheme();
            // Only the fixed prefix depends on the flag: "Document" or "Image".
            if (bForDocument)
            {
                FileNamingScheme.Add(new FixedStringCharacterNamingItem("Document", false));
            }
            else
            {
                FileNamingScheme.Add(new FixedStringCharacterNamingItem("Image", false));
            }
            FileNamingScheme.Add(new DateTimeCharacterNamingItem());
            // 開始番号ずれ防止推奨対応（間にカウントアップしない命名子追加、但し複数ファイル出力形式ではカウントアップ命名子で上書きする）
            FileNamingScheme.Add(new DocumentCounterCharacterNamingItem(4, 0));
            JobSeparationSettings = new JobSeparationSetting();
            FileFormatSettings = new FileFormatSetting();
        }

        /// <summary>
        /// Get save folder
        /// </summary>
        /// <returns>save folder</returns>
        public string GetSaveFolder()
        {
            string path;

            // Documents, Pictures and Desktop map to the user's special folders. Custom and any
            // other value, including an out-of-range int read from a file, use TargetFolder, which
            // must then be non-null for Trim.
            switch (TargetFolderIndex)
            {
                case TargetFolderIndex.Documents:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    break;
                case TargetFolderIndex.Pictures:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    break;
                case TargetFolderIndex.Desktop:
                    path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    break;
                default:
                    // Surrounding spaces are removed, so "  D:\Scans " gives "D:\Scans".
                    path = TargetFolder.Trim();
                    break;
            }

            return path;
        }

		#region Constructor
		/// <summary>
		/// Constructor. Create object from file
		/// </summary>
		/// <param name="fileName">input file</param>
		public SaveSetting(string fileName)
		{
			var doc=new IniDocument();
			doc.Load(fileName);
			// The enum cast does no range check, and a missing key yields 0, which is JPEG, not
			// the PDF default of the parameterless constructor.
			Format = (SaveFormat)doc.GetValueAsInt(SaveKey, "FileFormat", 0);
			// A missing index yields 0, the Documents folder.
			TargetFolderIndex = (TargetFolderIndex)doc.GetValueAsInt(SaveKey, "TargetFolderIndex", 0);
			TargetFolder = doc.GetValueAsString(SaveKey, "TargetFolder", string.Empty);
			FileNamingScheme = new FileNamingScheme();
			// Each sub-setting reads the same file itself; this doc instance is used only for the
			// four scalar keys.
			FileNamingScheme.Load(fileName);
			JobSeparationSettings = new JobSeparationSetting();
			JobSeparationSettings.Load(fileName);
			// Per-format options come from sections named "Save.FileFormatSettings.<format>", one
			// for each SaveFormat name.
			FileFormatSettings = new FileFormatSetting(fileName, SaveKey);
			// Any non-zero stored value means true, and an absent key means false.
			ShowConfirmation=doc.GetValueAsInt(SaveKey, "ShowConfirmation", 0)!=0;
		}

		/// <summary>
		/// Constructor. Create object from file
		/// </summary>
		/// <param name="fileName">input file</param>
		public SaveSetting(string fileName, string sectionName)
		{
			var doc = new IniDocument();
			doc.Load(fileName);

			// save info
			var keyName = sectionName;
			// Reads the same keys as the single-argument constructor, from the given section
			// instead of "Save".
			Format = (SaveFormat)doc.GetValueAsInt(keyName, "FileFormat", 0);
			TargetFolderIndex = (TargetFolderIndex)doc.GetValueAsInt(keyName, "TargetFolderIndex", 0);
			TargetFolder = doc.GetValueAsString(keyName, "TargetFolder", string.Empty);
			FileNamingScheme = new FileNamingScheme();
			FileNamingScheme.Load(fileName, sectionName);
			JobSeparationSettings = new JobSeparationSetting();
			JobSeparationSettings.Load(fileName,sectionName);
			FileFormatSettings = new FileFormatSetting(fileName, sectionName);
			ShowConfirmation = doc.GetValueAsInt(keyName, "ShowConfirmation", 0) != 0;
        }


        /// <summary>
        /// Construct from fixed setting to avoid saving to a file
        /// </summary>
        /// <param name="setting">A setting</param>
        public SaveSetting(SaveSetting setting)
        {
            // Throws NullReferenceException if setting is null. FileFormatSettings is rebuilt with
            // new dictionaries, so later edits to this copy do not reach the source.
            Format = setting.Format;
            TargetFolderIndex = setting.TargetFolderIndex;
            TargetFolder = setting.TargetFolder;
            FileNamingScheme = new FileNamingScheme(setting.FileNamingScheme);
            JobSeparationSettings = new JobSeparationSetting(setting.JobSeparationSettings);
            FileFormatSettings = new FileFormatSetting(setting.FileFormatSettings);
            ShowConfirmation = setting.ShowConfirmation;
        }
		#endregion 
		#region Methods

		/// <summary>
		/// Save file.
		/// </summary>
		/// <param name="fileName">to be saved file name</param>
		public void Save(string fileName)
		{
			var doc = new IniDocument();
			doc.Load(fileName);
			doc.SetValueAsInt(SaveKey, "FileFormat", (int)Format);
			doc.SetValueAsInt(SaveKey, "TargetFolderIndex", (int)TargetFolderIndex);
			doc.SetValueAsString(SaveKey, "TargetFolder", TargetFolder);
			doc.SetValueAsInt(SaveKey, "ShowConfirmation", ShowConfirmation ? 1 : 0);
			// doc holds the file as it was loaded, before the sub-settings write to it, so it is
			// saved first; FileFormatSetting.Save then reloads the file and rewrites it with its
			// own keys added.
			doc.Save(fileName);
			FileNamingScheme.Save(fileName);
			JobSeparationSettings.Save(fileName);
			// Uses the fixed "Save" section, matching the single-argument constructor.
			FileFormatSettings.Save(fileName,SaveKey);
		}

		/// <summary>
		/// Save file.
		/// </summary>
		/// <param name="file">to be saved file name</param>
		internal void Save(string file,string section)
		{
			var doc = new IniDocument();
			doc.Load(file);
			doc.SetValueAsInt(section, "FileFormat", (int)Format);
			doc.SetValueAsInt(section, "TargetFolderIndex", (int)TargetFolderIndex);
			doc.SetValueAsString(section, "TargetFolder", TargetFolder);
			doc.SetValueAsInt(section, "ShowConfirmation", ShowConfirmation ? 1 : 0);
			doc.Save(file);
			FileNamingScheme.Save(file, section);
			JobSeparationSettings.Save(file, section);
			// Same order as Save(string): the scalar keys first, then each sub-setting into the
			// given section.
			FileFormatSettings.Save(file, section);
		}

		#endregion // Methods
		#endregion

		public static string GetFileExtension(SaveFormat format)
        {
            // TIFF and MultiTiff share ".tif"; SPDF and any unlisted value give an empty string,
            // so callers get no extension.
            switch (format)
            {
                case SaveFormat.BMP:
                    return ".bmp";
                case SaveFormat.JPEG:
                    return ".jpg";
                case SaveFormat.TIFF:
                case SaveFormat.MultiTiff:
                    return ".tif";
                case SaveFormat.PDF:
                    return ".pdf";
                case SaveFormat.PNG:
                    return ".png";
                case SaveFormat.DOCX:
                    return ".docx";
                case SaveFormat.XLSX:
                    return ".xlsx";
                case SaveFormat.PPTX:
                    return ".pptx";
                default:
                    return string.Empty;
            }
        }
    }
}
