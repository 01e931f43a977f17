// Test-only stand-ins. Mono has no WPF and cannot load App or AppConfig out of EPPlus.exe, so the
// WPF types that App.xaml.cs and AppConfig.cs name are given here in their plainest form, with the
// EPPlus classes they reach that touch WPF (windows, PrintManager) and the WPF-bound helpers. Nothing here is under test; the tests run App's argument parsing,
// AppConfig and CommandLineArgsNotifier, which are compiled from 001_EPPlus/src unchanged.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

[assembly: InternalsVisibleTo("Suite.Tests")]

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);
    public delegate void ExitEventHandler(object sender, ExitEventArgs e);

    public class StartupEventArgs : EventArgs
    {
        public string[] Args { get; set; }
    }

    public class ExitEventArgs : EventArgs
    {
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class Application
    {
        public event StartupEventHandler Startup;
        public event ExitEventHandler Exit;
        public event Threading.DispatcherUnhandledExceptionEventHandler DispatcherUnhandledException;

        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();

        public void Shutdown()
        {
        }
    }
}

namespace System.Windows.Threading
{
    public delegate void DispatcherUnhandledExceptionEventHandler(object sender, DispatcherUnhandledExceptionEventArgs e);

    public class DispatcherUnhandledExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }

    /// <summary>Drops what it is given: no message loop runs in the tests.</summary>
    public class Dispatcher
    {
        public object BeginInvoke(Delegate method, params object[] args)
        {
            return null;
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
        }
    }
}

// App.xaml.cs names these namespaces in using lines only.
namespace System.Windows.Documents { internal static class Unused { } }
namespace System.Windows.Ink { internal static class Unused { } }

namespace Tategaki
{
    public class TategakiText
    {
        public static IEnumerable<string> AvailableFonts { get { return new string[0]; } }
    }
}

namespace EPPlus.UI
{
    public class CommonProgressDialog
    {
        public class ProgressInfo
        {
            public ProgressInfo(int value, bool isDeterminate)
            {
            }
        }
    }
}

namespace EPPlus.Views
{
    public class MainWindow
    {
        public void Show()
        {
        }
    }
}

namespace EPPlus.Dialog
{
    /// <summary>The address-book import checks honorifics against this list (as in SendeeEditDialog.xaml.cs).</summary>
    public class SendeeEditDialog
    {
        public static List<string> Honorifics = new List<string>
        {
            "", "様", "殿", "御中", "先生", "君", "ちゃん", "くん", "さん", "さま", "宛", "行"
        };
    }

    public class SplashWindow
    {
        public int ProgressValue { get; set; }

        public void Show()
        {
        }

        public void Close()
        {
        }
    }
}

namespace EPPlus.Util
{
    public static partial class MessageBoxUtil
    {
        public static void ShowError(string message)
        {
        }

        public static void ShowAlert(string message)
        {
        }
    }

    public static class ScreenUtil
    {
        public static bool CheckScreenSize()
        {
            return true;
        }
    }

    public static class FontUtil
    {
        public static string DefaultFontFamilyNameForEditItem { get { return "Default"; } }
    }
}

namespace EPPlus.Data
{
    public partial class PrintManager
    {
        public static PrintManager GetInstance()
        {
            return new PrintManager();
        }

        public static bool IsInstalledPrinterDriver(ref bool isExists)
        {
            return true;
        }

        public static bool AllSimpleDriver()
        {
            return false;
        }

        public string PrinterTypeValue { get { return ""; } }
    }
}
