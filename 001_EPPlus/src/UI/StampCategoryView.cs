namespace EPPlus.UI
{
    /// <summary>
    /// The category list of the stamp catalogue; it works as TemplateCategoryView does.
    /// </summary>
    public class StampCategoryView : TemplateCategoryView
    {
    }
}
