/*
 * Filter choices for listing items by review state, export state or document kind.
 */
namespace DralaNia.ViewModel
{
    public enum FilterType
    {
        All,
        NotReviewed,
        Reviewed,
        UnExported,
        Exported,
        Receipt,
        Invoice,
    }
}
