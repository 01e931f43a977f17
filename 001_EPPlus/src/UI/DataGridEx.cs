using System;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace EPPlus.UI
{
    /// <summary>
    /// DataGrid that tells its owner when its rows are added, removed or replaced.
    /// </summary>
    public class DataGridEx : DataGrid
    {
        public event Action<NotifyCollectionChangedEventArgs> ItemsChanged;

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ItemsChanged?.Invoke(e);
        }
    }
}
