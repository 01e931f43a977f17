// Stand-in for the automatic photo enhancement (APF) engine, the vendor's native PicClr.dll and
// PICSDK3W32.dll, which cannot be had. It corrects nothing: no photo is reported as one it could
// correct, and an image asked for is handed on as it is, copied to the path the caller gives.
using System;
using System.IO;

namespace EPPlus.Data
{
    public class ApfManager : IDisposable
    {
        /// <summary>補正モードの値（テンプレートの apfInfo.mode と比べる）</summary>
        public static class ApfModeValue
        {
            public const TemplateApfInfo.ModeEnum MODE_OFF = TemplateApfInfo.ModeEnum.off;
        }

        private readonly string _filePath;

        public ApfManager(string filePath, TemplateApfInfo apfInfo)
        {
            _filePath = filePath;
        }

        /// <summary>補正の対象にできる画像か</summary>
        public static bool IsApfApplicable(string filePath)
        {
            return false;
        }

        /// <summary>元の画像が読めるか</summary>
        public bool IsValid
        {
            get { return File.Exists(_filePath); }
        }

        /// <summary>作った画像が縮小済みか（縮小しないので常に false）</summary>
        public bool IsApplyReducedImageFile
        {
            get { return false; }
        }

        public bool CreateApfImageFileForUI(string dstFilePath, int decodeRecommendedWidth)
        {
            return CopyImage(dstFilePath);
        }

        public bool CreateApfImageFileForPrint(string dstFilePath, int decodeRecommendedWidth)
        {
            return CopyImage(dstFilePath);
        }

        private bool CopyImage(string dstFilePath)
        {
            try
            {
                File.Copy(_filePath, dstFilePath, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
