using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace EPPlus.Util
{
    /// <summary>
    /// Searches of the visual tree.
    /// </summary>
    public static class VisualUtil
    {
        /// <summary>The first descendant of type T, depth first; null when there is none.</summary>
        public static T FindVisualChild<T>(this DependencyObject obj) where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                var found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Every descendant of type T, in tree order, including those inside a match.</summary>
        public static List<T> FindVisualChilds<T>(DependencyObject obj) where T : DependencyObject
        {
            var list = new List<T>();
            if (obj == null)
            {
                return list;
            }
            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    list.Add((T)child);
                }
                list.AddRange(FindVisualChilds<T>(child));
            }
            return list;
        }

        /// <summary>The nearest ancestor of type T; null when there is none.</summary>
        public static T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                obj = obj is Visual || obj is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(obj) : LogicalTreeHelper.GetParent(obj);
                if (obj is T)
                {
                    return (T)obj;
                }
            }
            return null;
        }
    }
}
