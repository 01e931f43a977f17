using System.Windows;
using System.Windows.Controls;

namespace ScanManager
{
    /// <summary>
    /// Item-container helpers for drag and drop in an ItemsControl (the stitch page list).
    /// </summary>
    public static class ExtentionMethods
    {
        /// <summary>
        /// The item container that holds the element, or null outside any item.
        /// </summary>
        public static FrameworkElement GetItemContainer(this ItemsControl itemsControl, DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }
            return itemsControl.ContainerFromElement(element) as FrameworkElement;
        }

        /// <summary>
        /// The screen point in the coordinates of the item container that holds the element.
        /// </summary>
        public static Point? PointToItem(this ItemsControl itemsControl, FrameworkElement element, Point screenPoint)
        {
            var container = itemsControl.GetItemContainer(element);
            if (container == null)
            {
                return null;
            }
            return container.PointFromScreen(screenPoint);
        }

        /// <summary>
        /// The container of the last item, or null when the list is empty.
        /// </summary>
        public static FrameworkElement GetLastContainer(this ItemsControl itemsControl)
        {
            if (itemsControl.Items.Count == 0)
            {
                return null;
            }
            return itemsControl.ItemContainerGenerator.ContainerFromIndex(itemsControl.Items.Count - 1) as FrameworkElement;
        }
    }
}
