/*
 * Tree view code-behind that keeps checkbox states consistent across the hierarchy whenever a user
 * clicks an item's checkbox.
 */
using System.Windows;
using System.Windows.Controls;

namespace DralaNia.View
{
    /// <summary>
    /// CheckTreeView.xaml の相互作用ロジック
    /// </summary>
    public partial class CheckTreeView : TreeView
    {
        public CheckTreeView()
        {
            InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox's DataContext must be a CheckTreeSource node, or this cast throws.
            var item = (CheckTreeSource)((CheckBox)sender).DataContext;

            // Children are updated before ancestors, so the parents are recomputed from the
            // descendants' new states.
            item.UpdateChildStatus();
            item.UpdateParentStatus();
        }
    }
}
