/*
 * Barcode kinds as single-bit flags, so several combine with bitwise OR; for example, QR | CODE128
 * is 34.
 */
using System;

namespace ScanManager
{
    /// <summary>
    /// バーコードの種類
    /// </summary>
    [Flags]
    public enum BarcodeType
    {
        None    = 0,
        CODABAR = (1 << 0),
        CODE128 = (1 << 1),
        CODE39  = (1 << 2),
        UPC     = (1 << 3),
        ITF     = (1 << 4),
        QR      = (1 << 5),
        PDF417  = (1 << 6),
        DataMatrix = (1 << 7)
    }
}
