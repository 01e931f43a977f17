using System.Linq;
using System.Windows.Controls;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// Page chooser of the PagerControl it sits in: lists the pages 1 to PageCount and moves the
    /// pager to the page the user picks.
    /// </summary>
    public class SelectedPageComboBox : ComboBox
    {
        private bool _isUpdating;

        public SelectedPageComboBox()
        {
            SelectionChanged += (sender, e) =>
            {
                PagerControl pager = VisualUtil.FindVisualParent<PagerControl>(this);
                if (!_isUpdating && pager != null && SelectedItem is int)
                {
                    // The page changes after this selection has finished, because changing it
                    // rebuilds this list.
                    int page = (int)SelectedItem;
                    Dispatcher.BeginInvoke(new System.Action(() => pager.CurrentPage = page));
                }
            };
        }

        /// <summary>
        /// Rebuilds the page list from the pager's PageCount and selects currentPage.
        /// </summary>
        public void UpdateSelectablePages(int currentPage)
        {
            PagerControl pager = VisualUtil.FindVisualParent<PagerControl>(this);
            int pageCount = pager != null ? pager.PageCount : currentPage;
            _isUpdating = true;
            ItemsSource = Enumerable.Range(1, System.Math.Max(pageCount, 0)).ToList();
            SelectedItem = currentPage;
            _isUpdating = false;
        }
    }
}
