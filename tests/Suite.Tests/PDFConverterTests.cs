/*
 * Drives the PDF converter's command parser and output-folder set-up, which are non-public,
 * through reflection. Parse builds a parser through its non-public constructor, runs its Parse on
 * the arguments and returns that same instance, so Get can read the parsed properties back.
 * SetupOutDir is then handed the same instance and fills in its OutDir. The tests cover option
 * reading, DPI limits, the format fallback, and the failures for a missing or absent file.
 */
using System;
using System.IO;
using System.Reflection;
using PDFConverter;
using Xunit;

namespace Suite.Tests
{
    // PDFConverter's Main renders through WPF imaging, which does not run under Mono; its parser and
    // its output folder set-up (internal, so reached by reflection) are the program's own classes.
    public class PDFConverterTests
    {
        /// <summary>
        /// Reached through the assembly of the public Result enum, since the parser type cannot be
        /// named in code here.
        /// </summary>
        static readonly Type ParserType = typeof(Result).Assembly.GetType("PDFConverter.CommandParser");
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;

        static object Parse(out Result result, params string[] args)
        {
            // The true argument lets Activator use a non-public constructor.
            object cmd = Activator.CreateInstance(ParserType, true);
            result = (Result)ParserType.GetMethod("Parse", Members).Invoke(cmd, new object[] { args });
            return cmd;
        }

        static object Get(object cmd, string name) => ParserType.GetProperty(name, Members).GetValue(cmd);

        [Fact]
        public void ParseReadsTheOptionsAndClampsTheDpi()
        {
            string pdf = Path.GetTempFileName();
            try
            {
                // Option names match in any case (/PASSWORD, /fmt:JPG), /dpi:1000 is held down to
                // 600, and the unknown /other does not make the parse fail.
                object cmd = Parse(out Result result, "/file:" + pdf, "/PASSWORD:secret", "/outdir:out", "/dpi:1000", "/fmt:JPG", "/other");
                Assert.Equal(Result.Success, result);
                Assert.Equal(pdf, Get(cmd, "FilePath"));
                Assert.Equal("secret", Get(cmd, "Password"));
                Assert.Equal("out", Get(cmd, "OutDir"));
                Assert.Equal(600, Get(cmd, "DPI"));
                Assert.Equal(OUT_FMT.jpg, Get(cmd, "OutFmt"));

                // Below the range the DPI is raised to 75, and a format name outside the enum
                // falls back to png.
                cmd = Parse(out result, "/file:" + pdf, "/dpi:10", "/fmt:gif");
                Assert.Equal(75, Get(cmd, "DPI"));
                Assert.Equal(OUT_FMT.png, Get(cmd, "OutFmt"));

                // A DPI that is not a number leaves the DPI at 200.
                cmd = Parse(out result, "/file:" + pdf, "/dpi:high");
                Assert.Equal(200, Get(cmd, "DPI"));
            }
            finally
            {
                File.Delete(pdf);
            }
        }

        [Fact]
        public void ParseRejectsAMissingFile()
        {
            Parse(out Result result, "/file:" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf"));
            Assert.Equal(Result.InvalidParameter, result);
            // With no /file: at all the parse fails too, even though the DPI given is valid.
            Parse(out result, "/dpi:300");
            Assert.Equal(Result.InvalidParameter, result);
        }

        // With no /outdir: the pages go into a folder beside the PDF, named after it, which is made.
        [Fact]
        public void SetupOutDirMakesTheFolderBesideThePdf()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                string pdf = Path.Combine(dir, "scan.pdf");
                File.WriteAllText(pdf, "%PDF-1.4");
                object cmd = Parse(out Result result, "/file:" + pdf);
                MethodInfo setup = typeof(Result).Assembly.GetType("PDFConverter.Program").GetMethod("SetupOutDir", Members);
                Assert.Equal(Result.Success, setup.Invoke(null, new[] { cmd }));
                Assert.Equal(Path.Combine(dir, "scan"), Get(cmd, "OutDir"));
                Assert.True(Directory.Exists(Path.Combine(dir, "scan")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
