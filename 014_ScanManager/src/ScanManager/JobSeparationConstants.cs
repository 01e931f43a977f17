/*
 * Shared image property keys and limits for separating scanned images into jobs.
 */
namespace ScanManager
{
    public static class JobSeparationConstants
    {
        public const string TextPropertyKey = ".Text";

        public const string SeparatorKey = "IsSeparator";

        public const int MaxBarcode = 4;

        public static readonly int MaxSeparationDepth = 2;
    }
}
