/*
 * Picks one frame from a multi-image icon given as a Uri value, matching the pixel width passed as
 * the converter parameter.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Globalization;

namespace DralaNia.View
{
	public class IconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			BitmapDecoder decoder = BitmapDecoder.Create((Uri)value, BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);
			var size = int.Parse(parameter?.ToString() ?? "0", CultureInfo.InvariantCulture);
			// Widths are rounded before comparing; a missing parameter means size 0.
			var frame = decoder.Frames.SingleOrDefault(f => (int)Math.Round(f.Width) == size);
			if (frame == null) {
				// With no match the narrowest frame is used, so asking for 20 from frames of 16,
				// 32 and 48 returns the 16 frame.
				frame = decoder.Frames.OrderBy(f => f.Width).First();
			}
			return frame;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
