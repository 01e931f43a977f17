namespace EPPlus.UI
{
    /// <summary>
    /// An item of the edit view was clicked; wasSelected tells whether it was already selected
    /// before the click.
    /// </summary>
    internal delegate void EditViewItemClickedHandler(EditViewItemBase item, bool wasSelected);
}
