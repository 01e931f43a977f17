using System.Windows.Controls;

namespace EPPlus.UI
{
    /// <summary>
    /// A small tool bar button (pager, canvas panel, sendee dialog); it runs its Command or Click.
    /// </summary>
    public class CommonToolBarButton : Button
    {
    }
}
