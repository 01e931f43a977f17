using System.Windows.Controls;

namespace EPPlus.UI
{
    /// <summary>
    /// A button of the page's top tool bar; it runs its Command.
    /// </summary>
    public class TopToolBarButton : Button
    {
    }
}
