/*
 * Code-behind for a user control whose ViewModel property is a typed view of its DataContext.
 * Setting ViewModel replaces the DataContext, and reading it yields null when the DataContext
 * holds any other type.
 */
using System.Windows.Controls;
using ScanManager;

namespace DralaNia.View
{
    /// <summary>
    /// FileFormatSettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FileFormatSettingControl : UserControl
    {
        public FileFormatSettingControlViewModel ViewModel
        {
            get
            {
                return DataContext as FileFormatSettingControlViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        public FileFormatSettingControl()
        {
            InitializeComponent();
        }
    }
}
