using System;
using System.Windows;
using EPPlus.Util;

/// <summary>
/// Windowの表示状態
/// </summary>
public enum SW : int
{
    /// <summary>
    /// Values match the Win32 SW_ show commands stored in WINDOWPLACEMENT.showCmd, so they must not
    /// be renumbered.
    /// </summary>
    HIDE = 0,
    SHOWNORMAL = 1,
    SHOWMINIMIZED = 2,
    SHOWMAXIMIZED = 3,
    SHOWNOACTIVATE = 4,
    SHOW = 5,
    MINIMIZE = 6,
    SHOWMINNOACTIVE = 7,
    SHOWNA = 8,
    RESTORE = 9,
    SHOWDEFAULT = 10,
}

/// <summary>
/// Field order and types follow the Win32 WINDOWPLACEMENT layout used by GetWindowPlacement and
/// SetWindowPlacement; reordering breaks marshalling.
/// </summary>
[Serializable]
public struct WINDOWPLACEMENT
{
    /// <summary>
    /// Win32 requires length to hold the structure's byte size before either call.
    /// </summary>
    public int length;
    public int flags;
    public SW showCmd;
    public POINT minPosition;
    public POINT maxPosition;
    public RECT normalPosition;
}

namespace ScanManager
{
    public static class DcpWindowConstants
    {
        /// <summary>ジョブメニューの項目</summary>
        public const int JobMenuItem = 1;
        /// <summary>区切り文字のメニュー</summary>
        public const int SeparatorMenuItem = -1;
        /// <summary>ジョブ設定メニュー</summary>
        public const int JobSettingsMenuItem = -2;
    }

    /// <summary>
    /// 色の種類
    /// </summary>
    public enum DrvColorType
    {
        kDrvColorTypeAuto = -1,   //!< auto detection of color type (only work with setting)
        /// <summary>
        /// Members after Auto number upward from 0, Mono1 0 through RGB48 4, so inserting one
        /// shifts every later value.
        /// </summary>
        kDrvColorTypeMono1,       //!< mono 1bpp
        kDrvColorTypeMono8,       //!< mono 8bpp
        kDrvColorTypeMono16,      //!< mono 16bpp
        kDrvColorTypeRGB24,       //!< color 8bpp * 3 planes
        kDrvColorTypeRGB48,       //!< reserved for color16bpp
    }

    /// <summary>
    /// 用紙サイズ
    /// </summary>
    public enum DrvDocumentSize
    {
        kDrvDocumentSizeAutoLong = -2, //!< auto detection of long document size (only work with setting)
        kDrvDocumentSizeAuto = -1,     //!< auto detection of document size (only work with setting)
        kDrvDocumentSizeNone = 0,      //!< free size document
        kDrvDocumentSizeA4 = 1,        //!< A4 (210.0 mm x 297.0 mm)
        /// <summary>
        /// Each L member is its base size plus 500: A4 1 gives A4L 501, Ledger 11 gives LedgerL
        /// 511.
        /// </summary>
        kDrvDocumentSizeA4L = 501,     //!< A4L
        kDrvDocumentSizeLetter = 2,    //!< Letter (8.5 inch x 11.0 inch)
        kDrvDocumentSizeLetterL = 502, //!< LetterL
        kDrvDocumentSizeLegal = 3,     //!< Legal(8.5 inch x 14.0 inch)
        kDrvDocumentSizeLegalL = 503,  //!< LegalL
        kDrvDocumentSizeA3 = 4,        //!< A3 (297.0 mm x 420.0 mm)
        kDrvDocumentSizeA3L = 504,     //!< A3L
        kDrvDocumentSizeA5 = 5,        //!< A5 (148.0 mm x 210.0 mm)
        kDrvDocumentSizeA5L = 505,     //!< A5L
        kDrvDocumentSizeA6 = 6,        //!< A6 (105.0 mm x 148.0 mm)
        kDrvDocumentSizeA6L = 506,     //!< A6L
        kDrvDocumentSizeA8 = 7,        //!< A8 (52.0 mm x 74.0 mm)
        kDrvDocumentSizeA8L = 507,     //!< A8L
        kDrvDocumentSizeB4 = 8,        //!< B4 (257.0mm x 364.0 mm)
        kDrvDocumentSizeB4L = 508,     //!< B4L
        kDrvDocumentSizeJISB4 = 9,     //!< JIS B4 (252.0 mm x 364.0 mm)
        kDrvDocumentSizeJISB4L = 509,  //!< JIS B4L
        kDrvDocumentSizeJISB5 = 10,    //!< JIS B5 (182.0 mm x 257.0 mm)
        kDrvDocumentSizeJISB5L = 510,  //!< JIS B5L
        kDrvDocumentSizeLedger = 11,   //!< Ledger (11.0 inch x 17.0 inch)
        kDrvDocumentSizeLedgerL = 511, //!< LedgerL
        kDrvDocumentSizeMax = 1000,    //!< maximum number of document size
    }
}
