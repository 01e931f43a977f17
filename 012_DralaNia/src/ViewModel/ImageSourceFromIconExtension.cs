/*
 * Lets XAML use a System.Drawing.Icon as a WPF image; the icon can be given as an attribute, a
 * constructor argument or element content, and ProvideValue converts its handle to a BitmapSource
 * at full size.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace DralaNia.ViewModel
{
    [ContentProperty(nameof(Icon))]
    public class ImageSourceFromIconExtension : MarkupExtension
    {
        public System.Drawing.Icon Icon
        {
            get;
            set;
        }

        public ImageSourceFromIconExtension()
        {
        }

        public ImageSourceFromIconExtension(System.Drawing.Icon icon)
        {
            this.Icon = icon;
        }

        /// <summary>
        /// Icon must be set first, because a null Icon throws when its Handle is read.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var imageSource = Imaging.CreateBitmapSourceFromHIcon(
                Icon.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            return imageSource;
        }
    }
}
