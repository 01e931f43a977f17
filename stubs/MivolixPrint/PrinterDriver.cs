// Stand-in for MivolixPrint.dll, the vendor's interface to its printer drivers, a host that cannot
// be had here. It answers from a plain table what EPPlus asks of a driver: which models are
// installed, whether a model's driver is the simple one or supports photo printing settings, and
// each model's media (paper sizes), media types, paper feeders and print qualities. It has no
// printer to ask, so it reports every model connected with no paper of its own loaded.
using System.Collections.Generic;
using System.Linq;

namespace MivolixPrint
{
    /// <summary>A paper size a model prints on. Sizes are in millimetres.</summary>
    public class PrintMedia
    {
        public string Id { get; set; }
        public int Value { get; set; }
        public string Name { get; set; }
        public double WidthMm { get; set; }
        public double HeightMm { get; set; }
        public bool CanBorderless { get; set; }
        public bool IsDiscLabel { get; set; }
        public bool IsDiscJacket { get; set; }
    }

    /// <summary>A named value of one of a model's setting lists.</summary>
    public class SettingItem
    {
        public int Value { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }

    public class PrinterModel
    {
        public string Name { get; set; }
        public bool IsSimpleDriver { get; set; }
        public bool IsPicSupported { get; set; }
        public bool IsCompositeImagePrintSupported { get; set; }
        /// <summary>Prints A5 with a 10 mm margin.</summary>
        public bool IsA5With10mmMargin { get; set; }
        public List<PrintMedia> Medias { get; set; } = new List<PrintMedia>();
        public List<SettingItem> MediaTypes { get; set; } = new List<SettingItem>();
        public List<SettingItem> PaperFeeders { get; set; } = new List<SettingItem>();
        public List<SettingItem> PrintQualities { get; set; } = new List<SettingItem>();
    }

    /// <summary>What a model reports of itself.</summary>
    public class PrinterStatus
    {
        public bool IsConnected { get; set; }
        /// <summary>The media the printer has loaded, or null when it does not say.</summary>
        public string LoadedMediaId { get; set; }
    }

    public static class PrinterDriver
    {
        private static readonly PrintMedia Postcard = new PrintMedia { Id = "HG", Value = 1, Name = "Postcard", WidthMm = 100, HeightMm = 148, CanBorderless = true };
        private static readonly PrintMedia L = new PrintMedia { Id = "L", Value = 2, Name = "L", WidthMm = 89, HeightMm = 127, CanBorderless = true };
        private static readonly PrintMedia L2 = new PrintMedia { Id = "2L", Value = 3, Name = "2L", WidthMm = 127, HeightMm = 178, CanBorderless = true };
        private static readonly PrintMedia KG = new PrintMedia { Id = "KG", Value = 4, Name = "KG (4 x 6 in)", WidthMm = 102, HeightMm = 152, CanBorderless = true };
        private static readonly PrintMedia A5 = new PrintMedia { Id = "A5", Value = 5, Name = "A5", WidthMm = 148, HeightMm = 210, CanBorderless = false };
        private static readonly PrintMedia A4 = new PrintMedia { Id = "A4", Value = 6, Name = "A4", WidthMm = 210, HeightMm = 297, CanBorderless = true };
        private static readonly PrintMedia Disc = new PrintMedia { Id = "CD", Value = 7, Name = "CD/DVD label", WidthMm = 120, HeightMm = 120, IsDiscLabel = true };
        private static readonly PrintMedia Jacket = new PrintMedia { Id = "JK", Value = 8, Name = "CD/DVD jacket", WidthMm = 121, HeightMm = 121, IsDiscJacket = true, CanBorderless = true };

        private static readonly List<SettingItem> PhotoMediaTypes = new List<SettingItem>
        {
            new SettingItem { Value = 340, Name = "Plain paper", IsDefault = true },
            new SettingItem { Value = 1, Name = "Photo paper" },
            new SettingItem { Value = 2, Name = "Postcard (inkjet)" },
        };

        private static readonly List<SettingItem> Qualities = new List<SettingItem>
        {
            new SettingItem { Value = 1, Name = "Standard", IsDefault = true },
            new SettingItem { Value = 2, Name = "High" },
        };

        private static readonly List<PrinterModel> Models = new List<PrinterModel>
        {
            new PrinterModel
            {
                Name = "MIVOLIX EP-880A Series", IsPicSupported = true, IsCompositeImagePrintSupported = true,
                Medias = { Postcard, L, L2, KG, A5, A4, Disc, Jacket },
                MediaTypes = PhotoMediaTypes,
                PaperFeeders = { new SettingItem { Value = 0, Name = "Rear tray", IsDefault = true }, new SettingItem { Value = 1, Name = "Cassette" } },
                PrintQualities = Qualities,
            },
            new PrinterModel
            {
                Name = "MIVOLIX PX-105 Series", IsPicSupported = true, IsA5With10mmMargin = true,
                Medias = { Postcard, L, KG, A5, A4 },
                MediaTypes = PhotoMediaTypes,
                PaperFeeders = { new SettingItem { Value = 0, Name = "Rear tray", IsDefault = true } },
                PrintQualities = Qualities,
            },
            new PrinterModel
            {
                Name = "MIVOLIX PX-S160T Series", IsSimpleDriver = true,
                Medias = { A4 },
                MediaTypes = { new SettingItem { Value = 340, Name = "Plain paper", IsDefault = true } },
                PaperFeeders = { new SettingItem { Value = 0, Name = "Rear tray", IsDefault = true } },
                PrintQualities = Qualities,
            },
        };

        /// <summary>The models whose drivers are installed.</summary>
        public static IList<PrinterModel> GetInstalledModels()
        {
            return Models.ToList();
        }

        /// <summary>The installed model of that name, or null.</summary>
        public static PrinterModel FindModel(string name)
        {
            return Models.FirstOrDefault(model => model.Name == name);
        }

        public static PrinterStatus GetStatus(string name)
        {
            return new PrinterStatus { IsConnected = FindModel(name) != null };
        }
    }
}
