/*
 * Code-behind for a user control that exposes its DataContext as a typed ViewModel. The setter
 * replaces the DataContext, and the getter returns null when the DataContext holds any other type.
 */
using System.Windows.Controls;

namespace DralaNia.View
{
	/// <summary>
	/// MultiFileNameSettingControl.xaml の相互作用ロジック
	/// </summary>
	public partial class MultiFileNameSettingControl : UserControl
	{
        public MultiFileNameSettingControlViewModel ViewModel
        {
            get
            {
                return DataContext as MultiFileNameSettingControlViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        public MultiFileNameSettingControl()
        {
            InitializeComponent();
        }
	}
}
