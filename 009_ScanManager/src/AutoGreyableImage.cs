using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ScanManager

{
    /// <summary>
    /// See:
    /// https://stackoverflow.com/questions/11059179/images-in-wpf-how-to-greyscale-image-when-disabled-leaving-original-when-enabled
    /// </summary>
    public class AutoGreyableImage : System.Windows.Controls.Image//<--WPF標準のImageコントロールを継承
    {
        #region Constructors

        static AutoGreyableImage()
        {
            //IsEnabledプロパティの依存的プロパティ値を変更と同時に、グレイスケール化したり戻したりする
            try
            {
                // Makes every IsEnabled change on this control pass through the greying handler.
                IsEnabledProperty.OverrideMetadata(typeof(AutoGreyableImage), new FrameworkPropertyMetadata(true, OnAutoGreyScaleImageIsEnabledPropertyChanged));
            }
            catch
            { 
            }
        }

        #endregion // Constructors

        #region Instance Members

        private static void OnAutoGreyScaleImageIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        { 
            // The DependencyObject should always be an instance of AutoGreyableImage since we are just attaching an event
            // handler to IsEnabledProperty in the static constructor and everything else is private.
            AutoGreyableImage image = source as AutoGreyableImage;

            try
            {
                bool isEnabled = Convert.ToBoolean(args.NewValue, System.Globalization.CultureInfo.InvariantCulture);
                if (image != null)
                {
                    if (!isEnabled)
                    {
                       // Reloads the original from its URI, so this only works when Source is
                       // URI-based. Other sources throw, and the throw is ignored.
                       BitmapImage colorBitmap = new BitmapImage(new Uri(image.Source.ToString()));
                        // The grey format drops transparency, so the original bitmap is reused as
                        // an opacity mask to keep transparent areas clear.
                        image.Source = new FormatConvertedBitmap(colorBitmap, PixelFormats.Gray32Float, null, 0.0);//ソース画像をグレイスケール化する

                       image.OpacityMask = new ImageBrush(colorBitmap);//画像を透過マスクにする
                        image.Opacity = 0.25;
                    }
                    else
                    { 
                        // If the original image source is ever re-enabled then reassign the original source and remove the
                        // opacity mask.
                        image.Source = ((FormatConvertedBitmap)image.Source).Source;
                        image.OpacityMask = null;
                        image.Opacity = 1.0; 
                    }
                }
            }
            catch
            { 
            }
        }

        #endregion // Instance Members
     }
}
