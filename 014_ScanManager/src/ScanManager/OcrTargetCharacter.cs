using System;

namespace ScanManager
{
    /// <summary>
    /// The target characters to recognize.
    /// </summary>
    [Flags]
    public enum OcrTargetCharacter
    {
        /// <summary>Undefined</summary>
        None = 0,
        /// <summary>Small alphabet</summary>
        SmallAlphabet = (1 << 0),
        /// <summary>Capital alphabet</summary>
        CapitalAlphabet = (1 << 1),
        /// <summary>Numeric</summary>
        Numeric = (1 << 2),
        /// <summary>Symbol</summary>
        Symbol = (1 << 3)
    }
}
