namespace EPPlus.UI
{
    /// <summary>
    /// Writing direction of a text item.
    /// </summary>
    public enum TextLayout
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Alignment of a text item's lines; in vertical text Left and Right mean top and bottom.
    /// </summary>
    public enum TextViewAlignment
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// How an image browser shows its files.
    /// </summary>
    public enum ImageBrowserViewModeEnum
    {
        List
    }
}
