/*
 * Declares the native entry points of License.dll for scanner licensing, along with its status
 * codes and the structures passed to it. EPCWLCreateInstance writes a handle into the IntPtr
 * passed by reference, and each of the other nine functions takes that handle as its first
 * argument. All ten functions return an int, meant to be compared against the EPCWL_ERR constants.
 * The structs are packed ANSI layouts, so each field sits at a fixed byte offset with no padding.
 */
using System;
using System.Runtime.InteropServices;

namespace ScanManager
{
/// <summary>
/// Every API member is static, so calls need no instance of this class.
/// </summary>
public class LicenseDll
{
    public LicenseDll() { }

    /*
     * License.dll API
     */
    [DllImport("License.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int EPCWLCreateInstance(ref IntPtr pHdl);
    [DllImport("License.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int EPCWLDeleteInstance(IntPtr hdl);
    [DllImport("License.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int EPCWLInitialize(IntPtr hdl);
    [DllImport("License.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int EPCWLFinalize(IntPtr hdl);
    /// <summary>
    /// The serial number string is marshalled as ANSI, the DllImport default, and its length is
    /// passed separately in snLength. The scanner struct goes by reference.
    /// </summary>
    [DllImport("License.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int EPCWLActivateOnline(IntPtr hdl, ref SEPCWScanner scanner, string in_pSn, int snLength);
    [DllImport("License.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int EPCWLStartTrial(IntPtr hdl, ref SEPCWScanner scanner);
    /// <summary>
    /// lStatus is passed by reference so the library can write the serial number, flags and
    /// remaining days into the caller's struct. The offline variant below has the same shape.
    /// </summary>
    [DllImport("License.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int EPCWLVerifyActivationOnline(IntPtr hdl, ref SEPCWScanner scanner, ref SEPCWLicenseStatus lStatus);
    [DllImport("License.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int EPCWLVerifyActivationOffline(IntPtr hdl, ref SEPCWScanner scanner, ref SEPCWLicenseStatus lStatus);
    /// <summary>
    /// The caller allocates out_Licenses, and [In, Out] makes the marshaller copy the entries back
    /// after the call. num is passed by reference, so the call can change its value.
    /// </summary>
    [DllImport("License.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int EPCWLGetLicenses(IntPtr hdl, [In, Out] SEPCWLicenseInfo[] out_Licenses, ref int num);
    [DllImport("License.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int EPCWLGetMaintenanceInfo(IntPtr hdl, ref SEPCWMaintenanceInfo info);

    /// <summary>
    /// Buffer sizes for the fixed-length string fields. With ByValTStr the last byte holds the
    /// terminator, so a scanner serial carries at most 63 characters.
    /// </summary>
    public const int EPCWL_SCANNER_SERIAL_SIZE = 64;                            /** シリアル番号の長さ */
    public const int EPCWL_SCANNER_DISPLAY_NAME_SIZE = 256;                     /** 機種名の長さ */
    public const int EPCWL_SERIAL_NUMBER_SIZE = 16;                             /** シリアルナンバーの長さ */
    public const int EPCWL_DATETIME_SIZE = 24;                                  /** 日付文字列の長さ */
    public const int EPCWL_MAINTENANCE_TYPE_UNKNOWN = 0;                        /** 不明 */
    public const int EPCWL_MAINTENANCE_TYPE_SCHEDULED = 1;                      /** 予定メンテナンス */
    public const int EPCWL_MAINTENANCE_TYPE_SYSTEM_FAILURE = 2;                 /** システム障害 */
    /// <summary>
    /// NOERROR is 0, so any other return value reports an error or a state from one of the groups
    /// below.
    /// </summary>
    public const int EPCWL_ERR_NOERROR = 0x00000000;                            /** エラーなし */
    public const int EPCWL_ERR_API = 0x00000001;                                /** API使用方法の誤り */
    public const int EPCWL_ERR_PARAM = 0x00000002;                              /** 不正な引数 */
    public const int EPCWL_ERR_MEMORY = 0x00000004;                             /** メモリ不足 */
    public const int EPCWL_ERR_UNIMPLEMENTED = 0x00000008;                      /** 未実装 */
    public const int EPCWL_ERR_NOTFOUND = 0x00000010;                           /** 見つからない */
    public const int EPCWL_ERR_UNKNOWN = 0x00000100;                            /** 実裝以外の不明なエラー */
    /// <summary>
    /// The fatal bit 0x40000000 lies outside every family bit used below.
    /// </summary>
    public const int EPCWL_ERR_FATAL = unchecked((int)0x40000000);              /** 致命的なエラー */
    /// <summary>
    /// Codes are grouped by bit. The top bits name the family: 0x01000000 serial, 0x02000000
    /// hardware key, 0x04000000 license server, 0x08000000 local license, and 0x10000000 activation
    /// key. Lower bits give the detail; for example, 0x04100001 has both the server bit and the 5xx
    /// bit 0x00100000 set.
    /// </summary>
    public const int EPCWL_ERR_SERIAL_NUMBER = unchecked((int)0x01000000);                       /** シリアル番号関連のエラー */
    public const int EPCWL_ERR_SERIAL_NUMBER_INCORRECT = unchecked((int)0x01000001);             /** ライセンスが許可しているシリアル番号の形式に合わない */
    public const int EPCWL_ERR_SERIAL_NUMBER_VERSION = unchecked((int)0x01000002);               /** シリアル番号の仕様のバージョンが古い */
    public const int EPCWL_ERR_SERIAL_NUMBER_EXPIRATION_DATE = unchecked((int)0x01000004);       /** 有効期限 */
    public const int EPCWL_ERR_HARDWARE_KEY = unchecked((int)0x02000000);                        /** アクティベーションキー関連のエラー */
    public const int EPCWL_ERR_HARDWARE_KEY_INCORRECT = unchecked((int)0x02000001);              /** ドングル不一致 */
    public const int EPCWL_ERR_HARDWARE_KEY_VERSION = unchecked((int)0x02000002);                /** アクティベーションキーの仕様のバージョンが古い */
    public const int EPCWL_ERR_ACTIVATE_SERVER = unchecked((int)0x04000000);                     /** ライセンスサーバーのエラー */
    public const int EPCWL_ERR_ACTIVATE_SERVER_1XX_INFORMATIONAL = unchecked((int)0x04010000);   /** HTTPレスポンスコード 1xx相当のエラー */
    public const int EPCWL_ERR_ACTIVATE_SERVER_2XX_SUCCESS = unchecked((int)0x04020000);         /** HTTPレスポンスコード 2xx相当のエラー */
    public const int EPCWL_ERR_ACTIVATE_SERVER_3XX_REDIRECTION = unchecked((int)0x04040000);     /** HTTPレスポンスコード 3xx相当のエラー */
    public const int EPCWL_ERR_ACTIVATE_SERVER_4XX = unchecked((int)0x04080000);                 /** HTTPレスポンスコード 4xx相当のエラー */
    public const int EPCWL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE = unchecked((int)0x04080100);        /** アクティベーションの4xx相当のエラー */
    public const int EPCWL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE_VALIDATION = unchecked((int)0x04080101);    /** アクティベーション済みか検証できなかった */
    public const int EPCWL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE_FAILED = unchecked((int)0x04080102);        /** 活性化キャンセル機能により、製品を活性/不活性化することができません */
    public const int EPCWL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE_ACTIVATED = unchecked((int)0x04080104);     /** 活性処理を実行済み */
    public const int EPCWL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE = unchecked((int)0x04080200);             /** 不活性化の4xx相当のエラー */
    public const int EPCWL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE_VALIDATION = unchecked((int)0x04080201);  /** 活性化済みか検証できなかった */
    public const int EPCWL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE_FAILED = unchecked((int)0x04080202);      /** 不活性化できなかった */
    public const int EPCWL_ERR_ACTIVATE_SERVER_5XX = unchecked((int)0x04100000);                 /** HTTPレスポンスコード 5xx相当のエラー */
    public const int EPCWL_ERR_ACTIVATE_SERVER_5XX_SERVICE_UNAVAILABLE = unchecked((int)0x04100001);    /** 503相当のエラー */
    public const int EPCWL_ERR_ACTIVATE_SERVER_5XX_GATEWAY_TIME_OUT = unchecked((int)0x04100002);       /** 504相当のエラー */
    public const int EPCWL_ERR_LOCAL_LICENSE = unchecked((int)0x08000000);                       /** ローカルライセンスに関するエラー */
    public const int EPCWL_ERR_LOCAL_LICENSE_PERMISSION_DENIED = unchecked((int)0x08000001);     /** ローカルライセンス保存の権限がない */
    public const int EPCWL_ERR_LOCAL_LICENSE_TRIAL = unchecked((int)0x08010000);                 /** トライアルに関するエラー */
    public const int EPCWL_ERR_LOCAL_LICENSE_TRIAL_ENABLED = unchecked((int)0x08010001);         /** トライアル有効 */
    public const int EPCWL_ERR_LOCAL_LICENSE_TRIAL_DISABLED = unchecked((int)0x08010001);        /** トライアル無効 */
    public const int EPCWL_ERR_LOCAL_LICENSE_ACTIVATE = unchecked((int)0x08020000);              /** アクティベートに関するエラー */
    public const int EPCWL_ERR_LOCAL_LICENSE_ACTIVATE_ACTIVATED = unchecked((int)0x08020001);    /** アクティベート済み */
    public const int EPCWL_ERR_LOCAL_LICENSE_ACTIVATE_UNNECESSARY_MODEL = unchecked((int)0x08020011);    /** 該当モデルはアクティベート不要 */
    public const int EPCWL_ERR_LOCAL_LICENSE_DEACTIVATE = unchecked((int)0x08040000);                /** 不活性に関するエラー */
    public const int EPCWL_ERR_LOCAL_LICENSE_DEACTIVATE_NOT_ACTIVATED = unchecked((int)0x08040001);  /** アクティベート未実行 */
    public const int EPCWL_ERR_ACTIVATION_KEY = unchecked((int)0x10000000);                      /** アクティベーションキー関連のエラー */
    public const int EPCWL_ERR_ACTIVATION_KEY_INCORRECT = unchecked((int)0x10000001);            /** ライセンスの不一致 */
    public const int EPCWL_ERR_ACTIVATION_KEY_VERSION = unchecked((int)0x10000002);              /** アクティベーションキーの仕様のバージョンが古い */

    //スキャナの情報
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SEPCWScanner
    {
        /// <summary>
        /// SEPCWScanner occupies 64 + 256 = 320 bytes. A longer string is truncated to the buffer
        /// size minus one when marshalled to native.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = EPCWL_SCANNER_SERIAL_SIZE)]
        public string scannerSerial;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = EPCWL_SCANNER_DISPLAY_NAME_SIZE)]
        public string scannerDisplayName;
    }

    //ライセンスステータス
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SEPCWLicenseStatus
    {
        /// <summary>
        /// 17 bytes for a 16-character serial plus terminator, followed by three 4-byte integers
        /// with no padding because of Pack = 1, for 29 bytes in total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = EPCWL_SERIAL_NUMBER_SIZE + 1)]
        public string serialNumber;
        public Int32 isInvalidSerial;
        public Int32 isTrial;
        public Int32 remainDays;
    }

    //ライセンス情報
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SEPCWLicenseInfo
    {
        /// <summary>
        /// Both structs are embedded by value, so one entry is 320 + 29 + 4 = 353 bytes, and the
        /// array passed to EPCWLGetLicenses is marshalled at that stride.
        /// </summary>
        public SEPCWScanner scanner;
        public SEPCWLicenseStatus status;
        public Int32 err;
    };

    //メンテナンス情報
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SEPCWMaintenanceInfo
    {
        /// <summary>
        /// Two 24-byte date strings followed by a 4-byte type, for 52 bytes in total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = EPCWL_DATETIME_SIZE)]
        public string from;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = EPCWL_DATETIME_SIZE)]
        public string to;
        /// <summary>
        /// The EPCWL_MAINTENANCE_TYPE constants name the values 0, 1 and 2 for this field.
        /// </summary>
        public Int32 type;
    }
}
}
