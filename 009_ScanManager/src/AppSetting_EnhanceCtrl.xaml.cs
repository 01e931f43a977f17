/*
 * Code-behind for the enhancement settings panel. It binds to itself, so XAML reads the three
 * switch icon paths and the shared AppGlobalSettings instance directly from this control.
 */
using System.Windows;
using System.Windows.Controls;
using DocumentCaptureCore;

namespace ScanManager
{
    /// <summary>
    /// AppSetting_EnhanceCtrl.xaml の相互作用ロジック
    /// </summary>
    public partial class AppSetting_EnhanceCtrl : UserControl
    {
        /// <summary>
        /// Toggle images ordered off then on, so index 0 is the off image and index 1 the on image.
        /// </summary>
        private string[] switchImage = new string[] { "../Resources/btn_toggle_off.png", "../Resources/btn_toggle_on.png" };
        public AppSetting_EnhanceCtrl()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public string SwitchIconEnhance { get; set; }
        public string SwitchIconRestoration { get; set; }
        public string SwitchIconRedEye { get; set; }

        public AppGlobalSettings GlobalSettingsInst
        {
            get { return AppGlobalSettings.Instance; }
        }
    }
}
