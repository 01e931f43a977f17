using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EPPlus.UI
{
    /// <summary>
    /// Tool bar toggle that drops down "Save" and "Save As". The events carry no command
    /// arguments (e is null); their handlers are the page's Save and Save As commands.
    /// </summary>
    public class FileSaveToolBarToggleButton : ToggleButton
    {
        public event ExecutedRoutedEventHandler FileSaveSelected;
        public event ExecutedRoutedEventHandler FileSaveAsSelected;

        public FileSaveToolBarToggleButton()
        {
            var saveItem = new MenuItem { Header = "Save" };
            saveItem.Click += (sender, e) => FileSaveSelected?.Invoke(this, null);
            var saveAsItem = new MenuItem { Header = "Save As" };
            saveAsItem.Click += (sender, e) => FileSaveAsSelected?.Invoke(this, null);

            var menu = new ContextMenu { PlacementTarget = this, Placement = PlacementMode.Bottom };
            menu.Items.Add(saveItem);
            menu.Items.Add(saveAsItem);
            menu.Closed += (sender, e) => IsChecked = false;
            Checked += (sender, e) => menu.IsOpen = true;
        }
    }
}
