using System.Linq;

namespace DralaNia.View
{
    /// <summary>
    /// Shows or hides the columns of the receipt list. It edits the column layout in the global
    /// settings, which the main view saves before the settings dialog opens and applies again
    /// when it closes.
    /// </summary>
    public partial class AppSetting_DisplayColumnsCtrl : AppSetting_BaseTabCtrl
    {
        public AppSetting_DisplayColumnsCtrl()
        {
            InitializeComponent();
            columnList.ItemsSource = AppGlobalSettings.Instance.DataGridColumnInfos;
        }

        /// <summary>
        /// Shows or hides the Canadian tax columns (GST, HST, PST, QST and other tax).
        /// </summary>
        public void SetCanadianColumnVisible(bool isVisible)
        {
            var names = new[]
            {
                Properties.Resources.ItemLabel_Tax_GST,
                Properties.Resources.ItemLabel_Tax_HST,
                Properties.Resources.ItemLabel_Tax_PST,
                Properties.Resources.ItemLabel_Tax_QST,
                Properties.Resources.ItemLabel_Tax_Other,
            };
            var columns = AppGlobalSettings.Instance.DataGridColumnInfos;
            if (columns == null)
                return;

            foreach (var column in columns.Where(x => names.Contains(x.DisplayName)))
            {
                column.IsVisible = isVisible;
            }
            columnList.Items.Refresh();
        }
    }
}
