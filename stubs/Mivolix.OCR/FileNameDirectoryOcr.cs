// Stand-in for the OCR engine's file-name API (Mivolix.OCR, .Parameter, .FileName_Directory), which
// reads a scanned page and suggests file names, folders and a date from its text. The engine is an
// outside host; this stand-in recognises no text, so every suggestion list comes back empty.
using System;
using System.Collections.Generic;
using Mivolix.OCR.Parameter;

namespace Mivolix.OCR
{
    /// <summary>Recognition languages of the engine.</summary>
    public enum OCRLanguage
    {
        English,
        French,
        German,
        Italian,
        Spanish,
        Portuguese,
        Dutch,
        Norwegian,
        Swedish,
        Finnish,
        Danish,
        Russian,
        Ukrainian,
        Polish,
        Czech,
        Hungarian,
        Romanian,
        Slovakian,
        Greek,
        Turkish,
        Japanese,
        Korean,
        ChineseSimplified,
        ChineseTraditional,
        Vietnamese,
        Arabic,
        Malay,
        Thai,
        Hebrew,
    }

    /// <summary>A piece of recognised text and where it is on the page, in pixels.</summary>
    public class OcredObject
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Value { get; set; }
    }

    public class OcredObjectList
    {
        public List<OcredObject> OcredList { get; } = new List<OcredObject>();
    }
}

namespace Mivolix.OCR.Parameter
{
    /// <summary>How far the page is turned to the left.</summary>
    public enum RotationAngle
    {
        TurnLeft0,
        TurnLeft90,
        TurnLeft180,
        TurnLeft270,
        // The same turns under the names the receipt manager (012) uses.
        None = TurnLeft0,
        Left = TurnLeft90,
        UpSideDown = TurnLeft180,
        Right = TurnLeft270,
    }

    public class OCRImageSizeInfo
    {
        public int height { get; set; }
        public int width { get; set; }
        public int resolution { get; set; }
    }

    public class FileNameDirectoryOcrParameter
    {
        public RotationAngle Angle { get; set; }
        public string CurrentDirectory { get; set; }
        public string[] UserFilenameKeyword { get; set; }
        public OCRImageSizeInfo OCRImageSizeInfo { get; set; }
    }
}

namespace Mivolix.OCR.FileName_Directory
{
    /// <summary>Suggestions read from one page.</summary>
    public class FileNameDirectoryOcredData
    {
        public OcredObjectList FileNameSuggestList { get; } = new OcredObjectList();
        public OcredObjectList DirectorySuggestList { get; } = new OcredObjectList();
        public OcredObject DateInfo { get; set; }
    }

    public class FileNameDirectoryOcrContext : IDisposable
    {
        internal FileNameDirectoryOcrContext(List<OCRLanguage> languages)
        {
            Languages = languages;
        }

        public List<OCRLanguage> Languages { get; }

        /// <summary>Reads the page file; the stand-in recognises no text.</summary>
        public FileNameDirectoryOcredData DoOcr(string imageFile, FileNameDirectoryOcrParameter parameter)
        {
            return new FileNameDirectoryOcredData();
        }

        public void Dispose()
        {
        }
    }

    public static class FileNameDirectoryOcrContextFactory
    {
        /// <summary>A context for the engine installed in the given folders, for the languages.</summary>
        public static FileNameDirectoryOcrContext Create(string moduleDirectory, string ocrBasePath, List<OCRLanguage> languages)
        {
            return new FileNameDirectoryOcrContext(languages);
        }
    }
}
