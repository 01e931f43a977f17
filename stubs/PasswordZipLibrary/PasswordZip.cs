// Stand-in for PasswordZipLibrary (outside library, not served by a registry), over DotNetZip.
// Packs a file into a password-protected zip and extracts one. The original library's password
// is not known, so archives made by it do not open here, and the other way round.
using Ionic.Zip;

namespace PasswordZipLibrary
{
    public static class PasswordZip
    {
        private const string Password = "PasswordZipLibrary";

        /// <summary>Writes filePath alone, at the archive's root, to a new archive at zipPath.</summary>
        public static void Save(string filePath, string zipPath)
        {
            using (var zip = new ZipFile())
            {
                zip.Password = Password;
                zip.AddFile(filePath, "");
                zip.Save(zipPath);
            }
        }

        /// <summary>Extracts every entry of zipPath into dirPath, overwriting files there.</summary>
        public static void ExtractAll(string zipPath, string dirPath)
        {
            using (var zip = ZipFile.Read(zipPath))
            {
                zip.Password = Password;
                zip.ExtractAll(dirPath, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
