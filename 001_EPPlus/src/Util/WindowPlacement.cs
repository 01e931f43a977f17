using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace EPPlus.Util
{
    /// <summary>
    /// Keeps the main window's position, size and maximised state across runs, in the
    /// WindowPlacement setting (the Win32 WINDOWPLACEMENT as XML).
    /// </summary>
    public static class WindowPlacement
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(NativeMethod.WINDOWPLACEMENT));

        /// <summary>
        /// Puts the window back where Store left it. Called from OnSourceInitialized, before the
        /// window shows; a window that was minimised comes back in its normal state.
        /// </summary>
        public static void Restore(Window window)
        {
            var xml = Properties.Settings.Default.WindowPlacement;
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }
            try
            {
                NativeMethod.WINDOWPLACEMENT placement;
                using (var reader = new StringReader(xml))
                {
                    placement = (NativeMethod.WINDOWPLACEMENT)Serializer.Deserialize(reader);
                }
                placement.length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethod.WINDOWPLACEMENT));
                placement.flags = 0;
                if (placement.showCmd == NativeMethod.Constants.SW_SHOWMINIMIZED)
                {
                    placement.showCmd = NativeMethod.Constants.SW_SHOWNORMAL;
                }
                NativeMethod.SetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
            }
            catch (InvalidOperationException)
            {
                // A setting that no longer parses is ignored, and the window keeps its default place.
            }
        }

        /// <summary>Saves the window's placement; called while the window closes.</summary>
        public static void Store(Window window)
        {
            NativeMethod.WINDOWPLACEMENT placement;
            if (!NativeMethod.GetWindowPlacement(new WindowInteropHelper(window).Handle, out placement))
            {
                return;
            }
            using (var writer = new StringWriter())
            {
                Serializer.Serialize(writer, placement);
                Properties.Settings.Default.WindowPlacement = writer.ToString();
            }
            Properties.Settings.Default.Save();
        }
    }
}
