// Test-only stand-ins for the template data model, ProjectManager and UndoManager (compiled from
// 001_EPPlus/src unchanged, as Mono cannot load EPPlus.exe's WPF classes): the WPF types and
// helpers those files name outside the paths under test, and the members of PrintManager and
// ApfManager that they call.
// The print area is a postcard at 360 dpi, every paper size is supported, and there is no image
// enhancement and no downloaded template folder.
using System;
using System.Collections.Generic;
using System.Windows;

namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }
}

namespace System.Windows.Input
{
    public static class CommandManager
    {
        public static event EventHandler RequerySuggested;
    }
}

namespace System.Windows.Media
{
    public class ImageSource
    {
    }

    public class Geometry
    {
    }

    public class RectangleGeometry : Geometry
    {
        public RectangleGeometry(Rect rect)
        {
        }
    }

    public class EllipseGeometry : Geometry
    {
        public EllipseGeometry(Rect rect)
        {
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption
    {
        Default,
        OnLoad,
    }

    public class BitmapImage : ImageSource
    {
        public BitmapCacheOption CacheOption { get; set; }
        public IO.Stream StreamSource { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace Microsoft.Win32
{
    /// <summary>No dialog is shown in the tests: it is always cancelled.</summary>
    public class SaveFileDialog
    {
        public string Filter { get; set; }
        public string DefaultExt { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }

        public bool? ShowDialog()
        {
            return false;
        }
    }
}

namespace EPPlus.Util
{
    public static partial class MessageBoxUtil
    {
        public static MessageBoxResult ShowConfirmation(string message, string yesText, string noText)
        {
            return MessageBoxResult.No;
        }
    }

    public static class ImageUtil
    {
        public static ushort GetImageOrientation(string path)
        {
            return 1;
        }

        public static bool GetImageSize(string path, ushort orientation, out Size orgSize, out Size rotatedSize)
        {
            orgSize = rotatedSize = Size.Empty;
            return false;
        }

        public static double CalculateReducedDecodeScale(Size orgSize, Size targetSize, bool cover)
        {
            return 1.0;
        }
    }
}

namespace EPPlus.Data
{
    public partial class PrintManager
    {
        public enum ModelDependedFlag
        {
            A5_10mmMargine,
        }

        public Rect BaseRect { get; } = new Rect(0, 0, 1417, 2098);

        public bool IsSupportedPaperSize(string paperSizeId, int borderType)
        {
            return true;
        }

        public bool IsModelDependedTarget(ModelDependedFlag flag)
        {
            return false;
        }
    }

    public class ApfManager
    {
        public static class ApfModeValue
        {
            public const TemplateApfInfo.ModeEnum MODE_OFF = TemplateApfInfo.ModeEnum.off;
        }

        public static bool IsApfApplicable(string path)
        {
            return false;
        }
    }
}
