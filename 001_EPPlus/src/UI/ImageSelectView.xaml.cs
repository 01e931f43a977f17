/*
 * Code-behind for a user control whose list box shows the shared SelectedImageItems collection.
 * The constructor binds the list box directly to that singleton, so AddListBoxImage adds to the
 * same collection the view displays; it ignores paths that don't exist on disk and paths already
 * present as a thumbnail path. Clicking the control moves keyboard focus to the list box.
 * ScrollIntoEndView and Refresh let callers scroll to the last item or re-read the item view.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
	/// <summary>
	/// ImageSelectView.xaml の相互作用ロジック
	/// </summary>
	public partial class ImageSelectView : UserControl
	{
		public ObservableCollection<ImageItem> ItemsSource {
			get { return (ObservableCollection<ImageItem>) GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}
		
		public static readonly DependencyProperty ItemsSourceProperty
			= DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<ImageItem>),
			                              typeof(ImageSelectView), new FrameworkPropertyMetadata(null));
		
		public ImageSelectView()
		{
			InitializeComponent();
			ImageListBox.ItemsSource = SelectedImageItems.GetInstance();
			ImageListBox.PreviewMouseLeftButtonDown += ImageListBox_PreviewMouseLeftButtonDown;
			MouseLeftButtonDown += SelectedImageBrowser_MouseLeftButtonDown;
		}

		private void SelectedImageBrowser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Keyboard focus goes to the list box, so its key navigation works after a click
			// anywhere on the control.
			Keyboard.Focus(ImageListBox);
		}
		
		private void ImageListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var sourceElement = e.OriginalSource as FrameworkElement;
			if (sourceElement == null) return;
			var data = sourceElement.DataContext as ImageItem;
		}

		
		private void AddImageButton_Click(object sender, RoutedEventArgs e)
		{
		}

		internal void ScrollIntoEndView()
		{
			// The list must hold at least one item, since the last index is Count-1.
			ImageListBox.ScrollIntoView(ImageListBox.Items[ImageListBox.Items.Count-1]);
		}
		
		public void AddListBoxImage(string imagePath)
		{
			if (!File.Exists(imagePath)) {
				return;
			}
			var itemsSource = SelectedImageItems.GetInstance();
			foreach (var item in itemsSource) {
				// Duplicates are found by exact, case-sensitive string comparison of the path.
				if (item.ThumbnailPath == imagePath) {
					return;
				}
			}
			var imageData = new ImageItem(imagePath);
			itemsSource.Add(imageData);
		}
		
		public void Refresh()
		{
			ImageListBox.Items?.Refresh();
		}
		
		/// <summary>
		/// Routed event arguments carrying the path of a chosen image; ImagePath is set only
		/// through the constructor.
		/// </summary>
		public sealed class ImageSelectedEventArgs : RoutedEventArgs
		{
			public ImageSelectedEventArgs (string imagePath)
			{
				ImagePath = imagePath;
			}
			public string ImagePath { get ; private set; }
		}
	}
}
