/*
 * Turns command-line switches of the form /name:value into the settings for a conversion run and
 * checks that the input file exists. Switch names match case-insensitively, unrecognised arguments
 * are skipped, and a repeated switch overwrites the earlier value. Parse must run before the
 * properties are read, because only it fills them and applies the DPI and format rules.
 */
using System;
using System.IO;

namespace PDFConverter
{
    internal class CommandParser
    {
        internal string FilePath
        {
            get;
            set;
        }

        internal string Password
        {
            get;
            set;
        }

        internal string OutDir
        {
            get;
            set;
        }

        internal int DPI { get; set; } = 200;

        internal OUT_FMT OutFmt { get; set; } = OUT_FMT.png;

        internal Result Parse(string[] args)
        {
            foreach(var arg in args)
            {
                if (arg.StartsWith("/file:", StringComparison.OrdinalIgnoreCase))
                {
                    // The offset is the name plus one for the leading slash, so "/file:a.pdf"
                    // gives 5 + 1 = 6 and yields "a.pdf".
                    FilePath = arg.Substring("file:".Length + 1);
                }
                else if (arg.StartsWith("/password:", StringComparison.OrdinalIgnoreCase))
                {
                    Password = arg.Substring("password:".Length + 1);
                }
                else if (arg.StartsWith("/outdir:", StringComparison.OrdinalIgnoreCase))
                {
                    OutDir = arg.Substring("outdir:".Length + 1);
                }
                else if (arg.StartsWith("/dpi:", StringComparison.OrdinalIgnoreCase))
                {
                    // A value that is not an integer leaves DPI at its current value, 200 unless
                    // set earlier.
                    if (int.TryParse(arg.Substring("dpi:".Length + 1), out var dpi))
                    {
                        // Clamps to 75..600, e.g. /dpi:1000 becomes 600 and /dpi:50 becomes 75.
                        this.DPI = Math.Max(75, Math.Min(600, dpi));
                    }
                }
                else if (arg.StartsWith("/fmt:", StringComparison.OrdinalIgnoreCase))
                {
                    var fmt = arg.Substring("fmt:".Length + 1);
                    // Any value other than jpg or png leaves OutFmt unchanged.
                    if (string.Compare(fmt, "jpg", true) == 0)
                    {
                        OutFmt = OUT_FMT.jpg;
                    }
                    else if(string.Compare(fmt, "png", true) == 0)
                    {
                        OutFmt = OUT_FMT.png;
                    }
                }
            }

            // Only the input file is validated; Password and OutDir may stay null here.
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
            {
                Console.WriteLine("Invalid file name.");
                return Result.InvalidParameter;
            }

            return Result.Success;
        }
    }
}
