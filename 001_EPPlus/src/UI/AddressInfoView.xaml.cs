using System.Windows;
using System.Windows.Controls;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// AddressInfoView.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class AddressInfoView : Viewbox
    {
        /// <summary>
        /// All layout lives in the XAML. Each field has a vertical and a horizontal text element.
        /// </summary>
        public AddressInfoView()
        {
            InitializeComponent();
        }
    }
}
