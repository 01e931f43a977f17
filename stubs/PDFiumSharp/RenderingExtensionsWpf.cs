// Stand-in for PDFiumSharp's WPF rendering: PDFium draws a page on white, filling a Bgra32 WriteableBitmap.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PDFiumSharp
{
    /// <summary>
    /// This stub defines only Normal, while PDFiumSharp also names the rotated orientations;
    /// FPDF_RenderPageBitmap reads 1 to 3 as quarter turns.
    /// </summary>
    public enum PageOrientations
    {
        Normal = 0
    }

    [Flags]
    public enum RenderingFlags
    {
        None = 0
    }

    public static class RenderingExtensionsWpf
    {
        public static void Render(this PdfPage page, WriteableBitmap renderTarget, PageOrientations orientation, RenderingFlags flags)
        {
            if (renderTarget.Format != PixelFormats.Bgra32)
            {
                throw new NotSupportedException("Only Bgra32 bitmaps can be rendered into.");
            }
            int width = renderTarget.PixelWidth;
            int height = renderTarget.PixelHeight;
            renderTarget.Lock();
            try
            {
                IntPtr bitmap = PDFium.FPDFBitmap_CreateEx(width, height, PDFium.FPDFBitmap_BGRA, renderTarget.BackBuffer, renderTarget.BackBufferStride);
                try
                {
                    PDFium.FPDFBitmap_FillRect(bitmap, 0, 0, width, height, 0xFFFFFFFF);
                    PDFium.FPDF_RenderPageBitmap(bitmap, page.Handle, 0, 0, width, height, (int)orientation, (int)flags);
                }
                finally
                {
                    PDFium.FPDFBitmap_Destroy(bitmap);
                }
                renderTarget.AddDirtyRect(new Int32Rect(0, 0, width, height));
            }
            finally
            {
                renderTarget.Unlock();
            }
        }
    }
}
