namespace DralaNia.View
{
    /// <summary>
    /// Shows whether the receipt functions are licensed. The licence itself is entered and
    /// bought through ScanSmart's licence pages.
    /// </summary>
    public partial class AppSetting_LicenseSettingsCtrl : AppSetting_BaseTabCtrl
    {
        public AppSetting_LicenseSettingsCtrl()
        {
            InitializeComponent();
        }
    }
}
