using System.Windows.Controls.Primitives;

namespace EPPlus.UI
{
    /// <summary>
    /// The toggle that opens and closes a tool bar or side panel.
    /// </summary>
    public class ExpanderButton : ToggleButton
    {
    }
}
