using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EPPlus.Util
{
    /// <summary>
    /// Attached property that loads an Image's thumbnail off the UI thread. Setting a URI starts
    /// the load and the image shows it when done; setting null clears the image at once.
    /// </summary>
    public static class AsyncImageBehavior
    {
        private static readonly int ThumbnailDecodeWidth = 256;

        public static readonly DependencyProperty AsyncThumbnailSourceProperty =
            DependencyProperty.RegisterAttached("AsyncThumbnailSource", typeof(Uri), typeof(AsyncImageBehavior),
                new PropertyMetadata(null, OnAsyncThumbnailSourceChanged));

        public static Uri GetAsyncThumbnailSource(Image image)
        {
            return (Uri)image.GetValue(AsyncThumbnailSourceProperty);
        }

        public static void SetAsyncThumbnailSource(Image image, Uri value)
        {
            image.SetValue(AsyncThumbnailSourceProperty, value);
        }

        private static void OnAsyncThumbnailSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var image = obj as Image;
            if (image == null)
            {
                return;
            }
            var uri = e.NewValue as Uri;
            if (uri == null)
            {
                image.Source = null;
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.DecodePixelWidth = ThumbnailDecodeWidth;
                    bitmap.UriSource = uri;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    return bitmap;
                }
                catch (Exception)
                {
                    return null;
                }
            }).ContinueWith(task =>
            {
                // A later setting wins: the result is dropped when the property has moved on.
                if (task.Result != null && Equals(GetAsyncThumbnailSource(image), uri))
                {
                    image.Source = task.Result;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
