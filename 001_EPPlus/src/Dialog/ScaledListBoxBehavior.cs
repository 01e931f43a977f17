/*
 * Attached behavior that keeps a ListBox's scroll position proportional when its ScaleIndex
 * changes. The handler records the vertical offset as a fraction of the wrap panel's extent
 * height, refreshes the default view of ItemsSource so items are laid out again, and then restores
 * the same fraction of the new extent after a dispatcher hop and a short delay.
 */
using CodePlex.VirtualizingWrapPanel;
using EPPlus.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EPPlus.Dialog
{
    internal class ScaledListBoxBehavior
    {
        /// <summary>
        /// Attached int property with a default of 1; each change to it runs OnScaleIndexChanged.
        /// </summary>
        public static readonly DependencyProperty ScaleIndexProperty =
            DependencyProperty.RegisterAttached("ScaleIndex", typeof(int), typeof(ScaledListBoxBehavior),
            new PropertyMetadata(1, OnScaleIndexChanged));

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        public static int GetScaleIndex(ListBox element)
        {
            return (int)element.GetValue(ScaleIndexProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        public static void SetScaleIndex(ListBox element, int value)
        {
            element.SetValue(ScaleIndexProperty, value);
        }

        private static void OnScaleIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var listBox = obj as ListBox;
            if (listBox != null)
            {
                VirtualizingWrapPanel vwp = listBox.FindVisualChild<VirtualizingWrapPanel>();
                ScrollViewer sv = listBox.FindVisualChild<ScrollViewer>();
                double scrollPosRatio = 0;
                if (vwp != null && sv != null)
                {
                    var scrollPos = sv.VerticalOffset;
                    // Example: an offset of 300 in an extent of 1200 gives a ratio of 0.25. An
                    // extent of 0 with an offset of 0 gives NaN.
                    scrollPosRatio = scrollPos / vwp.ExtentHeight;
                }

                CollectionViewSource.GetDefaultView(listBox.ItemsSource)?.Refresh();

                if (vwp != null && sv != null)
                {
                    // Restoring has to wait until the refreshed items are laid out, because the
                    // extent height is only updated then. With the ratio of 0.25 and a new extent
                    // of 2000, the view scrolls to 500. A NaN result leaves the offset alone.
                    listBox.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        await TaskUtil.Delay(10);
                        double scrollPos = vwp.ExtentHeight * scrollPosRatio;
                        if (!double.IsNaN(scrollPos))
                        {
                            sv?.ScrollToVerticalOffset(scrollPos);
                        }
                    }));
                }
            }
        }
    }

}
