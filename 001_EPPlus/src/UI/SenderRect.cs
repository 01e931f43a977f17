namespace EPPlus.UI
{
    public enum SenderTextDirection
    {
        Horizontal,
        Vertical
    }

    public enum SenderTextAlignment
    {
        Left,
        Justify
    }

    /// <summary>
    /// How one field of an address block is written: its direction and alignment.
    /// </summary>
    public class SenderRect
    {
        public SenderTextDirection Direction { get; set; }
        public SenderTextAlignment Alignment { get; set; }
    }
}
