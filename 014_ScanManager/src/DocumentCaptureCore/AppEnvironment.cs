/*
 * Decides per process whether the application runs in premium mode and caches the answer in two
 * static flags. Verify reads an INI identity file under the common application data folder. It
 * derives a 40-character HMAC-SHA1 hex key from a fixed key string and a per-install user GUID,
 * and sets premium when the stored Id matches that key. When given a device whose driver name is
 * in PModels, it also writes the key as Id and saves the file. If the file check leaves premium
 * off, the public key token of a DLL beside the executable is compared with a fixed token.
 * Failures are swallowed, and verification is still marked done.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;
using ScanManager;
using System.Reflection;
using IdentityProvidor;

namespace DocumentCaptureCore
{
    public static class AppEnvironment
    {
        private static bool isPremiumMode = false;
        private static bool isVerified = false;
        private const string SectionKey = "Identity";

        public static bool IsPremiumMode
        {
            get
            {
                // The first read runs Verify(null), which skips the device check. Later reads
                // return the cached flag without touching the file again.
                if (!isVerified)
                {
                    Verify(null);
                }

                return isPremiumMode;
            }
        }

        internal static string ComputeStringHash(string s, string key)
        {
            string result;
            byte[] data = Encoding.UTF8.GetBytes(s);
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
            {
                byte[] hash = hmac.ComputeHash(data);
                // Twenty hash bytes become "AB-CD-..." from BitConverter, and are then lower-cased
                // and stripped of dashes, giving 40 hex characters.
                result = CultureInfo.InvariantCulture.TextInfo.ToLower(BitConverter.ToString(hash)).Replace("-", "");
            }
            return result;
        }

        public static void Verify(ScanManager.DeviceInfo deviceInfo)
        {
            string path = String.Empty;
            try
            {
                path = GetProductIdentityPath();
                // Clears the Hidden attribute set at the end of a previous Verify, before the file
                // is loaded and possibly saved again.
                ResetFileAttribute(path);
                IniDocument doc = new IniDocument();
                doc.Load(path);
                // May create and save a new User GUID. On a first run the stored Id therefore
                // can't match unless VerifyDevice writes it.
                string result = GetIdentityKey(path, doc);
                // A missing Id reads as an empty string, which never equals the 40-character key.
                // The comparison ignores case.
                if (string.Compare(result, doc.GetValueAsString(AppEnvironment.SectionKey, "Id", string.Empty), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // indicating our mode is paid/prime.
                    isPremiumMode = true;
                }
                // Runs even when the Id already matched, rewriting Id with the same key.
                if (deviceInfo != null)
                {
                    VerifyDevice(deviceInfo, path, doc, result);
                }
                isVerified = true;
                File.SetAttributes(path, FileAttributes.Hidden);
                if (isPremiumMode) return;
            }
            catch
            {
            }

            try
            {
                VerifyComponent();
            }
            catch
            {
            }

            // Set even after failures so IsPremiumMode does not retry on every read.
            isVerified = true;
        }

        private static string GetIdentityKey(string path, IniDocument doc)
        {
            // The customer GUID is the HMAC key and the fixed string is the message, so each
            // install gets a different key.
            string id = GetCustomerId(path, doc);
            return ComputeStringHash(GetKeyString(), id);
        }
        private static string GetProductIdentityPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Mivolix\Document Capture\identity.config");
        }
        private static void VerifyComponent()
        {
            try
            {
                var d = new IdentityProvidor.Providor();
                // Reads the strong-name public key token from the DLL file by path. If
                // constructing Providor or loading the file fails, the empty catch leaves the mode
                // unchanged.
                var currentToken = Assembly.LoadFile(Path.Combine(ScanManager.SpecialPath.ExecutingAssemblyDirectory, "IdentityProvidor.dll")).GetName().GetPublicKeyToken();
                var launcherId = GetAuthorizedPublicKeyToken();
                if (IsMatched(currentToken, launcherId))
                {
                    // indicating our mode is paid/prime.
                    isPremiumMode = true;
                }
            }
            catch
            {
            }
        }
        private static bool IsMatched(byte[] data2, byte[] pkt)
        {
            // A length mismatch gives false. Otherwise every byte is ANDed in, without stopping
            // early. Example: {1,2} against {1,3} gives true, then true, then false.
            bool result = data2.Length == pkt.Length;
            if (data2.Length == pkt.Length)
            {
                for (int i = 0; i < data2.Length; ++i)
                {
                    result &= (data2[i] == pkt[i]);
                }
            }
            return result;
        }
        private static byte[] GetAuthorizedPublicKeyToken()
        {
            return new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        }
        private static void VerifyDevice(ScanManager.DeviceInfo di, string path, IniDocument doc, string result)
        {
            // A null DriverInfo throws here and is caught in Verify.
            string deviceName = di.DriverInfo.Name;
            if (!String.IsNullOrEmpty(deviceName))
            {
                // Whole-name match ignoring case; a driver name that only contains a listed model
                // does not match.
                string pmodel = PModels.FirstOrDefault((device) => String.Compare(device, deviceName, StringComparison.OrdinalIgnoreCase) == 0);
                if (!string.IsNullOrEmpty(pmodel))
                {
                    doc.SetValueAsString(AppEnvironment.SectionKey, "Id", result);
                    isPremiumMode = true;
                    doc.Save(path);
                }
            }
        }
        static void ResetFileAttribute(string path)
        {
            try
            {
                // A missing file is left for Load to handle, and errors from changing attributes
                // are ignored.
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                }
            }
            catch { }
        }

        static string GetCustomerId(string path, IniDocument doc)
        {
            string customerId = doc.GetValueAsString(AppEnvironment.SectionKey, "User", string.Empty);
            if (string.IsNullOrEmpty(customerId))
            {
                // Saving the GUID keeps the key stable across runs. If the save fails, the next
                // run generates a different GUID and therefore a different key.
                customerId = Guid.NewGuid().ToString();
                doc.SetValueAsString(AppEnvironment.SectionKey, "User", customerId);
                try
                {
                    doc.Save(path);
                }
                catch { }
            }
            return customerId;
        }
        internal static string GetKeyString()
        {
            return "IDENTITY_KEY_PLACEHOLDER";
        }
        /// <summary>
        /// Driver names that VerifyDevice accepts for writing the Id.
        /// </summary>
        static string[] PModels =
        {
            "MIVOLIX DS-5500/6500/7500",
            "MIVOLIX DS-50000/60000/70000",
            "MIVOLIX DS-860",
            "MIVOLIX DS-760/860",
            "MIVOLIX DS-780N"
        };
    }
}
