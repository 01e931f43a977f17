/*
 * Kinds of value correction: none, normal, numeric, file or folder.
 */
namespace DralaNia.View
{
    public enum ValueCorrectionTypes
    {
        None,
        Normal,
        Numeric,
        File,
        Folder,
    }
}
