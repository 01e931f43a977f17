using ScanManager.Properties;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ScanManager
{
    /// <summary>
    /// Receipt licence of one scanner (driver name and serial number). The state comes from
    /// License.dll through the LicenseManager's handle; the flags and texts below are read from it.
    /// </summary>
    public class ReceiptLicense : INotifyPropertyChanged, LicenseManager.IReceiptLicense
    {
        private LicenseState licenseState = LicenseState.Unissued;
        private int remainDays;
        private string serialKey;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>A licence as License.dll lists it (EPCWLGetLicenses).</summary>
        public ReceiptLicense(LicenseDll.SEPCWLicenseInfo info)
        {
            ScannerDSName = info.scanner.scannerDisplayName;
            ScannerSerial = info.scanner.scannerSerial;
            serialKey = info.status.serialNumber;
            remainDays = info.status.remainDays;
            licenseState = StateFromStatus(info.err, info.status, false, LicenseState.Unissued);
        }

        /// <summary>The licence of a scanner before it is verified: Unissued.</summary>
        public ReceiptLicense(string dsName, string serial)
        {
            ScannerDSName = dsName;
            ScannerSerial = serial;
        }

        public string ScannerDSName { get; }

        public string ScannerSerial { get; }

        public string SerialKey
        {
            get { return serialKey; }
            set
            {
                if (serialKey != value)
                {
                    serialKey = value;
                    RaisePropertyChanged(nameof(SerialKey));
                }
            }
        }

        public LicenseState LicenseState
        {
            get { return licenseState; }
            private set
            {
                if (licenseState != value)
                {
                    licenseState = value;
                    RaisePropertyChanged(nameof(LicenseState));
                    RaisePropertyChanged(nameof(IsAvailable));
                    RaisePropertyChanged(nameof(IsActivated));
                    RaisePropertyChanged(nameof(CanPurchase));
                    RaisePropertyChanged(nameof(CanActivate));
                    RaisePropertyChanged(nameof(CanTrialStart));
                    RaisePropertyChanged(nameof(IsShowTrialInfo));
                    RaisePropertyChanged(nameof(IsInTrial));
                    RaisePropertyChanged(nameof(TrialRemainDays));
                }
            }
        }

        /// <summary>A trial can start only for a scanner that has no licence yet.</summary>
        public bool CanTrialStart => LicenseState == LicenseState.Unissued;

        /// <summary>A key can be entered unless the licence is already activated or not needed.</summary>
        public bool CanActivate => LicenseState == LicenseState.Unissued || LicenseState == LicenseState.InTrial
            || LicenseState == LicenseState.TrialLimited || LicenseState == LicenseState.ActivateLimited
            || LicenseState == LicenseState.Invalidated;

        public bool CanPurchase => LicenseState == LicenseState.Unissued || LicenseState == LicenseState.InTrial
            || LicenseState == LicenseState.TrialLimited || LicenseState == LicenseState.Invalidated;

        /// <summary>The receipt function may be used: activated, in trial or a model that needs no licence.</summary>
        public bool IsAvailable => IsActivated || IsInTrial || LicenseState == LicenseState.AvailableModel;

        public bool IsActivated => LicenseState == LicenseState.Activated || LicenseState == LicenseState.ActivateLimited;

        public bool IsInTrial => LicenseState == LicenseState.InTrial;

        public bool IsTrialLimited => LicenseState == LicenseState.TrialLimited;

        public bool IsInTrialorTrialLimited => IsInTrial || IsTrialLimited;

        /// <summary>Trial information is shown before, during and after the trial.</summary>
        public bool IsShowTrialInfo => CanTrialStart || IsInTrialorTrialLimited;

        /// <summary>Days left in the trial; null outside the trial.</summary>
        public int? TrialRemainDays => IsInTrial ? (int?)remainDays : null;

        public string TrialStatusString
        {
            get
            {
                switch (LicenseState)
                {
                    case LicenseState.Unissued:
                        return Resources.BEFORE_RECEIPTTRIAL_PERIOD;
                    case LicenseState.InTrial:
                        return string.Format(Resources.DURING_RECEIPTTRIAL, remainDays);
                    case LicenseState.TrialLimited:
                        return Resources.END_RECEIPTTRIAL;
                    default:
                        return string.Empty;
                }
            }
        }

        public string TrialStatusStringActionWindow
        {
            get
            {
                switch (LicenseState)
                {
                    case LicenseState.InTrial:
                        return Resources.STATUS_TRIAL;
                    case LicenseState.TrialLimited:
                        return Resources.STATUS_TRIAL_EXPIRED;
                    default:
                        return string.Empty;
                }
            }
        }

        public string ReceiptDescString => IsShowTrialInfo ? Resources.TRY_RECEIPT_MANAGEMENT_EXPLANATION : Resources.LAUNCH_RECEIPT_DESC;

        Task LicenseManager.IReceiptLicense.Verify(IntPtr hdl, bool isOnline)
        {
            return ((LicenseManager.IReceiptLicense)this).VerifyMethod(hdl, isOnline);
        }

        /// <summary>
        /// Asks License.dll for this scanner's licence status. Without a handle (the licence
        /// component did not initialize) nothing is verified and the state stays as it is.
        /// </summary>
        async Task LicenseManager.IReceiptLicense.VerifyMethod(IntPtr hdl, bool isOnline)
        {
            if (hdl == IntPtr.Zero)
            {
                return;
            }
            var scanner = new LicenseDll.SEPCWScanner { scannerSerial = ScannerSerial, scannerDisplayName = ScannerDSName };
            var status = new LicenseDll.SEPCWLicenseStatus();
            int err = await Task.Run(() => isOnline
                ? LicenseDll.EPCWLVerifyActivationOnline(hdl, ref scanner, ref status)
                : LicenseDll.EPCWLVerifyActivationOffline(hdl, ref scanner, ref status));
            remainDays = status.remainDays;
            if (err == LicenseDll.EPCWL_ERR_NOERROR && !string.IsNullOrEmpty(status.serialNumber))
            {
                SerialKey = status.serialNumber;
            }
            LicenseState = StateFromStatus(err, status, isOnline, LicenseState);
        }

        /// <summary>
        /// Licence state from a License.dll result. An online check that cannot reach the licence
        /// server leaves an activated licence usable but limited.
        /// </summary>
        internal static LicenseState StateFromStatus(int err, LicenseDll.SEPCWLicenseStatus status, bool isOnline, LicenseState current)
        {
            if (err == LicenseDll.EPCWL_ERR_NOERROR)
            {
                if (status.isInvalidSerial != 0)
                {
                    return LicenseState.Invalidated;
                }
                if (status.isTrial != 0)
                {
                    return status.remainDays > 0 ? LicenseState.InTrial : LicenseState.TrialLimited;
                }
                return LicenseState.Activated;
            }
            if (err == LicenseDll.EPCWL_ERR_LOCAL_LICENSE_ACTIVATE_UNNECESSARY_MODEL)
            {
                return LicenseState.AvailableModel;
            }
            if (err == LicenseDll.EPCWL_ERR_NOTFOUND || err == LicenseDll.EPCWL_ERR_LOCAL_LICENSE_DEACTIVATE_NOT_ACTIVATED)
            {
                return LicenseState.Unissued;
            }
            if (isOnline && (err & LicenseDll.EPCWL_ERR_ACTIVATE_SERVER) != 0
                && (current == LicenseState.Activated || current == LicenseState.ActivateLimited))
            {
                return LicenseState.ActivateLimited;
            }
            return LicenseState.Unknown;
        }

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
