// Stand-in for PDFiumSharp's native layer: the PDFium calls the called members need, on the pdfium.dll of
// the bblanchon.PDFium.Win32 package, which sits in the x86 or x64 folder beside this assembly.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PDFiumSharp
{
    /// <summary>
    /// This stub binds only the few PDFium functions listed here, while PDFiumSharp's own PDFium
    /// class exposes a much larger part of the PDFium API, so any further native call must be
    /// declared here first.
    /// </summary>
    internal static class PDFium
    {
        private const string Dll = "pdfium";
        private static bool initialized;

        internal const int FPDF_ERR_PASSWORD = 4;
        internal const int FPDFBitmap_BGRA = 4;

        // Loads pdfium.dll from the folder of this process's architecture, then starts the library once.
        internal static void Init()
        {
            lock (typeof(PDFium))
            {
                if (initialized)
                {
                    return;
                }
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    LoadLibrary(Path.Combine(Path.GetDirectoryName(typeof(PDFium).Assembly.Location), Environment.Is64BitProcess ? "x64" : "x86", "pdfium.dll"));
                }
                FPDF_InitLibrary();
                initialized = true;
            }
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport(Dll)]
        private static extern void FPDF_InitLibrary();

        [DllImport(Dll, CharSet = CharSet.Ansi)]
        internal static extern IntPtr FPDF_LoadDocument([MarshalAs(UnmanagedType.LPUTF8Str)] string path, [MarshalAs(UnmanagedType.LPUTF8Str)] string password);

        [DllImport(Dll)]
        internal static extern int FPDF_GetLastError();

        [DllImport(Dll)]
        internal static extern void FPDF_CloseDocument(IntPtr document);

        [DllImport(Dll)]
        internal static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport(Dll)]
        internal static extern IntPtr FPDF_LoadPage(IntPtr document, int index);

        [DllImport(Dll)]
        internal static extern void FPDF_ClosePage(IntPtr page);

        [DllImport(Dll)]
        internal static extern double FPDF_GetPageWidth(IntPtr page);

        [DllImport(Dll)]
        internal static extern double FPDF_GetPageHeight(IntPtr page);

        [DllImport(Dll)]
        internal static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);

        [DllImport(Dll)]
        internal static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

        [DllImport(Dll)]
        internal static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        [DllImport(Dll)]
        internal static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
    }
}
