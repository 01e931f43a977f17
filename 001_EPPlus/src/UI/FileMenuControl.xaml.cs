using System.Windows.Controls;

namespace EPPlus.UI
{
    /// <summary>
    /// The file menu at the top of each page.
    /// </summary>
    public partial class FileMenuControl : UserControl
    {
        public FileMenuControl()
        {
            InitializeComponent();
        }
    }
}
