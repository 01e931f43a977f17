using System.Windows.Controls;

namespace EPPlus.UI
{
    /// <summary>
    /// The text box used by the editor's text fields and dialogs.
    /// </summary>
    public class TextBoxEx : TextBox
    {
    }
}
