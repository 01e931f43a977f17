/*
 * Keeps a scanner profile as a raw JSON string in CustomDSData, stored in a companion .ssf file,
 * together with a reset flag kept in an INI file. Loading reads ExtProfilePath and ResetParam from
 * the Advanced section and then pulls the JSON from the profile file. Save writes both back,
 * naming the profile after the INI file. Two readers pick the paper size and the image type out of
 * the JSON, and DeleteSetting removes the profile file.
 */
using System;
using System.Text;
using LitJson;
using System.IO;

using DocumentCaptureCore;

namespace ScanManager
{
    /// <summary>
    /// Scan setting class
    /// </summary>
    public class ScanSetting
    {
         #region Constants
        /// <summary>
        /// Raw JSON profile text; null until it is loaded or assigned.
        /// </summary>
        private string customDSData;
        private const string GeneralKey = "General";
        private const string AdvancedKey = "Advanced";

        private const int BWThresholdValue = 110;

        private const int SettingVersion = 2;
        private const string Save2Key = "Save2";
		#endregion	// Constants

		/// <summary>
		/// Profile path as stored in the INI; a bare file name is resolved against the INI file's
		/// folder.
		/// </summary>
		protected string ExtProfilePath { get; set; }

		public string CustomDSData
		{
			get
			{
				return customDSData;
			}
			set 
			{ 
				customDSData = value;
				// Any assignment clears NeedReset, so code that needs a specific flag must set
				// NeedReset after CustomDSData.
				NeedReset = false;
			}
		}

        public int GetDocumentSizeInCustomDSData()
        {
            
            // No profile data gives 0.
            if (string.IsNullOrEmpty(customDSData))
            {
                return 0;
            }
            int size = 0;
            // Parsing is outside the try, so malformed JSON escapes the method; only the lookups
            // below are guarded.
            JsonData json = JsonMapper.ToObject(customDSData);
            try
            {
                // Reads ESDocPaperSize.int. If a later lookup throws, the value already read is
                // kept: paper size 5 with no readable preview order returns 5.
                JsonData jsDocSize = json["ESDocPaperSize"]["int"];
                if (jsDocSize.IsInt)
                {
                    size = (int)jsDocSize;
                }
                // A non-empty previewOrder array in the first ESPreviewInfo entry replaces the
                // paper size with 0.
                JsonData jsDoc = json["ESPreviewInfo"][0]["previewOrder"]["array_str"];
                if (jsDoc?.IsArray == true && jsDoc.Count > 0)
                {
                    size = 0;
                }
            }
            catch (Exception)
            {

            }

            return size;
        }

        public int GetImageTypeInCustomDSData()
        {
            if (string.IsNullOrEmpty(customDSData))
            {
                return 0;
            }
            int imgType = 0;
            JsonData json = JsonMapper.ToObject(customDSData);
            try
            {
                // Returns ESDocImageType.int, or 0 when the key is absent, is not an int, or a
                // lookup throws.
                JsonData jsImgType = json["ESDocImageType"]["int"];
                if (jsImgType.IsInt)
                {
                    imgType = (int)jsImgType;
                }
            }
            catch (Exception)
            {

            }

            return imgType;
        }

        /// <summary>
        ///  Need reset custum data?
        /// </summary>
        public bool NeedReset { get; set; }

        /// <summary>
        /// Need Raw(Not enhancemented) image?
        /// </summary>
        //note: This property is not saved in preset file, only used during this time runing.
        public bool NeedRawImage { get; set; }

        /// <summary>
        /// Unique key
        /// </summary>
        public Guid Uid { get; set; } = Guid.Empty;

        /// <summary>
        /// Setting name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        #region Constructors
        /// <summary>
        /// Creates a new instance with default values.
        /// </summary>
        public ScanSetting()
        {
        }

        /// <summary>
        /// Construct from fixed setting to avoid saving to a file
        /// </summary>
        /// <param name="setting">A setting</param>
        public ScanSetting(ScanSetting setting)
        {
            // Only the profile and the flag are copied; Uid, Name, NeedRawImage and ExtProfilePath
            // keep their defaults. NeedReset is assigned after CustomDSData because the setter
            // clears it.
            CustomDSData = setting.CustomDSData;
            NeedReset = setting.NeedReset;
        }

        /// <summary>
        /// Creates a new instance from an fileName.
        /// </summary>
        /// <param name="file"></param>
        public ScanSetting(string file)
        {
            var doc = new IniDocument();
            doc.Load(file);

            ExtProfilePath = doc.GetValueAsString(AdvancedKey, "ExtProfilePath", string.Empty);
            if (!string.IsNullOrEmpty(ExtProfilePath))
            {
                var path = ExtProfilePath;
                // For example, INI "C:\p\a.ini" with ExtProfilePath "a.ssf" loads "C:\p\a.ssf"; a
                // path that includes a folder is used as is.
                if (string.IsNullOrEmpty(Path.GetDirectoryName(ExtProfilePath)))
                {
                    path = Path.Combine(Path.GetDirectoryName(file), ExtProfilePath);
                }
                LoadCustomDSData(path);
            }
            // Set after LoadCustomDSData, whose setter cleared it; a missing key counts as 1, so
            // the flag defaults to true.
            NeedReset = doc.GetValueAsInt(AdvancedKey, "ResetParam", 1) == 1;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Save file
        /// </summary>
        /// <param name="file">to be saved file name</param>
        public void Save(string file)
        {
            // The document starts unloaded, so only the two Advanced keys set here go into it.
            var doc = new IniDocument();

            // Stored as a bare name, for example "scan1.ssf" for "C:\p\scan1.ini", so the
            // constructor finds it beside the INI file.
            ExtProfilePath = Path.GetFileNameWithoutExtension(file) + ".ssf";
            doc.SetValueAsString(AdvancedKey, "ExtProfilePath", ExtProfilePath);
            SaveCustomDSData(doc, Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".ssf"));
            doc.SetValueAsInt(AdvancedKey, "ResetParam", NeedReset ? 1 : 0);
            doc.Save(file);
        }



        /// <summary>
        /// Load profile file
        /// </summary>
        /// <param name="profilePath"></param>
        public void LoadCustomDSData(string profilePath)
        {
            try
            {
                // A missing profile leaves CustomDSData and NeedReset untouched; IOException read
                // errors are swallowed as well.
                if (!File.Exists(profilePath))
                {
                    return;
                }
                // The byte order mark is honoured, so the UTF-16 file written by SaveCustomDSData
                // reads back correctly; a file without one is read with Encoding.Default.
                using (var reader = new StreamReader(profilePath, Encoding.Default, true))
                {
                    CustomDSData = reader.ReadToEnd();
                }
            }
            catch (System.IO.IOException)
            {
            }
        }

        /// <summary>
        /// Save extend setting
        /// </summary>
        /// <param name="scanSettingDoc"></param>
        /// <param name="profilePath"></param>
        private void SaveCustomDSData(IniDocument scanSettingDoc, string profilePath)
        {
            // Nothing is written for null or empty data, so any existing profile file is left
            // unchanged.
            if (string.IsNullOrEmpty(CustomDSData))
            {
                return;
            }
            try
            {
                // UTF-16 with a byte order mark, which LoadCustomDSData detects.
                var encode = Encoding.Unicode;
                // The false argument overwrites the file instead of appending to it.
                using (var writer = new StreamWriter(profilePath, false, encode))
                {
                    writer.Write(CustomDSData);
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch
            {
                //Do nothing...
            }
        }

        /// <summary>
        /// Delete related file
        /// </summary>
        /// <param name="basePath">file path</param>
        public void DeleteSetting(string basePath)
        {
            // Uses the ExtProfilePath set by the file constructor or by Save; when it is empty
            // nothing is deleted. Errors from File.Delete propagate to the caller.
            if (!string.IsNullOrEmpty(ExtProfilePath))
            {
                var path = ExtProfilePath;
                if (string.IsNullOrEmpty(Path.GetDirectoryName(path)))
                {
                    path = Path.Combine(Path.GetDirectoryName(basePath), ExtProfilePath);
                }

                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }
        #endregion
    }
}
