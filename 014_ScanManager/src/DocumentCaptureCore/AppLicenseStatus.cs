/*
 * Reports whether the product is activated. It reads a serial and an activation key from an HKLM
 * registry key and hands them to native License.dll functions in the order create, initialize,
 * verify, finalize, delete. Instance is created lazily and can be replaced through its setter.
 * Reading LicenseActivationStatus reruns the whole check and stores the result in the public
 * field, while its setter only overwrites that field until the next read.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace DocumentCaptureCore
{
   public class AppLicenseStatus
    {
        /// <summary>
        /// licenseStatus holds the result of the most recent check or assignment.
        /// </summary>
        private static AppLicenseStatus _instance; public bool licenseStatus;
        public static AppLicenseStatus Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AppLicenseStatus();
                }
                return _instance;
            }

            set
            {
                _instance = value;
            }
        }

        public bool LicenseActivationStatus
        {
            // Each get queries the registry and the native library again.
            get { licenseStatus = checkLicenseStatus(); return licenseStatus; }
            set { licenseStatus = value; }
        }

        public AppLicenseStatus()
        {
            LicenseActivationStatus = checkLicenseStatus();
        }

        private const long EPCWL_ERR_NOERROR = 0;
        /// <summary>
        /// Passed as the length of both strings whatever their actual lengths.
        /// </summary>
        private const int EPCWL_ACTIVATION_KEY_SIZE = 16;

        private const int EP_TRUE = 1;
        private const int EP_FALSE = 0;


        [DllImport("License.dll")]
        private static extern int EPCWLVerifyActivationKey(IntPtr hdl, string in_pSn, int snLength, string in_pAk, int akLength);

        [DllImport("License.dll")]
        private static extern int EPCWLCreateInstance(ref IntPtr pHdl);

        [DllImport("License.dll")]
        private static extern int EPCWLInitialize(IntPtr hdl, string in_hostName);


        [DllImport("License.dll")]
        private static extern int EPCWLDeleteInstance(IntPtr hdl);

        [DllImport("License.dll")]
        private static extern int EPCWLFinalize(IntPtr hdl);

        public bool checkLicenseStatus()
        {
            bool _bIsAuth = false;
            // CreateSubKey opens or creates the key for writing, so it needs write access to HKLM.
            // An exception here escapes checkLicenseStatus and the constructor.
            RegistryKey sw = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\MIVOLIX\ScanSmart Receipt", true);
            // GetValue returns null for a missing value, and the cast keeps null. A non-string
            // value makes the cast throw.
            string ss = (string)sw.GetValue("Serial:");
            string sa = (string)sw.GetValue("Actibate:");

            IntPtr iptr = new IntPtr();
            // If either value is missing or empty, no native call is made and the result is false.
            if (!string.IsNullOrEmpty(ss) && !string.IsNullOrEmpty(sa))
            {
                int ret = EPCWLCreateInstance(ref iptr);
                if (ret != EPCWL_ERR_NOERROR)
                    return false;
                ret = EPCWLInitialize(iptr, null);
                if (ret != EPCWL_ERR_NOERROR)
                    return false;

                ret = EPCWLVerifyActivationKey(iptr, ss, EPCWL_ACTIVATION_KEY_SIZE, sa, EPCWL_ACTIVATION_KEY_SIZE);

                // Only a return of exactly 1 counts as activated; every other value, including
                // error codes, gives false.
                if (EP_TRUE == ret)
                {
                    _bIsAuth = true;
                }
                else
                {
                    _bIsAuth = false;
                }
                // A finalize or delete failure returns false even when the key verified.
                ret = EPCWLFinalize(iptr);
                if (ret != EPCWL_ERR_NOERROR)
                    return false;
                ret = EPCWLDeleteInstance(iptr);
                if (ret != EPCWL_ERR_NOERROR)
                    return false;
            }

            return _bIsAuth;
        }



    }
}
