/*
 * Code-behind for a second export menu user control; the constructor only loads its XAML-defined
 * content.
 */
using ReceiptDB.Model;
using System.Windows;
using System.Windows.Controls;

namespace DralaNia.View
{
    /// <summary>
    /// ExportMenu_AU.xaml の相互作用ロジック
    /// </summary>
    public partial class ExportMenu_AU : UserControl
    {
        public ExportMenu_AU()
        {
            InitializeComponent();
        }

    }
}
