/*
 * Lazily loads thumbnails for list items laid out in a wrap panel inside a ScrollViewer. When
 * loaded, the panel subscribes to the enclosing ScrollViewer's ScrollChanged event, so every
 * scroll forces a new measure pass; it unsubscribes when unloaded. Each measure pass assumes all
 * items share the size of the first ListBoxItem and computes each item's grid position against the
 * current viewport. Images of visible items get a thumbnail source, and the rest have theirs
 * cleared. The item size and viewport recorded in that pass are reused by
 * GetGroupPositionFromItemCount to estimate the height a number of items occupies.
 */
using System.Windows;
using System.Windows.Controls;
using EPPlus.Data;
using EPPlus.Util;
using System;

namespace EPPlus.UI
{
	public class ImageItemWrapPanel : WrapPanel
	{
		/// <summary>
		/// Scroll viewer found at load time, kept so the same handler can be detached in
		/// OnUnloaded.
		/// </summary>
		private ScrollViewer _parentScrollViewer;
		
		public ImageItemWrapPanel()
		{
			Loaded   += OnLoaded;
			Unloaded += OnUnloaded;
		}
		
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			_parentScrollViewer = _parentScrollViewer = VisualUtil.FindVisualParent<ScrollViewer>(this);
			if (_parentScrollViewer != null) {
				_parentScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
			}
			// Forces a measure pass right after loading, so the initially visible items get
			// thumbnails before any scroll happens.
			InvalidateMeasure();
		}
		
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (_parentScrollViewer != null) {
				_parentScrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
			}
		}
		
		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Any scroll offset or viewport change re-runs MeasureOverride, which is where
			// thumbnails are attached or released.
			InvalidateMeasure();
		}
		
		
		/// <summary>
		/// Size of the first item in the most recent measure pass that had items; read by
		/// GetGroupPositionFromItemCount.
		/// </summary>
		internal Size LastItemSize { get; set; }
		private Rect LastViewPortRect { get; set; }
		
		protected override Size MeasureOverride(Size constraint)
		{
			Size retv = base.MeasureOverride(constraint);
			var scrollViewer = VisualUtil.FindVisualParent<ScrollViewer>(this);
			// Viewport in content coordinates: its top is the current vertical offset, so item
			// rectangles are compared against what is on screen now.
			var viewPortRect = new Rect(0,  scrollViewer.VerticalOffset, scrollViewer.ViewportWidth, scrollViewer.ViewportHeight);
			LastViewPortRect = viewPortRect;
			
			// The panel's point at the current vertical offset, mapped into scroll viewer
			// coordinates, becomes the top-left origin of the item grid.
			var positionZeroPoint = TranslatePoint(new Point(0,  scrollViewer.VerticalOffset), scrollViewer);
			var parentRect = new Rect(positionZeroPoint.X, positionZeroPoint.Y, retv.Width, retv.Height);
			var listBoxItems = VisualUtil.FindVisualChilds<ListBoxItem>(this);
			var listBoxItemCount = listBoxItems?.Count;
			Size itemSize = Size.Empty;
			
			if (listBoxItems != null && listBoxItemCount > 0) {
				itemSize = listBoxItems[0].DesiredSize;
			}
			
			if (!itemSize.IsEmpty) {
				LastItemSize = itemSize;
				// Column count is the whole number of item widths that fit the measured width;
				// e.g. a 500-wide panel with 120-wide items gives 4 columns, so item 9 lands in
				// column 9%4=1, row 9/4=2.
				var colum = (int)(parentRect.Width / itemSize.Width) ;
				var myItemPos = new Rect(0,0,itemSize.Width, itemSize.Height);
				for ( var i = 0; i < listBoxItemCount; i ++) {
					myItemPos.X = myItemPos.Width * (i % colum) + parentRect.X;
					myItemPos.Y = myItemPos.Height * (i / colum) + parentRect.Y;
					
					var listBoxItem = listBoxItems[i];
					
					var itemData = listBoxItem.DataContext as ImageItem;
					// Every item must be bound to an ImageItem and contain an Image; anything else
					// throws NotSupportedException during layout.
					if (itemData == null) throw new NotSupportedException();
					
					var image = VisualUtil.FindVisualChild<Image>(listBoxItem);
					if (image == null) throw new NotSupportedException();
					
					// Items overlapping the viewport (and not at Y 0) get a thumbnail only when
					// none is set yet, so scrolling does not reload them; all other items have
					// their source set to null.
					if (myItemPos.IntersectsWith(viewPortRect) && myItemPos.Y != 0) {
						if (image.Source == null) {
							AsyncImageBehavior.SetAsyncThumbnailSource(image, new Uri(itemData.ThumbnailPath));
						}
					} else {
						AsyncImageBehavior.SetAsyncThumbnailSource(image, null);
					}
				}
			}
			
			return retv;
		}
		
		/// <summary>
		/// Estimates the height of itemCount items from the last measured item size and viewport
		/// width, using decimal so Floor and Ceiling work on exact values. With a 500-wide viewport
		/// and 120-wide items, 4 columns fit: 3 items give one row height, 10 items give
		/// ceiling(10/4)=3 rows. A measure pass must have recorded a nonzero item width first,
		/// since the decimal division by zero throws.
		/// </summary>
		public double GetGroupPositionFromItemCount(int  itemCount)
		{
			var itemHeight = (decimal)LastItemSize.Height;
			var itemWidth = (decimal)LastItemSize.Width;
			
			var colum = Math.Floor(((decimal)LastViewPortRect.Width) / itemWidth);
			return (double) (((colum > itemCount) )? itemHeight : (Math.Ceiling((decimal)itemCount / colum) * itemHeight));
		}
	}
}
