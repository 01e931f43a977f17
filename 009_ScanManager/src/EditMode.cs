/*
 * Enumerations shared across the namespace for license state, pairing status, value correction
 * kinds, editing modes and page fitting.
 */
namespace ScanManager
{
    public enum LicenseState
    {
        Unissued = 0,
        AvailableModel,
        Activated,
        ActivateLimited,
        InTrial,
        TrialLimited,
        Invalidated,
        Unknown,
    }

    public enum PairingStatus
    {
        PairingWithMe = 0,
        PairingWithOther,
        PairingInitial,
        PairingNotSupport
    }

    public enum ValueCorrectionTypes
    {
        None = 0,
        Normal,
        Numeric,
        File,
        Folder
    }

    /// <summary>
    /// Values count up from zero in declaration order, so Custom is 0 and Initital is 4.
    /// </summary>
    public enum EditMode { Custom = 0, Advanced, Auto_Document, Auto_Photo, Initital };

    internal enum PageFitMode
    {
        Width,
        Height,
        WidthAndHeight,
        None
    }
}
