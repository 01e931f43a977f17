/*
 * Contract for combo box items that can be flagged as separators.
 */
namespace DralaNia.View
{
    public interface ISeparatComboItem
    {
        bool IsSeparator { get; set; }
    }
}
