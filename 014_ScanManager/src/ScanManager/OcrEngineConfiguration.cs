/*
 * Holds process-wide flags saying whether the device supports external OCR and whether an OCR
 * add-in DLL is usable. It also offers static registry checks for installed OCR software.
 * SetupOcrEngineConfiguration sets both flags from a DeviceInfo. The add-in flag is true only when
 * OCR is supported and the DLL beside the executing assembly carries the expected public key
 * token. VerifyOcrAddon repeats the DLL check later, and each check treats exceptions as "not
 * available".
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace ScanManager
{
    /// <summary>
    /// OCR関連の設定
    /// </summary>
    public sealed class OcrEngineConfiguration
    {
        private const string REGISTRY_KEY_NAME_OCR_PRO = "SOFTWARE\\MIVOLIX\\Mivolix Scan OCR Pro";
        private const string REGISTRY_KEY_NAME_OCR_COMPONENT = "SOFTWARE\\MIVOLIX\\Mivolix Scan OCR";
        private const string INSTALL_FOLDER = "InstallFolder";
        private const string OCR_INSTALL_PATH = "InstallPath";

        /// <summary>
        /// A single shared instance is created when the type initializes. Both flags stay false
        /// until SetupOcrEngineConfiguration runs.
        /// </summary>
        private static OcrEngineConfiguration instance = new OcrEngineConfiguration();
        public static OcrEngineConfiguration Instance
        {
            get { return instance; }
        }

        public bool IsNuanceOcrSupported { get; private set; }

        public bool IsNuanceOfficeSupported { get; private set; }

        /// <summary>
        /// OCRのアクティベーション状態を取得します。
        /// </summary>
        public void SetupOcrEngineConfiguration(DeviceInfo info)
        {
            try
            {
                IsNuanceOcrSupported = info.IsSupportExternalOCR;
                // The && short-circuits, so the DLL is never loaded when OCR is unsupported. If
                // info is null, the exception is swallowed before either flag changes.
                IsNuanceOfficeSupported = IsNuanceOcrSupported && IsOcrActivationAvailable();
            }
            catch (Exception)
            {
            }
        }

        private bool IsOcrActivationAvailable()
        {
            try
            {
                return VerifyComponent();
            }
            catch
            {
            }

            return false;
        }

        private static bool IsMatched(byte[] data2, byte[] pkt)
        {
            // Arrays of different lengths return false without comparing bytes. Equal lengths
            // compare every byte rather than stopping at the first difference.
            bool isMatch = data2.Length == pkt.Length;
            if (data2.Length == pkt.Length)
            {
                for (int i = 0; i < data2.Length; ++i)
                {
                    isMatch &= (data2[i] == pkt[i]);
                }
            }

            return isMatch;
        }

        private static byte[] GetAuthorizedPublicKeyToken()
        {
            return new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        }

        /// <summary>
        /// OCRアドインコンポーネントの検証
        /// </summary>
        private static bool VerifyComponent()
        {
            try
            {
                string fullPathFileName = Path.Combine(SpecialPath.ExecutingAssemblyDirectory, "NuOfficeAddon.dll");
                if (File.Exists(fullPathFileName))
                {
                    // Assembly.LoadFile loads the DLL into the process just to read its name. A
                    // load failure or any other exception is caught below and gives false.
                    byte[] publicKeyToken = Assembly.LoadFile(fullPathFileName).GetName().GetPublicKeyToken();
                    byte[] pkt = GetAuthorizedPublicKeyToken();
                    if (IsMatched(publicKeyToken, pkt))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public void VerifyOcrAddon()
        {
            try
            {
                // When OCR is unsupported, the add-in flag keeps its current value instead of
                // being cleared.
                if (IsNuanceOcrSupported)
                {
                    IsNuanceOfficeSupported = IsNuanceOcrSupported && VerifyComponent();
                }
            }
            catch (Exception)
            {
            }
        }

        public static bool IsExternalOCRInstalled()
        {
            bool installed = false;
            try
            {
                using (RegistryKey oSectionKey = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY_NAME_OCR_PRO))
                {
                    if (oSectionKey != null)
                    {
                        // A missing value becomes null, and Directory.Exists(null) returns false.
                        // A value that is not a string throws on the cast, is caught, and leaves
                        // installed false.
                        installed = Directory.Exists((string)oSectionKey.GetValue(INSTALL_FOLDER));
                    }
                }
            }
            catch (Exception)
            {
            }
            return installed;
        }

        public static bool IsOCRComponentInstalled()
        {
            bool installed = false;
            try
            {
                using (RegistryKey oSectionKey = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY_NAME_OCR_COMPONENT))
                {
                    if (oSectionKey != null)
                    {
                        // Same check as IsExternalOCRInstalled, against the second registry key
                        // and its install-path value.
                        installed = Directory.Exists((string)oSectionKey.GetValue(OCR_INSTALL_PATH));
                    }
                }
            }
            catch (Exception)
            {
            }
            return installed;
        }
    }
}
