/*
 * Converts each page of a PDF into a separate JPEG or PNG image and returns a Result value as the
 * process exit code. Main parses the arguments, lets SetupOutDir fill in and create the output
 * folder, then opens the document with PDFium using the optional password. Each page is rendered
 * into a 32-bit WPF bitmap sized from the chosen DPI and written as <input name>_<index><ext> in
 * that folder. Any exception raised while opening, rendering or saving ends the run with
 * ConvertFailer.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using PDFiumSharp;

namespace PDFConverter
{
    public enum OUT_FMT
    {
        jpg,
        png
    }

    public enum Result
    {
        Success,
        InvalidParameter,
        ConvertFailer,
        PasswordError,
        IOError
    }

    class Program
    {
        static int Main(string[] args)
        {
            var cmd = new CommandParser();
            Result res = cmd.Parse(args);
            if(res != Result.Success)
            {
                // The exit code is the enum's integer value, e.g. InvalidParameter gives 1.
                return (int)res;
            }

            try
            {
                // OutDir setup.
                if(SetupOutDir(cmd) != Result.Success)
                {
                    // SetupOutDir has to run before conversion, because it may assign OutDir,
                    // which the file names below are built from.
                    return (int)Result.IOError;
                }

                // Convert PDF file.
                using (var doc = new PdfDocument(cmd.FilePath, cmd.Password))
                {
                    int cnt = 0;
                    int dpi = cmd.DPI;
                    string ext;
                    switch (cmd.OutFmt)
                    {
                        case OUT_FMT.jpg:
                            ext = ".jpg";
                            break;
                        default:
                            ext = ".png";
                            break;
                    }

                    // cnt starts at zero, so the first page is written as name_0 and the third as
                    // name_2.
                    foreach (var page in doc.Pages)
                    {
                        string fname = Path.Combine(
                            cmd.OutDir, 
                            Path.GetFileNameWithoutExtension(cmd.FilePath) + string.Format("_{0}", cnt++) + ext);

                        // PDF page sizes are in points, 1/72 inch, so pixels = points × dpi / 72;
                        // a 612-point-wide page at 200 DPI gives 1700 pixels. The long cast comes
                        // before the multiplication.
                        var map = new WriteableBitmap(
                            (int)((long)page.Width * dpi / 72), (int)((long)page.Height * dpi / 72), dpi, dpi,
                            System.Windows.Media.PixelFormats.Bgra32, null);
                        PDFiumSharp.RenderingExtensionsWpf.Render(page, map, PageOrientations.Normal, RenderingFlags.None);

                        // FileMode.Create overwrites an image left from an earlier run with the
                        // same name.
                        using (var fs = new FileStream(fname, FileMode.Create))
                        {
                            if(cmd.OutFmt == OUT_FMT.jpg)
                            {
                                var enc = new JpegBitmapEncoder();
                                enc.Frames.Add(BitmapFrame.Create(map));
                                enc.Save(fs);
                            }
                            else
                            {
                                var enc = new PngBitmapEncoder();
                                enc.Frames.Add(BitmapFrame.Create(map));
                                enc.Save(fs);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Failer : convert pdf.");
                return (int)Result.ConvertFailer;
            }

            return (int)Result.Success;
        }

        static Result SetupOutDir(CommandParser cmd)
        {
            if(string.IsNullOrEmpty(cmd.OutDir))
            {
                // With no /outdir, output goes to a folder named after the PDF beside it, e.g.
                // C:\docs\a.pdf gives C:\docs\a.
                cmd.OutDir = Path.Combine(Path.GetDirectoryName(cmd.FilePath), Path.GetFileNameWithoutExtension(cmd.FilePath));
            }

            if(!Directory.Exists(cmd.OutDir))
            {
                try
                {
                    // CreateDirectory also creates any missing parent folders; a failure is
                    // reported as IOError rather than an exception.
                    Directory.CreateDirectory(cmd.OutDir);
                }
                catch(Exception)
                {
                    Console.WriteLine("Failer : create directory.");
                    return Result.IOError;
                }
            }

            return Result.Success;
        }
    }
}
