/*
 * Scanner functional unit and UI mode constants; Auto is -1 and the other units count up from
 * flatbed at 0.
 */
namespace ScanManager
{
    public enum DrvFunctionalUnitType
    {
        kDrvFunctionalUnitTypeAuto = -1,
        kDrvFunctionalUnitTypeFlatbed = 0,
        kDrvFunctionalUnitTypeDocumentFeeder,
        kDrvFunctionalUnitTypeTransparency,
        kDrvFunctionalUnitTypeTPUAreaGuide,
        kDrvFunctionalUnitTypeCarrierSheet,
    }

    public enum DrvUIMode
    {
        kDrvUIModeDocument = 0,
        kDrvUIModePhoto
    }
}
