/*
 * Code-behind for an export menu user control; the constructor only loads its XAML-defined
 * content.
 */
using ReceiptDB.Model;
using System.Windows;
using System.Windows.Controls;

namespace DralaNia.View
{
    /// <summary>
    /// ExportMenu.xaml の相互作用ロジック
    /// </summary>
    public partial class ExportMenu : UserControl
    {
        public ExportMenu()
        {
            InitializeComponent();
        }

    }
}
