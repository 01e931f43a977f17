/*
 * Duplex support for scanning; Unknown is -1, kept apart from the single and double sided values.
 */
namespace ScanManager
{
    enum ScanDuplexCapability
    {
        Unknown = -1,
        SingleSided = 0,
        DoubleSided = 1,
    }
}
