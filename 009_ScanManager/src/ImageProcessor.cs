/*
 * Drives an external ImageProcessProvider.exe for four jobs on scanned images: general processing,
 * stitching two images, cropping, and text enhancement. Each public Process method fills a fresh
 * IniDocument through its matching Set...Param helper, which also creates the temp output
 * directory and records it as OUTPUT. The ini is then saved, the provider is run on it through
 * /SettingFile, and the ini is deleted once the process exits. The provider's exit code is
 * returned unchanged, and the output directory is scanned for result files only when that code is
 * at most IMAGE_PROCESS_RESULT_DOCUMENT. The model id given to the constructor is written into
 * every job and also selects the model's .dti parameter file.
 */
using ScanManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;

namespace ScanManager
{
    class ImageProcessor
    {
        /// <summary>
        /// The requested image kind. GetImageTypeString turns it into the IMG_TYPE value, and
        /// TYPE_NOT_SUPPORT is written as DOCUMENT.
        /// </summary>
        public enum IMAGE_TYPE
        {
            TYPE_AUTO = 0,
            TYPE_DOCUMENT,
            TYPE_PHOTO,
            TYPE_NOT_SUPPORT,
        }


        /// <summary>
        /// Provider exit codes. Every Process method treats 1 and 2 as success, and also 0 or any
        /// negative code, because the test is &lt;= 2. Codes 10 and 11 are above that bound, so no
        /// output is collected for them.
        /// </summary>
        public const int IMAGE_PROCESS_RESULT_PHOTO = 1;
        public const int IMAGE_PROCESS_RESULT_DOCUMENT = 2;
        public const int IMAGE_PROCESS_RESULT_MEM_ERROR = 10;
        public const int IMAGE_PROCESS_RESULT_OTHER_ERROR = 11;

        /// <summary>
        /// The exit codes as callers compare them: below EXEC_SUCCESS_WITH_ADJUST is success.
        /// </summary>
        public enum RESULT
        {
            /// <summary>
            /// Evaluates to 3, one past the largest success code. OUT_OF_MEMORY reuses 10.
            /// </summary>
            EXEC_SUCCESS_WITH_ADJUST = IMAGE_PROCESS_RESULT_DOCUMENT + 1,
            OUT_OF_MEMORY = IMAGE_PROCESS_RESULT_MEM_ERROR,
        }

        private const string STR_IMAGE_TYPE_AUTO = "AUTO";
        private const string STR_IMAGE_TYPE_PHOTO = "PHOTO";
        private const string STR_IMAGE_TYPE_DOCUMENT = "DOCUMENT";

        /// <summary>
        /// Every key below is written into the single SETTING section of the job ini that is passed
        /// to the provider.
        /// </summary>
        private const string INI_SECTION_SETTING = "SETTING";
        private const string INI_VALUE_INPUT = "INPUT";
        private const string INI_VALUE_INPUT2 = "INPUT2";
        private const string INI_VALUE_ORIENTATION = "INPUT_ORIENTATION";
        private const string INI_VALUE_ORIENTATION2 = "INPUT2_ORIENTATION";
        private const string INI_VALUE_OUTPUT = "OUTPUT";
        private const string INI_VALUE_DEBUG = "DEBUG";
        private const string INI_VALUE_DTR_MODULE_PATHG = "DTR_MODULE_PATH";
        private const string INI_VALUE_DTR_PARAM_PATH = "DTR_PARAM_PATH";
        private const string INI_VALUE_FIT_MODULE_PATH = "FIT_MODULE_PATH";
        private const string INI_VALUE_MODELID = "MODELID";
        private const string INI_VALUE_FILE_FORMAT = "FILE_FORMAT";
        private const string INI_VALUE_PHOTO_CROP = "PHOTO_CROP";
        private const string INI_VALUE_PHOTO_AUTOENHANCE = "PHOTO_AUTOENHANCE";
        private const string INI_VALUE_DOCUMENT_ENHANC = "DOCUMENT_ENHANCE";
        private const string INI_VALUE_PHOTO_REDEYE = "PHOTO_REDEYE ";
        private const string INI_VALUE_PHOTO_COLORRESTORATION = "PHOTO_COLORRESTORATION";
        private const string INI_VALUE_IMG_TYPE = "IMG_TYPE";
        private const string INI_VALUE_STITCH = "STITCH";

        /// <summary>
        /// Keys written only by SetCropParam.
        /// </summary>
        private const string INI_VALUE_CROP = "CROP";
        private const string INI_VALUE_CROP_RECT_LEFT = "CROP_RECT_LEFT";
        private const string INI_VALUE_CROP_RECT_TOP = "CROP_RECT_TOP";
        private const string INI_VALUE_CROP_RECT_RIGHT = "CROP_RECT_RIGHT";
        private const string INI_VALUE_CROP_RECT_BOTTOM = "CROP_RECT_BOTTOM";
        private const string INI_VALUE_CROP_SIZE_H = "CROP_SIZE_H";
        private const string INI_VALUE_CROP_SIZE_W = "CROP_SIZE_W";
        private const string INI_VALUE_CROP_ANGLE = "CROP_ANGLE";
        private const string INI_VALUE_RESIZE_DOCUMENT = "RESIZE_DOCUMENT";

        /// <summary>
        /// Keys written only by SetTextEnhanceParam, apart from the shared IMG_TYPE and module
        /// paths.
        /// </summary>
        private const string INI_VALUE_TEXT_ENHANCE = "TEXT_ENHANCE";
        private const string INI_VALUE_DDE_ID = "DDE_ID";
        private const string INI_VALUE_DDE_MODULE_PATH = "DDE_MODULE_PATH";
        private const string INI_VALUE_IMAGEFILTER_MODULE_PATH = "IMAGEFILTER_MODULE_PATH";
        private const string INI_VALUE_TEXT_ENHANCE_ADVANCED = "TEXT_ENHANCE_ADVANCED";


        /// <summary>
        /// Set once in the constructor. It is written as MODELID into every job and is the source
        /// of ESHexModelId.
        /// </summary>
        private int ModelId;

        public ImageProcessor(int modelId)
        {
            ModelId = modelId;
        }

        /// <summary>
        /// Formats the model id as ES followed by at least four upper-case hex digits: 300 gives
        /// ES012C and 0x1A gives ES001A. Ids above 0xFFFF produce more digits.
        /// </summary>
        private string ESHexModelId { get { 
                string ES_HEX = String.Format("ES{0:X4}", ModelId);
                return ES_HEX;
            } }
        /// <summary>
        /// Fixed plug-in locations under the core directory. Each Set...Param method writes these
        /// paths wrapped in double quotes, while INPUT and OUTPUT are written bare.
        /// </summary>
        private string DtrModulePath { get { return Path.Combine(SpecialPath.GetMivolixScan2CoreDir(), @"Plugins\esdtr2.dll"); } }
        /// <summary>
        /// For model 300 this resolves to &lt;data dir&gt;\Models\ES012C\ES012C.dti, so each model
        /// has its own parameter folder.
        /// </summary>
        private string DtrParamPath { get { return Path.Combine(SpecialPath.GetMivolixScan2DataDir(), "Models", ESHexModelId + Path.DirectorySeparatorChar, ESHexModelId + ".dti"); } }
        private string FitModulePath { get { return Path.Combine(SpecialPath.GetMivolixScan2CoreDir(), @"Plugins\esfit.dll"); } }
        private string DDEModulePath { get { return Path.Combine(SpecialPath.GetMivolixScan2CoreDir(),@"Plugins\esdde6.dll");  } }
        private string ImageFilterModulePath { get { return Path.Combine(SpecialPath.GetMivolixScan2CoreDir(), @"Plugins\esimfl6.dll"); } }
        
        /// <summary>
        /// Fills doc for the general job: the input file, module paths, PNG output, and the photo
        /// options as flags. PHOTO_AUTOENHANCE is 2 when enhancement is requested and 1 otherwise,
        /// never 0, while DOCUMENT_ENHANCE is always 1. Returns the same temp directory it passes
        /// out; callers use it both to collect results and to name the ini.
        /// </summary>
        private string SetEnhanceParams(string srcImage, IniDocument doc, IMAGE_TYPE eType, bool ProcessCrop, bool ProcessEnhance, bool ProcessColorRestoration, bool ProcessRedEye, out string outDirPath)
        {
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_INPUT, srcImage);
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_DTR_MODULE_PATHG, "\""+DtrModulePath+"\"");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_DTR_PARAM_PATH, "\"" + DtrParamPath + "\"");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_FIT_MODULE_PATH, "\"" + FitModulePath + "\"");
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_MODELID, ModelId);
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_FILE_FORMAT, "PNG");
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_PHOTO_CROP, ProcessCrop ? 1 : 0);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_PHOTO_AUTOENHANCE, ProcessEnhance ? 2 : 1);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_DOCUMENT_ENHANC, 1);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_PHOTO_REDEYE, ProcessRedEye?1:0);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_PHOTO_COLORRESTORATION, ProcessColorRestoration?1:0);
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_IMG_TYPE, GetImageTypeString(eType));
            // RESIZE_DOCUMENT is written only for AUTO and DOCUMENT. For PHOTO or TYPE_NOT_SUPPORT
            // the key is left out entirely rather than set to 0.
            if (eType == IMAGE_TYPE.TYPE_AUTO || eType == IMAGE_TYPE.TYPE_DOCUMENT)
            {
                doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_RESIZE_DOCUMENT, 1);
            }
            // Callers treat every file found in this directory as output of this job, so it must
            // not hold files from another run.
            outDirPath = ProjectUtility.GetTempDirName();
            if (!Directory.Exists(outDirPath))
            {
                Directory.CreateDirectory(outDirPath);
            }
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_OUTPUT, outDirPath);
            return outDirPath;
        }

        /// <summary>
        /// Stitch job: two inputs, each with its own orientation value, and STITCH set to 2 for
        /// vertical or 1 otherwise. No crop or enhancement keys are written into this ini.
        /// </summary>
        private string SetStichParams(string srcImage1, string srcImage2, int Orientation1, int Orientation2, IMAGE_TYPE eType, bool IsVertical, IniDocument doc, out string outDirPath)
        {
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_INPUT, srcImage1);
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_INPUT2, srcImage2);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_ORIENTATION, Orientation1);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_ORIENTATION2, Orientation2);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_STITCH, IsVertical ? 2 : 1);
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_IMG_TYPE, GetImageTypeString(eType));
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_FILE_FORMAT, "PNG");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_DTR_MODULE_PATHG, "\"" + DtrModulePath + "\"");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_DTR_PARAM_PATH, "\"" + DtrParamPath + "\"");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_FIT_MODULE_PATH, "\"" + FitModulePath + "\"");
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_MODELID, ModelId);
            outDirPath = ProjectUtility.GetTempDirName();
            if (!Directory.Exists(outDirPath))
            {
                Directory.CreateDirectory(outDirPath);
            }
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_OUTPUT, outDirPath);
            return outDirPath;
        }

        /// <summary>
        /// Crop job. The int casts truncate the rectangle edges toward zero, so a Left of 10.7
        /// becomes 10. The full image size goes into CROP_SIZE_W and CROP_SIZE_H.
        /// </summary>
        private string SetCropParam(string img, Rect cropAreaRect, int actualImageWidth, int actualImageHeight, double angle, IMAGE_TYPE eType, IniDocument doc, out string outDirPath)
        {
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_INPUT, img);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_CROP, 1);
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_FILE_FORMAT, "PNG");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_IMG_TYPE, GetImageTypeString(eType));
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_CROP_RECT_LEFT, (int)cropAreaRect.Left);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_CROP_RECT_TOP, (int)cropAreaRect.Top);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_CROP_RECT_RIGHT, (int)cropAreaRect.Right);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_CROP_RECT_BOTTOM, (int)cropAreaRect.Bottom);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_CROP_SIZE_H, actualImageHeight);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_CROP_SIZE_W, actualImageWidth);
            // The angle is sent in tenths, rounded half to even: 2.25 becomes 22.5 and then 22,
            // and -1.75 becomes -17.5 and then -18.
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_CROP_ANGLE, (int)Math.Round(angle*10.0, 0, MidpointRounding.ToEven));
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_DTR_MODULE_PATHG, "\"" + DtrModulePath + "\"");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_DTR_PARAM_PATH, "\"" + DtrParamPath + "\"");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_FIT_MODULE_PATH, "\"" + FitModulePath + "\"");
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_MODELID, ModelId);
            outDirPath = ProjectUtility.GetTempDirName();
            if (!Directory.Exists(outDirPath))
            {
                Directory.CreateDirectory(outDirPath);
            }
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_OUTPUT, outDirPath);
            return outDirPath;
        }
        
        /// <summary>
        /// Text-enhance job. IMG_TYPE is always DOCUMENT. Besides the usual DTR and FIT paths, it
        /// adds the DDE and image-filter module paths, plus the DDE id and advanced level exactly
        /// as given.
        /// </summary>
        private string SetTextEnhanceParam(string img, int DDEID, int textEnhanceAdvanced, IniDocument doc, out string outDirPath)
        {
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_INPUT, img);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_TEXT_ENHANCE, 1);
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_FILE_FORMAT, "PNG");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_IMG_TYPE, STR_IMAGE_TYPE_DOCUMENT);
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_DDE_MODULE_PATH, "\"" + DDEModulePath + "\"");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_IMAGEFILTER_MODULE_PATH, "\"" + ImageFilterModulePath + "\"");
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_DDE_ID, DDEID);
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_TEXT_ENHANCE_ADVANCED, textEnhanceAdvanced);
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_DTR_MODULE_PATHG, "\"" + DtrModulePath + "\"");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_DTR_PARAM_PATH, "\"" + DtrParamPath + "\"");
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_FIT_MODULE_PATH, "\"" + FitModulePath + "\"");
            doc.SetValueAsInt(INI_SECTION_SETTING, INI_VALUE_MODELID, ModelId);

            outDirPath = ProjectUtility.GetTempDirName();
            if (!Directory.Exists(outDirPath))
            {
                Directory.CreateDirectory(outDirPath);
            }
            doc.SetValueAsString(INI_SECTION_SETTING, INI_VALUE_OUTPUT, outDirPath);
            return outDirPath;
        }
        /// <summary>
        /// The provider executable is expected in the same folder as the running assembly.
        /// </summary>
        private static string GetProviderPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar+"ImageProcessProvider.exe";
        }

        /// <summary>
        /// Runs the provider synchronously with /SettingFile pointing at the ini and no window,
        /// blocking the calling thread until it exits. The ini is deleted after exit and before the
        /// exit code is returned, so each saved job file is consumed by one run. The output
        /// directory is left in place for the caller.
        /// </summary>
        private int RunImageProcessProvider(string iniPath)
        {
            ProcessStartInfo stProcessStartInfo = new ProcessStartInfo(GetProviderPath(), " /SettingFile \"" + iniPath + "\"");
            stProcessStartInfo.UseShellExecute = false;
            stProcessStartInfo.CreateNoWindow = true;
            using (Process process = Process.Start(stProcessStartInfo))
            {
                process.WaitForExit();
                File.Delete(iniPath);
                return process.ExitCode;
            }
        }

        /// <summary>
        /// TYPE_NOT_SUPPORT, and any value cast into the enum outside its named members, falls to
        /// the default and is sent as DOCUMENT.
        /// </summary>
        private string GetImageTypeString(IMAGE_TYPE eType)
        {
            switch (eType)
            {
                case IMAGE_TYPE.TYPE_AUTO:
                    return STR_IMAGE_TYPE_AUTO;
                case IMAGE_TYPE.TYPE_PHOTO:
                    return STR_IMAGE_TYPE_PHOTO;
                case IMAGE_TYPE.TYPE_DOCUMENT:
                    return STR_IMAGE_TYPE_DOCUMENT;
                default:
                    return STR_IMAGE_TYPE_DOCUMENT;
            }
        }

        /// <summary>
        /// Runs the general job and returns the provider exit code. On success, infos gets one
        /// entry per result file; otherwise it stays an empty list, never null.
        /// </summary>
        public int ProcessImage(string srcImage, IMAGE_TYPE eType, bool ProcessCrop, bool ProcessPhotoEnhance, bool ProcessColorRestoration, bool ProcessRedEye, out List<PROCESS_FILE_INFO> infos)
        {
            infos = new List<PROCESS_FILE_INFO>();
            IniDocument doc = new IniDocument();
            doc.SetValueAsString("SETTING", INI_VALUE_IMG_TYPE, GetImageTypeString(eType));
            string outputPath;
            string iniSaveDir = SetEnhanceParams(srcImage, doc, eType, ProcessCrop, ProcessPhotoEnhance, ProcessColorRestoration, ProcessRedEye, out outputPath);
            // If the temp directory path is rooted, Path.Combine discards the source image's
            // directory and the ini becomes <output dir>.ini beside the output folder. Only a
            // relative name places it next to the source image.
            string iniPath = Path.Combine(Path.GetDirectoryName(srcImage), iniSaveDir+ ".ini");
            doc.Save(iniPath);
            int processResult = RunImageProcessProvider(iniPath);
            // Exit codes 1 and 2, and anything smaller, count as success. Codes 10, 11 or any
            // other larger value skip collection and are only passed back.
            if (processResult <= IMAGE_PROCESS_RESULT_DOCUMENT)
            {
                List<string> outFileList = new List<string>(Directory.GetFiles(outputPath, "*", SearchOption.TopDirectoryOnly));
                // The unanchored patterns drop any path containing _o or .log. This removes the
                // log and each _o companion, leaving only processed images.
                foreach (var outFile in outFileList.Where(x=> !Regex.IsMatch(x, ".*_o") && !Regex.IsMatch(x, ".*[.]log")))
                {
                    PROCESS_FILE_INFO info = new PROCESS_FILE_INFO();
                    info.ModelID = ModelId;
                    info.ProcessedImage = outFile;
                    // An original is attached only when a file named exactly <processed path>_o
                    // exists. Otherwise OriginalImage keeps whatever the new object started with.
                    if (File.Exists(outFile + "_o"))
                    {
                        info.OriginalImage = outFile + "_o";
                    }
                    infos.Add(info);
                }
            }
            return processResult;
        }

        /// <summary>
        /// Stitches two images into one. stichedImage is set only when the exit code is a success
        /// and exactly one image remains after filtering. Zero or several results leave it empty,
        /// so callers must check both the return value and the string.
        /// </summary>
        public int ProcessStich(string img1, string img2, int Orientation1, int Orientation2, bool IsVertical, IMAGE_TYPE eType, out string stichedImage)
        {
            stichedImage = string.Empty;
            IniDocument doc = new IniDocument();
            string outputPath;
            string iniSaveDir = SetStichParams(img1, img2, Orientation1, Orientation2, eType, IsVertical, doc, out outputPath);
            // Same ini placement rule as ProcessImage, based on the first image's directory.
            string iniPath = Path.Combine(Path.GetDirectoryName(img1), iniSaveDir + ".ini");
            doc.Save(iniPath);
            
            int processResult = RunImageProcessProvider(iniPath);
            if (processResult <= IMAGE_PROCESS_RESULT_DOCUMENT)
            {
                string[] outFiles = Directory.GetFiles(outputPath, "*", SearchOption.TopDirectoryOnly);
                string[] validImageFile = outFiles.Where(x => !Regex.IsMatch(x, ".*_o") && !Regex.IsMatch(x, ".*[.]log")).ToArray();
                if (validImageFile.Length == 1)
                {
                    stichedImage = validImageFile[0];
                }
            }
            return processResult;
        }

        /// <summary>
        /// Crops and rotates one image. croppedImage follows the same rule as ProcessStich: it is
        /// set only for a success code with exactly one surviving file.
        /// </summary>
        public int ProcessCrop(string img, Rect cropAreaRect, int actualImageWidth, int actualImageHeight, double angle, IMAGE_TYPE type, out string croppedImage)
        {
            croppedImage = string.Empty;
            IniDocument doc = new IniDocument();
            string outputPath;
            string iniSaveDir = SetCropParam(img, cropAreaRect, actualImageWidth, actualImageHeight, angle, type, doc, out outputPath);
            string iniPath = Path.Combine(Path.GetDirectoryName(img), iniSaveDir + ".ini");
            doc.Save(iniPath);

            int processResult = RunImageProcessProvider(iniPath);
            if (processResult <= IMAGE_PROCESS_RESULT_DOCUMENT)
            {
                string[] outFiles = Directory.GetFiles(outputPath, "*", SearchOption.TopDirectoryOnly);
                string[] validImageFile = outFiles.Where(x => !Regex.IsMatch(x, ".*_o") && !Regex.IsMatch(x, ".*[.]log")).ToArray();
                if (validImageFile.Length == 1)
                {
                    croppedImage = validImageFile[0];
                }
            }
            return processResult;
        }


        /// <summary>
        /// Runs text enhancement on one image. enhancedImage is filled under the same success and
        /// single-file rule, and the return value is the raw exit code.
        /// </summary>
        public int ProcessTextEnahnce(string img, int DDEID, int textEnhanceAdvanced, out string enhancedImage)
        {
            enhancedImage = string.Empty;
            IniDocument doc = new IniDocument();
            string outputPath;
            string iniSaveDir = SetTextEnhanceParam(img, DDEID, textEnhanceAdvanced, doc, out outputPath);
            string iniPath = Path.Combine(Path.GetDirectoryName(img), iniSaveDir + ".ini");
            doc.Save(iniPath);

            int processResult = RunImageProcessProvider(iniPath);
            if (processResult <= IMAGE_PROCESS_RESULT_DOCUMENT)
            {
                string[] outFiles = Directory.GetFiles(outputPath, "*", SearchOption.TopDirectoryOnly);
                string[] validImageFile = outFiles.Where(x => !Regex.IsMatch(x, ".*_o") && !Regex.IsMatch(x, ".*[.]log")).ToArray();
                if (validImageFile.Length == 1)
                {
                    enhancedImage = validImageFile[0];
                }
            }
            return processResult;
        }
    }
}
