// Stand-in for ImageProcessProvider.exe, the image-processing engine that ScanSmart (009,
// ImageProcessor) starts beside itself with "/SettingFile <ini>". It reads the INI's key=value lines
// and leaves one image in the OUTPUT folder:
// - CROP=1: the area CROP_RECT_LEFT/TOP/RIGHT/BOTTOM (the bounds of the crop frame, which is turned
//   by CROP_ANGLE tenths of a degree about the area's centre), CROP_SIZE_W x CROP_SIZE_H pixels, PNG;
// - STITCH=1 (side by side) or 2 (one above the other): INPUT and INPUT2, each turned clockwise by
//   INPUT_ORIENTATION / INPUT2_ORIENTATION degrees, joined on white, PNG;
// - anything else (auto-crop, enhancement, red-eye, colour restoration, text enhancement: the
//   engine's own work): INPUT handed on unchanged.
// Exit code 0 done, 10 out of memory, 11 any other failure (a missing setting, an unreadable image).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace ImageProcessProvider
{
	internal static class Program
	{
		private const int ResultMemError = 10;
		private const int ResultOtherError = 11;

		private static int Main(string[] args)
		{
			if (args.Length != 2 || !args[0].Equals("/SettingFile", StringComparison.OrdinalIgnoreCase) || !File.Exists(args[1]))
			{
				Console.Error.WriteLine("usage: ImageProcessProvider /SettingFile <ini>");
				return ResultOtherError;
			}
			var setting = new Dictionary<string, string>();
			foreach (var line in File.ReadAllLines(args[1]))
			{
				int at = line.IndexOf('=');
				if (at > 0)
				{
					setting[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim().Trim('"');
				}
			}
			try
			{
				string input = setting["INPUT"];
				string result = Path.Combine(setting["OUTPUT"], "result");
				if (Value(setting, "CROP") == 1)
				{
					using (var source = new Bitmap(input))
					using (var cropped = Crop(source, setting))
					{
						cropped.Save(result + ".png", ImageFormat.Png);
					}
				}
				else if (Value(setting, "STITCH") != 0)
				{
					using (var first = Turned(input, Value(setting, "INPUT_ORIENTATION")))
					using (var second = Turned(setting["INPUT2"], Value(setting, "INPUT2_ORIENTATION")))
					using (var stitched = Stitch(first, second, Value(setting, "STITCH") == 2))
					{
						stitched.Save(result + ".png", ImageFormat.Png);
					}
				}
				else
				{
					File.Copy(input, result + Path.GetExtension(input));
				}
				return 0;
			}
			catch (OutOfMemoryException)
			{
				return ResultMemError;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return ResultOtherError;
			}
		}

		private static int Value(Dictionary<string, string> setting, string key)
		{
			return setting.TryGetValue(key, out var value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
		}

		/// <summary>The frame's picture, turned upright: its centre is the area's centre.</summary>
		private static Bitmap Crop(Bitmap source, Dictionary<string, string> setting)
		{
			var cropped = new Bitmap(Value(setting, "CROP_SIZE_W"), Value(setting, "CROP_SIZE_H"));
			cropped.SetResolution(source.HorizontalResolution, source.VerticalResolution);
			using (var graphics = Graphics.FromImage(cropped))
			{
				graphics.Clear(Color.White);
				graphics.TranslateTransform(cropped.Width / 2f, cropped.Height / 2f);
				graphics.RotateTransform(Value(setting, "CROP_ANGLE") / 10f);
				graphics.TranslateTransform(-(Value(setting, "CROP_RECT_LEFT") + Value(setting, "CROP_RECT_RIGHT")) / 2f,
					-(Value(setting, "CROP_RECT_TOP") + Value(setting, "CROP_RECT_BOTTOM")) / 2f);
				graphics.DrawImage(source, 0, 0, source.Width, source.Height);
			}
			return cropped;
		}

		private static Bitmap Turned(string file, int degrees)
		{
			var image = new Bitmap(file);
			image.RotateFlip(degrees == 90 ? RotateFlipType.Rotate90FlipNone
				: degrees == 180 ? RotateFlipType.Rotate180FlipNone
				: degrees == 270 ? RotateFlipType.Rotate270FlipNone : RotateFlipType.RotateNoneFlipNone);
			return image;
		}

		private static Bitmap Stitch(Bitmap first, Bitmap second, bool vertical)
		{
			var stitched = vertical
				? new Bitmap(Math.Max(first.Width, second.Width), first.Height + second.Height)
				: new Bitmap(first.Width + second.Width, Math.Max(first.Height, second.Height));
			stitched.SetResolution(first.HorizontalResolution, first.VerticalResolution);
			using (var graphics = Graphics.FromImage(stitched))
			{
				graphics.Clear(Color.White);
				graphics.DrawImage(first, 0, 0, first.Width, first.Height);
				graphics.DrawImage(second, vertical ? 0 : first.Width, vertical ? first.Height : 0, second.Width, second.Height);
			}
			return stitched;
		}
	}
}
